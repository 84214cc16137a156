/*
 * Unit tests for the message hash, saving and loading of user elements, Unicode sanitizing,
 * localized exception text and the configuration-upgrade tool. Each class stands alone. The
 * upgrade test runs that tool's entry point in this process on a temporary folder, and judges it
 * by its console output and the rewritten file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using BradaTro.ArchiveAssistant.Elements;
using BradaTro.Hash;
using LANDETRO.Common;
using Xunit;

namespace Foundation.Tests
{
    public class HashTests
    {
        static readonly DateTime Sent = new DateTime(2020, 5, 4, 3, 2, 1);

        /// <summary>
        /// Every input but the subject is fixed, the sent time included, so any hash difference
        /// comes from the subject or from the instance's settings.
        /// </summary>
        static string Hash(MAHash hash, string subject) =>
            hash.ComputeSISHashS(subject, new[] { "a@example.org", "b@example.org" }, 100, 1, Sent, "Body text");

        [Fact]
        public void EqualInputGivesEqualHashAndTheSettingsChooseWhatCounts()
        {
            var all = new MAHash();
            // Two separate default instances agree, so the hash depends only on the input and the
            // settings, not on the instance.
            Assert.Equal(Hash(all, "Report"), Hash(new MAHash(), "Report"));
            Assert.NotEqual(Hash(all, "Report"), Hash(all, "Other report"));
            // Without CaseSensitive the text is lower-cased first; with it, case changes the hash.
            Assert.Equal(Hash(all, "Report"), Hash(all, "REPORT"));
            // Subject, Body and SentDate meet the three-criteria minimum, and CaseSensitive is
            // added on top.
            var caseSensitive = new MAHash(HashSettings.SettingValues.Subject | HashSettings.SettingValues.Body | HashSettings.SettingValues.SentDate | HashSettings.SettingValues.CaseSensitive);
            Assert.NotEqual(Hash(caseSensitive, "Report"), Hash(caseSensitive, "REPORT"));
            // Without the Subject flag the subject is not hashed.
            var noSubject = new MAHash(HashSettings.SettingValues.Recipients | HashSettings.SettingValues.Body | HashSettings.SettingValues.SentDate);
            Assert.Equal(Hash(noSubject, "Report"), Hash(noSubject, "Other report"));
        }

        [Fact]
        public void FewerThanThreeCriteriaAreRefused()
        {
            // Subject and Body are two criteria and StripBody does not count as a third, so the
            // constructor throws.
            Assert.Throws<ApplicationException>(() => new MAHash(HashSettings.SettingValues.Subject | HashSettings.SettingValues.Body | HashSettings.SettingValues.StripBody));
        }
    }

    public class ElementsTests
    {
        [Fact]
        public void UsersSurviveSaveAndLoad()
        {
            // A fresh name per run; the finally removes the file even when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                var user = new User("guid-1", "Ann", "settings", "message", 4, 2, 99L, ArchiveStatus.Paused, new DateTime(2021, 1, 2));
                Assert.True(Utility.SaveFile(path, user));
                User loaded = Utility.LoadFile<User>(path);
                Assert.Equal("Ann", loaded.DisplayName);
                Assert.Equal(ArchiveStatus.Paused, loaded.CurrentStatus);
                Assert.Equal(99L, loaded.TotalImported);
                // A missing file gives null rather than an exception.
                Assert.Null(Utility.LoadFile<User>(path + ".missing"));
            }
            finally { File.Delete(path); }
        }
    }

    public class UtilitiesTests
    {
        [Fact]
        public void SanitizeStringReplacesCharactersXmlRefusesAndKeepsPairs()
        {
            string input = "a\u0001b\tc\uD800\uDC00d\uDC00e\uFFFEf\uFDD0";
            // The control character, the lone low surrogate and the noncharacters U+FFFE and
            // U+FDD0 each become a space, while the tab and the valid surrogate pair stay.
            Assert.Equal("a b\tc\uD800\uDC00d e f ", BradaTro.Utilities.Unicode.SanitizeString(input));
        }
    }

    public class LocalizationTests
    {
        [Fact]
        public void LocalizedMessageComesFromTheStringsResource()
        {
            // The text comes from the resource, not from the constructor's "raw"; an inner
            // exception adds its message in parentheses.
            Assert.Equal("An unexpected error occurred.", new LocalizedException("raw").GetLocalizedMessage());
            Assert.Equal("An unexpected error occurred. (inner)", new LocalizedException("raw", new Exception("inner")).GetLocalizedMessage());
        }
    }

    public class UpgradeConfigurationTests
    {
        /// <summary>
        /// Starts with no trace listener, an empty custom address and the policy-address setting
        /// on, so the first run has all three to change.
        /// </summary>
        const string Config = @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <system.diagnostics><trace autoflush=""true""><listeners></listeners></trace></system.diagnostics>
  <userSettings>
    <BradaTro.Outlook.Addon.Core.Properties.Settings>
      <setting name=""ServerAddressCustom"" serializeAs=""String""><value /></setting>
      <setting name=""UseServerAddressGpo"" serializeAs=""String""><value>True</value></setting>
    </BradaTro.Outlook.Addon.Core.Properties.Settings>
  </userSettings>
</configuration>";

        static string Run(params string[] args)
        {
            var output = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(output);
            // The tool's Main takes a string array, so args goes as the single element of the
            // invoke array. Console.Out is swapped to capture the tool's messages and restored
            // even if it throws.
            try { Assembly.Load("UpgradeConfigurationServices").EntryPoint.Invoke(null, new object[] { args }); }
            finally { Console.SetOut(old); }
            return output.ToString();
        }

        [Fact]
        public void AddsTheListenerOnceAndSetsTheServerAddress()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "app.config"), Config);
                // Given a folder and an address, the tool adds the listener, writes the address
                // and turns the policy setting off, then reports saving.
                Assert.Contains("Saving updated config!", Run(dir, "https://archive.example.org/"));
                var doc = new XmlDocument();
                doc.Load(Path.Combine(dir, "app.config"));
                XmlElement add = (XmlElement)doc.SelectSingleNode("/configuration/system.diagnostics/trace/listeners/add");
                Assert.Equal("TextListener", add.GetAttribute("name"));
                Assert.StartsWith("LANDETRO.Common.DirectoryListener, LANDETRO.Common.Tracing.ClientProfile", add.GetAttribute("type"));
                string settings = "//BradaTro.Outlook.Addon.Core.Properties.Settings/setting[@name='{0}']/value";
                Assert.Equal("https://archive.example.org/", doc.SelectSingleNode(string.Format(settings, "ServerAddressCustom")).InnerText);
                Assert.Equal("False", doc.SelectSingleNode(string.Format(settings, "UseServerAddressGpo")).InnerText);

                // A second run with only the folder finds nothing to change, and a folder without
                // app.config is reported rather than thrown.
                Assert.Contains("Nothing to update!", Run(dir));
                Assert.Contains("File Not found!", Run(Path.Combine(dir, "missing")));
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
