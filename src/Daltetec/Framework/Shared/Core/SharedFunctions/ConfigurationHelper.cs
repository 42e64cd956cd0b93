/*
 * Static helpers over .NET configuration: they relocate app.config, read app settings and
 * sections, and rebuild WCF endpoint bindings and behaviors from a ServiceModelSectionGroup.
 * GetConfigurationSection and GetConfigurationSectionInfo reopen the executable's configuration on
 * each call. The WCF helpers work on whatever Configuration the caller loads through
 * GetConfiguration and GetServiceModel.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using System.ServiceModel.Configuration;
using System.Reflection;
using System.ServiceModel.Description;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public static class ConfigurationHelper
    {
        public static TAttribute GetAssemblyAttribute<TAttribute>(System.Reflection.Assembly assembly) where TAttribute : Attribute
        {
            // Returns the first matching attribute, inherited ones included, or null when none is
            // declared.
            return assembly.GetCustomAttributes(typeof(TAttribute), true).FirstOrDefault() as TAttribute;
        }

        public static void ChangeLocationOfAppConfig(String appConfigPath)
        {
            if (!File.Exists(appConfigPath))
            {
                // A path that does not exist as given is retried after combining it with the
                // current directory; a rooted path stays unchanged.
                appConfigPath = Path.Combine(Directory.GetCurrentDirectory(), appConfigPath);
            }
            if (File.Exists(appConfigPath))
            {
                // Stores the path in the AppDomain's APP_CONFIG_FILE slot, which .NET Framework
                // reads to locate the domain's configuration file.
                AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", appConfigPath);
            }
            else
            {
                // A missing file is reported on the console and as an ArgumentException naming the
                // resolved path.
                String message = "File " + appConfigPath + " not found";
                 Console.WriteLine(message);
                 throw new ArgumentException(message);
            }
        }

        public static T GetBehaviorExtensionElement<T>(NamedServiceModelExtensionCollectionElement<BehaviorExtensionElement> behavior) where T : BehaviorExtensionElement, new()
        {
            // Returns the configured element of type T, or a new default instance that is not
            // added to the collection.
            var element = behavior[typeof(T)] as T;
            if (element == null)
            {
                element = new T();
            }
            return element;
        }

        public static String GetAppSetting(String name)
        {
            return ConfigurationManager.AppSettings[name];
        }

        public static Configuration GetConfiguration()
        {
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        }

        public static Configuration GetConfiguration(String path)
        {
            var exeConfigurationFileMap = new ExeConfigurationFileMap {
                ExeConfigFilename = path
            };
            // Maps any file as executable configuration, so another config file can be read
            // without changing the AppDomain.
            return ConfigurationManager.OpenMappedExeConfiguration(exeConfigurationFileMap, ConfigurationUserLevel.None);
        }

        public static ServiceModelSectionGroup GetServiceModel(Configuration config)
        {
            return ServiceModelSectionGroup.GetSectionGroup(config);
        }

        public static void ApplyBehavior(ServiceModelSectionGroup serviceModel, ServiceEndpoint serviceEndpoint, ChannelEndpointElement endpointElement)
        {
            // With no behavior configuration named, the endpoint's behaviors stay untouched.
            if (!String.IsNullOrEmpty(endpointElement.BehaviorConfiguration))
            {
                // CreateBehavior is non-public on BehaviorExtensionElement, so it is invoked by
                // reflection to build each configured behavior.
                MethodInfo createBehavior = typeof(BehaviorExtensionElement).GetMethod("CreateBehavior", BindingFlags.NonPublic | BindingFlags.Instance);
                EndpointBehaviorElement behaviorElement = serviceModel.Behaviors.EndpointBehaviors[endpointElement.BehaviorConfiguration];
                // All existing endpoint behaviors are removed first, so the endpoint ends up with
                // exactly the configured set.
                serviceEndpoint.Behaviors.Clear();
                foreach (BehaviorExtensionElement behaviorExt in behaviorElement)
                {
                    var behavior = (IEndpointBehavior)createBehavior.Invoke(behaviorExt, null);
                    // Endpoint behaviors are keyed by type, so a later element producing the same
                    // type replaces the earlier one.
                    if (serviceEndpoint.Behaviors.Contains(behavior.GetType()))
                    {
                        serviceEndpoint.Behaviors.Remove(behavior.GetType());
                    }
                    serviceEndpoint.Behaviors.Add(behavior);
                }
            }
        }

        public static System.ServiceModel.Channels.Binding ResolveBinding(ServiceModelSectionGroup serviceModelSectionGroup, ChannelEndpointElement endpoint)
        {
            var bindings = serviceModelSectionGroup.Bindings;
            foreach (var bindingCollection in bindings.BindingCollections)
            {
                // Both names must match: the collection by binding kind, for example
                // "basicHttpBinding", and the entry in it by the endpoint's bindingConfiguration
                // name.
                if (bindingCollection.BindingName == endpoint.Binding)
                {
                    foreach (var configuredBinding in bindingCollection.ConfiguredBindings)
                    {
                        if (configuredBinding.Name == endpoint.BindingConfiguration)
                        {
                            // The binding is built with its default constructor, takes the
                            // configuration's name and then has the configured settings applied.
                            var instance = (System.ServiceModel.Channels.Binding)Activator.CreateInstance(bindingCollection.BindingType);
                            instance.Name = configuredBinding.Name;
                            configuredBinding.ApplyConfiguration(instance);
                            return instance;
                        }
                    }
                }
            }
            // Null when nothing matches, including endpoints whose binding has no named
            // configuration.
            return(null);
        }

        public static T GetConfigurationSection<T>(String name) where T : ConfigurationSection
        {
            // Null when the section is absent or is of another type.
            return GetConfiguration().GetSection(name) as T;
        }

        public static TResult GetConfigurationSectionInfo<TResult, TInterface>(String name,
    Func<TInterface, TResult> func) where TInterface : ConfigurationSection
        {
            TInterface section = GetConfigurationSection<TInterface>(name);
            if (section != null)
            {
                return func(section);
            }
            // A missing section yields default(TResult) without calling func.
            return default(TResult);
        }
    }
}
