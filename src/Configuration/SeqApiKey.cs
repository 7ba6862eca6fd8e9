using ConfigInjector;

namespace OfficeAddin.Configuration
{
    /// <summary>
    /// Sets the api key used to publish logs to SEQ
    /// </summary>
    public class SeqApiKey : ConfigurationSetting<string>
    {
    }
}
