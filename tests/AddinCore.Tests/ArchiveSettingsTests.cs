/*
 * Checks that ArchiveSettings survives a save and load. The test sets the server address, the
 * forms login and password, and the e-mail deletion policy, then saves them. It loads a fresh
 * instance and compares each value, and also checks that the saved password setting does not hold
 * the password as plain text.
 */
using System;
using System.Reflection;
using System.Security;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Outlook.Addon.Core.Properties;
using Xunit;

namespace AddinCore.Tests
{
    public class ArchiveSettingsTests
    {
        [Fact]
        public void SavedSettingsLoadBackWithThePasswordProtected()
        {
            // The product's entropy value is left out of this source (a placeholder stands in
            // ArchiveSettings), so the test gives the protection scheme one of its own.
            typeof(ArchiveSettings).GetField("formsPasswordEntropyData", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new Lazy<byte[]>(() => new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
            try
            {
                var settings = ArchiveSettings.Load();
                settings.UseServerAddressGpo = false;
                settings.ServerAddressCustom = "http://127.0.0.1:8080/Archiver";
                settings.FormsUsername = "alice";
                var password = new SecureString();
                foreach (var c in "s3cret!")
                    password.AppendChar(c);
                settings.FormsPassword = password;
                settings.LocalDeletionPolicyEmails = new LocalDeletionPolicy { DeletionPolicy = DeletionPolicies.DeleteAfterDays, DeleteAfter = 14 };
                settings.Save();

                // Only the prefix is searched for, so any stored form that still spells out the
                // plain password fails the test.
                Assert.DoesNotContain("s3cret", Settings.Default.FormsPassword);
                var loaded = ArchiveSettings.Load();
                Assert.Equal("http://127.0.0.1:8080/Archiver", loaded.ServerAddress);
                Assert.Equal("alice", loaded.FormsUsername);
                Assert.Equal("s3cret!", loaded.FormsPassword.ToUnsecureString());
                Assert.Equal(DeletionPolicies.DeleteAfterDays, loaded.LocalDeletionPolicyEmails.DeletionPolicy);
                Assert.Equal(14, loaded.LocalDeletionPolicyEmails.DeleteAfter);
            }
            finally
            {
                // Settings.Default is shared by every test, so the saved values are reset even
                // when an assertion fails.
                Settings.Default.Reset();
            }
        }
    }
}
