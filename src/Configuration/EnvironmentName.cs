/*
 * String setting that LogBootstrapper adds to every log event.
 */
using ConfigInjector;

namespace OfficeAddin.Configuration
{
    public class EnvironmentName : ConfigurationSetting<string>
    {
    }
}
