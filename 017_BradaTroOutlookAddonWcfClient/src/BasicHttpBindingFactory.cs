/*
 * Builds WCF bindings by configuration name. It first uses the process's own configuration and, if
 * that throws, falls back to an app.config found beside the executing assembly. CreateBinding
 * tries the BasicHttpBinding constructor; on failure it calls ResolveBinding, which opens the
 * custom file through GetBindingsSection and searches its binding collections for a binding with
 * the matching name. The fallback path is the static value that FindCustomConfig sets under a
 * lock. A unit-test switch skips configuration entirely.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace BradaTro.Outlook.Addon.WcfClient
{
    public class BasicHttpBindingFactory
    {
        private const string cat = "BasicHttpBindingFactory";
        /// <summary>
        /// When set true, CreateBinding returns a default BasicHttpBinding without reading any
        /// configuration.
        /// </summary>
        private static bool isUnitTest = false;

        public static bool IsUnitTest
        {
            set { isUnitTest = value; }
        }

        private static object configLock = new object();
        /// <summary>
        /// Appended directly to the assembly directory, so it carries its own leading backslash
        /// separator.
        /// </summary>
        private const string configFile = @"\app.config";
        static string customLocationConfig = null;

        public static void FindCustomConfig()
        {
            lock (configLock)
            {
                // The field is set only when the file exists; if the file is absent it stays null,
                // and a later call checks the disk again.
                if (customLocationConfig == null)
                {
                    var assm = System.Reflection.Assembly.GetExecutingAssembly();
                    string curDir = System.IO.Path.GetDirectoryName(assm.Location);
                    if (System.IO.File.Exists(curDir + configFile))
                    {
                        customLocationConfig = curDir + configFile;
                    }
                }

            }
        }

        public static Binding CreateBinding(string configurationName)
        {

            if (isUnitTest) return new BasicHttpBinding();

            try
            {
                return new BasicHttpBinding(configurationName);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("warning CreateBinding, failed to create binding for '{0}', Exception: {1} ", configurationName, e.Message), cat);
                // The fallback can yield any binding type, for example a name configured under
                // wsHttpBinding, which the BasicHttpBinding constructor cannot load.
                Binding binding = ResolveBinding(customLocationConfig, configurationName);
                if (binding == null)
                {
                    Trace.WriteLine(string.Format("error CreateBinding, failed to resolve binding for '{0}' from custom configuration ", configurationName, e.Message), cat);
                    throw new ApplicationException(string.Format("Failed to Create binding for: \"{0}\".", configurationName));
                }
                return binding;
            }
        }

        private static Binding ResolveBinding(string configPath, string configurationName)
        {
            BindingsSection bindings = GetBindingsSection(configPath);

            Binding ret = null;
            foreach (BindingCollectionElement bindingCollection in bindings.BindingCollections)
            {
                var bindingConfigs = bindingCollection.ConfiguredBindings;
                // The name match is exact and case-sensitive; the first match wins, and the break
                // stops the search of later collections.
                IBindingConfigurationElement bindingElement = bindingConfigs.Where(elem => elem.Name == configurationName).FirstOrDefault();
                if (bindingElement != null)
                {
                    // Creates the collection's binding type through its parameterless constructor,
                    // then copies the named element's settings onto it.
                    ret = (Binding)Activator.CreateInstance(bindingCollection.BindingType);
                    ret.Name = bindingElement.Name;
                    bindingElement.ApplyConfiguration(ret);
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the 'BindingSection' object based on the path to a custom configuration.
        /// </summary>
        /// <param name="path"></param>
        private static BindingsSection GetBindingsSection(string path)
        {
            // setup configuration object from the path
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            // The given path is mapped as the exe config file, so only that file's
            // system.serviceModel bindings are read.
            map.ExeConfigFilename = path;
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);

            // now find the our serivce model object in the service model section
            ServiceModelSectionGroup serviceModel = ServiceModelSectionGroup.GetSectionGroup(config);

            // finally, find our bindings section in the service model object
            BindingsSection bindingsSection = serviceModel.Bindings;

            return bindingsSection;
        }
    }
}
