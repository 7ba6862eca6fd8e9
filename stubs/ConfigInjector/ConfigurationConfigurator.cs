// Stand-in for the ConfigInjector package (not served by NuGet): finds every setting class in the
// given assemblies, reads it and hands it to the container's registration.
using System;
using System.Linq;
using System.Reflection;
using ConfigInjector.QuickAndDirty;

namespace ConfigInjector.Configuration
{
    public class ConfigurationConfigurator
    {
        private Assembly[] _assemblies = new Assembly[0];
        private Action<IConfigurationSetting> _register = setting => { };

        public static ConfigurationConfigurator RegisterConfigurationSettings() => new ConfigurationConfigurator();

        public ConfigurationConfigurator FromAssemblies(params Assembly[] assemblies)
        {
            _assemblies = assemblies;
            return this;
        }

        public ConfigurationConfigurator RegisterWithContainer(Action<IConfigurationSetting> register)
        {
            _register = register;
            return this;
        }

        public void DoYourThing()
        {
            var settingTypes = _assemblies.SelectMany(a => a.GetTypes())
                .Where(t => !t.IsAbstract && typeof(IConfigurationSetting).IsAssignableFrom(t));
            foreach (var settingType in settingTypes)
            {
                _register(DefaultSettingsReader.Get(settingType));
            }
        }
    }
}
