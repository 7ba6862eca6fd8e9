/*
 * Reads INI files through the Windows GetPrivateProfileString API, either one key at a time or by
 * filling every IniData property from the HowNow section.
 */
using OfficeAddin.Models;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace OfficeAddin.HowNow
{
    public class IniFile
    {
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Each public IniData property is read from the key of the same name in the HowNow
        /// section. String properties take the raw text, and every other property is read as bool.
        /// The 255-character buffer includes the terminator, so values are cut to 254 characters.
        /// </summary>
        public static IniData Get(string path)
        {
            var data = new IniData();
            var builder = new StringBuilder(255);

            var propertyInfos = typeof(IniData).GetProperties();
            foreach (var propertyInfo in propertyInfos)
            {
                GetPrivateProfileString("HowNow", propertyInfo.Name, string.Empty, builder, 255, path);

                if (propertyInfo.PropertyType.FullName == "System.String")
                {
                    propertyInfo.SetValue(data, builder.ToString(), null);
                }
                else
                {
                    // A missing key gives an empty string, which reads as false; a bool key that is
                    // there must be "True" or "False".
                    propertyInfo.SetValue(data, builder.Length > 0 && Convert.ToBoolean(builder.ToString()), null);
                }
            }

            return data;
        }

        public static string Read(string filePath, string section, string key, string defaultValue = "")
        {
            // A blank path, section or key returns an empty string, not defaultValue. Otherwise a
            // missing key gives defaultValue.
            if (string.IsNullOrWhiteSpace(filePath) || string.IsNullOrWhiteSpace(section) || string.IsNullOrWhiteSpace(key))
            {
                return string.Empty;
            }

            var builder = new StringBuilder(255);
            GetPrivateProfileString(section, key, defaultValue, builder, 255, filePath);

            return builder.ToString();
        }
    }
}
