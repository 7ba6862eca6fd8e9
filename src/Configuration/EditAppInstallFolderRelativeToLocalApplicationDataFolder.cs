using ConfigInjector;

namespace OfficeAddin.Configuration
{
    public class EditAppInstallFolderRelativeToLocalApplicationDataFolder : ConfigurationSetting<string>
    {
        /// <summary>
        /// Value to be used for this setting
        /// </summary>
        /// <remarks>
        /// If null, the Default will be used
        /// </remarks>
        public override string Value
        {
            get
            {
                return base.Value;
            }

            set
            {
                // Leading slashes are removed so the value stays relative. For example, "/App"
                // becomes "App". A null value throws here.
                base.Value = value.TrimStart('\\').TrimStart('/');
            }
        }
    }
}
