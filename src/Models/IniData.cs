/*
 * Holds the HowNow section of the INI file. IniFile.Get fills each property from the key with the
 * same name, so renaming a property changes the key it reads.
 */
namespace OfficeAddin.Models
{
    public class IniData
    {
        public string ServerName { get; set; }

        public string Alias { get; set; }

        public string DAVServer { get; set; }

        public string ContentPath { get; set; }

        public string RecordPath { get; set; }

        public string UNCRecordPath { get; set; }

        public string ArchivePath { get; set; }

        public string ApplicationDataPath { get; set; }

        public string APIKey { get; set; }

        public bool HowNow410Mode { get; set; }

        public bool EnableLogging { get; set; }

        public string TempInstallPath { get; set; }
    }
}
