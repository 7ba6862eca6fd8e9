/*
 * Runs the add button with UseCloud false against a client that a setup script installs into a
 * fresh folder. Each test checks which dialogs appear, whether the file stays in the host's list,
 * and what the client was launched with, read from its received.txt. xunit builds a new instance
 * for each test, so every test gets its own client and files folders, and setup runs before each
 * test. One test sets the HNXMode registry value and deletes it again before asserting.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using OfficeAddin.HowNow;
using OfficeHost;
using Xunit;

namespace OfficeAddin.Tests
{
    /// <summary>
    /// The add button with UseCloud false, with the HowNow client stand-in installed in a folder of the
    /// test's own.
    /// </summary>
    public class OnPremiseTests
    {
        /// <summary>
        /// Install folder of the client. The setup script fills it, and tests use its ini, its
        /// Content and Records folders and received.txt.
        /// </summary>
        private readonly string _client = TestConfig.Folder();
        /// <summary>
        /// Files live under a folder whose name contains a space, so every path the tests open
        /// contains one.
        /// </summary>
        private readonly string _files = Directory.CreateDirectory(Path.Combine(TestConfig.Folder(), "my files")).FullName;

        public OnPremiseTests()
        {
            // The setup script is found five parent folders up from Host.Folder. Both arguments
            // are quoted so that spaces in paths survive sh.
            var setup = Process.Start("sh", $"\"{Path.Combine(Host.Folder, "../../../../../stubs/HowNowClient/setup")}\" \"{_client}\"");
            setup.WaitForExit();
            // A failed setup stops the test here, before any session starts.
            Assert.Equal(0, setup.ExitCode);
        }

        [Theory]
        [InlineData("word", "report.docx")]
        [InlineData("excel", "book.xlsx")]
        public void AddingASavedFileClosesItAndLaunchesTheClientWithIt(string app, string name)
        {
            var path = Write(name);
            using (var session = new AddinSession(app))
            {
                session.Run("open " + path);

                // Confirm Import is answered with OK, so the add goes ahead, the file closes and
                // the client is launched.
                Assert.Contains("Confirm Import", session.Click("OK"));

                Assert.DoesNotContain(path, session.Run("list"));
                // Received waits up to about five seconds for the launch. The recorded text is
                // /AR, a space, the file's path and a newline.
                Assert.Equal($"/AR {path}\n", Received(true));
            }
        }

        [Theory]
        [InlineData("word", "Document1.docx")]
        [InlineData("excel", "Book1.xlsx")]
        public void AnUnsavedFileIsSavedIntoTheTempFolderBeforeItIsHandedOn(string app, string savedName)
        {
            // An unsaved file is saved into the temp folder under its default name, Document1 or
            // Book1 plus the host's extension. Deleting it first stops a file left by an earlier
            // run from passing the check.
            var saved = Path.Combine(Path.GetTempPath(), savedName);
            File.Delete(saved);
            using (var session = new AddinSession(app))
            {
                session.Run("new");

                session.Click("OK");

                Assert.True(File.Exists(saved));
                Assert.Equal($"/AR {saved}\n", Received(true));
            }
        }

        [Fact]
        public void AFileUnderTheClientsContentOrRecordPathsIsRefusedAndStaysOpen()
        {
            using (var session = new AddinSession("word"))
            {
                // All three client folders are tried in one session. Each file must be refused and
                // must stay in the host's list.
                foreach (var folder in new[] { "Content", "Records", "UNCRecords" })
                {
                    var path = Path.Combine(_client, folder, "held.docx");
                    File.WriteAllText(path, "held");
                    session.Run("open " + path);

                    Assert.Contains("Document is opened via HowNow already", session.Click("OK"));

                    Assert.Contains(path, session.Run("list"));
                }
            }

            // Received(false) reads without waiting; empty means the client was never launched.
            Assert.Equal(string.Empty, Received(false));
        }

        /// <summary>
        /// The file that is not refused is then not confirmed, so it stays open and nothing is launched.
        /// </summary>
        [Theory]
        [InlineData("1", true)]
        [InlineData("on", false)]
        public void AnAzureFileSharePathIsRefusedOnlyWhileHNXModeIsOn(string hnxMode, bool refused)
        {
            // The path contains a file-share host name, the case that the HNXMode rule refuses.
            // Write creates the folder it needs.
            var path = Write("share.file.core.windows.net/book.xlsx");
            // Set before the session starts: "1" leads to a refusal and "on" does not, as the
            // InlineData pairs show.
            SetHNXMode(hnxMode);
            using (var session = new AddinSession("excel"))
            {
                session.Run("open " + path);

                // When the file is not refused, Cancel answers Confirm Import, so neither case
                // launches the client.
                var dialogs = session.Click("Cancel");

                // Deleted before the assertions so that a failing assertion does not leave the
                // value behind for later tests.
                SetHNXMode(null);
                Assert.Equal(refused, dialogs.Contains("Workbook is opened via HowNow already"));
                Assert.Equal(!refused, dialogs.Contains("Confirm Import"));
                Assert.Contains(path, session.Run("list"));
            }

            Assert.Equal(string.Empty, Received(false));
        }

        [Theory]
        [InlineData("word", "Word")]
        [InlineData("excel", "Excel")]
        public void NoOpenFileGivesItsMessage(string app, string appName)
        {
            using (var session = new AddinSession(app))
            {
                // With no file open, the click shows a message that names the host.
                Assert.Contains($"It appears you have no file open inside {appName}", session.Click("OK"));
            }
        }

        [Fact]
        public void IniFileReadsTheClientsIni()
        {
            var ini = Path.Combine(_client, "HowNow.ini");

            // Parses the ini that setup wrote into the client folder.
            var data = IniFile.Get(ini);

            Assert.Equal("localhost", data.ServerName);
            // Folder values come back as paths under the client folder with a trailing slash.
            Assert.Equal(Path.Combine(_client, "Content") + "/", data.ContentPath);
            Assert.Equal(Path.Combine(_client, "Temp") + "/", data.TempInstallPath);
            Assert.False(data.HowNow410Mode);
            Assert.True(data.EnableLogging);
            // Key lookup ignores case, so recordpath finds the RecordPath value that Get read.
            Assert.Equal(data.RecordPath, IniFile.Read(ini, "HOWNOW", "recordpath", "default"));
            Assert.Equal("default", IniFile.Read(ini, "HOWNOW", "NoSuchKey", "default"));
            // A blank file name gives an empty string, not the default.
            Assert.Equal(string.Empty, IniFile.Read(" ", "HOWNOW", "RecordPath", "default"));

            // With the EnableLogging line removed, the missing key reads as false.
            File.WriteAllLines(ini, File.ReadAllLines(ini).Where(line => !line.StartsWith("EnableLogging")));
            Assert.False(IniFile.Get(ini).EnableLogging);
        }

        /// <summary>
        /// CreateSubKey also opens the key if it exists. For null, DeleteValue throws if the value
        /// is absent, so it is only called after a value has been set.
        /// </summary>
        private static void SetHNXMode(string value)
        {
            using (var hownow = Registry.CurrentUser.CreateSubKey(@"Software\ixsalia\HowNow"))
            {
                if (value == null)
                    hownow.DeleteValue("HNXMode");
                else
                    hownow.SetValue("HNXMode", value);
            }
        }

        private string Write(string name)
        {
            var path = Path.Combine(_files, name);
            // Creates any subfolder in the name, such as the share-host folder for
            // share.file.core.windows.net/book.xlsx.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, name);
            return path;
        }

        /// <summary>
        /// What the client stand-in was launched with, waiting for it when a launch is expected.
        /// </summary>
        private string Received(bool expected)
        {
            var received = Path.Combine(_client, "received.txt");
            // When a launch is expected, polls up to 50 times at 100 ms, about five seconds;
            // otherwise it checks once.
            for (var i = 0; expected && i < 50 && !File.Exists(received); i++)
                Thread.Sleep(100);
            return File.Exists(received) ? File.ReadAllText(received) : string.Empty;
        }
    }
}
