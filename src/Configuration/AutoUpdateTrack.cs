/*
 * String setting whose value ConfigInjector supplies from configuration.
 */
using ConfigInjector;

namespace OfficeAddin.Configuration
{
    public class AutoUpdateTrack : ConfigurationSetting<string>
    {
    }
}
