using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using OfficeHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OfficeAddin.Tests
{
    /// <summary>
    /// The add-in's config file with some settings changed, in a folder of the test's own.
    /// </summary>
    public static class TestConfig
    {
        public static string Write(params (string Key, string Value)[] settings)
        {
            var config = XDocument.Load(Host.AddinPath + ".config");
            foreach (var (key, value) in settings)
                config.Descendants("add").Single(e => (string)e.Attribute("key") == key).SetAttributeValue("value", value);
            var path = Path.Combine(Path.GetTempPath(), "OfficeAddin.Tests", Guid.NewGuid().ToString("N"), "OfficeAddin.dll.config");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            config.Save(path);
            return path;
        }
    }
}
