/*
 * Reads and writes HowNow values under HKEY_CURRENT_USER. IsHNXModeActive reports whether HNXMode
 * holds a non-zero integer. RemoveFromOpenFiles finds the OpenFiles record whose Filename matches
 * a path and sets its Status to Closed.
 */
using Microsoft.Win32;
using Serilog;
using System;

namespace OfficeAddin.Helpers
{
    public static class RegistryHelper
    {
        private const string OpenFilesRegistryLocation = @"Software\ixsalia\HowNow\OpenFiles\";

        private const string HowNowRegistryLocation = @"Software\ixsalia\HowNow\";

        private const string StatusKey = "Status"; 

        private const string FilenameKey = "Filename";

        private const string ClosedValue = "Closed";

        private const string HNXKey = "HNXMode";

        /// <summary>
        /// Returns false when the key is missing, when the value is absent or not an integer, or
        /// when any exception is raised. For example, "1" or "-2" give true, while "0" or "abc"
        /// give false.
        /// </summary>
        public static bool IsHNXModeActive()
        {
            try
            {
                using (var hownowKey = Registry.CurrentUser.OpenSubKey(HowNowRegistryLocation, false))
                {
                    if (hownowKey == null)
                    {
                        Log.Debug("Unable to open registry subkey {SubKey}", HowNowRegistryLocation);
                        return false;
                    }

                    // Registry.GetValue takes the full key name, so the opened key only supplies
                    // hownowKey.Name. A missing value defaults to "0", and a failed parse leaves
                    // value at 0.
                    _ = int.TryParse(Registry.GetValue(hownowKey.Name, HNXKey, "0").ToString(), out var value);

                    Log.Debug("HNX Mode set to {HNXMode}", value);
                    return value != 0;
                }
            }
            catch (Exception exception)
            {
                Log.Debug(exception, "Failed to read HNXMode from the users registry");
                return false;
            }
        }

        /// <summary>
        /// Opens OpenFiles for writing and checks each record subkey's Filename against filename.
        /// The first match gets Status set to Closed and ends the scan.
        /// </summary>
        public static void RemoveFromOpenFiles(string filename)
        {
            using (var openFilesKey = Registry.CurrentUser.OpenSubKey(OpenFilesRegistryLocation, true))
            {
                if (openFilesKey == null)
                {
                    Log.Debug("Unable to open registry subkey {SubKey} to close {Filename}", OpenFilesRegistryLocation, filename);
                    return;
                }

                foreach (var name in openFilesKey.GetSubKeyNames())
                {
                    using (var recordKey = openFilesKey.OpenSubKey(name, true))
                    {
                        if (recordKey == null)
                        {
                            Log.Debug("Unable to open registry {ChildSubKey} or {SubKey} to close {Filename}", name, OpenFilesRegistryLocation, filename);
                            continue;
                        }

                        var dataObject = recordKey.GetValue(FilenameKey);

                        // A record with no Filename value ends the whole scan, so later records
                        // are not checked.
                        if (dataObject == null)
                        {
                            Log.Debug("Unable to get filename value from registry open files");
                            return;
                        }

                        // The comparison ignores case, so a lower-cased path matches a record
                        // stored in mixed case.
                        if (filename.Equals(dataObject.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            recordKey.SetValue(StatusKey, ClosedValue);
                            Log.Debug("Successfully set status to closed for {Filename} in open files registry", filename);
                            return;
                        }
                    }
                }
            }
        }
    }
}
