// Stand-in for the ConfigInjector package (not served by NuGet): reads a setting from appSettings
// under its class name and parses it into the setting's value type (string, bool, Uri, ...).
using System;
using System.ComponentModel;
using System.Configuration;

namespace ConfigInjector.QuickAndDirty
{
    public static class DefaultSettingsReader
    {
        public static T Get<T>() where T : IConfigurationSetting => (T)Get(typeof(T));

        internal static IConfigurationSetting Get(Type settingType)
        {
            var text = ConfigurationManager.AppSettings[settingType.Name]
                ?? throw new ConfigurationErrorsException($"No appSettings entry for the setting '{settingType.Name}'");
            var setting = (IConfigurationSetting)Activator.CreateInstance(settingType);
            var value = settingType.GetProperty("Value");
            value.SetValue(setting, TypeDescriptor.GetConverter(value.PropertyType).ConvertFromInvariantString(text));
            return setting;
        }
    }
}
