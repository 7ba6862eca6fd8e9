using ConfigInjector;
using System;

namespace OfficeAddin.Configuration
{
    /// <summary>
    /// Defines the Uri to post Seq logs to
    /// </summary>
    public class SeqUri : ConfigurationSetting<Uri>
    {
    }
}
