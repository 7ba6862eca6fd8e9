/*
 * Registers configuration settings with Autofac. ConfigInjector scans this module's assembly for
 * setting types, and each setting it finds is registered as its own concrete type, as one shared
 * instance; DoYourThing runs the scan and the registration.
 */
using Autofac;
using ConfigInjector;
using ConfigInjector.Configuration;
using OfficeAddin.Configuration;

namespace OfficeAddin.AutofacModules
{
    public class ConfigurationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            var config = ConfigurationConfigurator.RegisterConfigurationSettings()
                .FromAssemblies(this.ThisAssembly)
                .RegisterWithContainer(configSetting =>
                {
                    builder.RegisterInstance(configSetting)
                        .AsSelf()
                        .SingleInstance();
                });

            config.DoYourThing();
        }
    }
}
