using ConfigInjector;

namespace OfficeAddin.Configuration
{
    /// <summary>
    /// Sets the logging level
    /// </summary>
    public class LogLevel : ConfigurationSetting<string>
    {
    }
}
