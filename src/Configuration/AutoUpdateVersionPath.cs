/*
 * Setting typed as Uri, so ConfigInjector parses its value as a Uri.
 */
using ConfigInjector;
using System;

namespace OfficeAddin.Configuration
{
    public class AutoUpdateVersionPath : ConfigurationSetting<Uri>
    {
    }
}
