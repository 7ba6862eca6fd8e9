/*
 * Boolean setting that AppModuleModule uses to choose between online and on-premise IAppModule.
 */
using ConfigInjector;

namespace OfficeAddin.Configuration
{
    public class UseCloud : ConfigurationSetting<bool>
    {
    }
}
