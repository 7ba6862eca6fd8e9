/*
 * Runs the add button with UseCloud true while an edit-app process watches per-test EditApp and
 * Pickup folders under the local application data folder. Tests check the dialogs, the host's open
 * list and where files end up. Each test gets a new GUID-named folder and its own process, and
 * Dispose kills that process if the test has not already done so.
 */
using System;
using System.Diagnostics;
using System.IO;
using OfficeHost;
using Xunit;

namespace OfficeAddin.Tests
{
    /// <summary>
    /// The add button with UseCloud true, with the edit app stand-in running on folders of the test's
    /// own under the local application data folder.
    /// </summary>
    public sealed class OnlineTests : IDisposable
    {
        /// <summary>
        /// This relative path goes into both the process arguments and the add-in's settings, so
        /// both sides use the same folders.
        /// </summary>
        private readonly string _relative = "OfficeAddin.Tests/" + Guid.NewGuid().ToString("N");
        private readonly string _files = TestConfig.Folder();
        private readonly Process _editApp;

        public OnlineTests()
        {
            // UseShellExecute false starts the app directly, so the Process handle refers to the
            // app itself and can kill it.
            _editApp = Process.Start(new ProcessStartInfo(Path.Combine(Host.Folder, "HowNowEditApp"), $"{_relative}/EditApp {_relative}/Pickup") { UseShellExecute = false });
            // Waits up to about five seconds for the app to create Pickup, which is taken as the
            // sign that it is running.
            for (var i = 0; i < 50 && !Directory.Exists(PickUp); i++)
                System.Threading.Thread.Sleep(100);
        }

        private string Data(string folder) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _relative, folder);

        private string PickUp => Data("Pickup");

        /// <summary>
        /// The install-folder setting has a leading slash and the pickup setting does not; both
        /// point into the same per-test tree.
        /// </summary>
        private AddinSession Session(string app) => new AddinSession(app, ("UseCloud", "true"),
            ("EditAppInstallFolderRelativeToLocalApplicationDataFolder", "/" + _relative + "/EditApp"),
            ("CloudPickupFolderRelativeToLocalApplicationDataFolder", _relative + "/Pickup"));

        [Theory]
        [InlineData("word", "report.docx")]
        [InlineData("excel", "book.xlsx")]
        public void AddingASavedFileMovesItIntoThePickUpFolderUnderANewName(string app, string name)
        {
            var path = Write(name);
            using (var session = Session(app))
            {
                session.Run("open " + path);

                Assert.Contains("Confirm Import", session.Click("OK"));

                Assert.DoesNotContain(path, session.Run("list"));
            }

            // The original file is gone, so the add moved it rather than copying it.
            Assert.False(File.Exists(path));
            var moved = Path.GetFileName(Assert.Single(Directory.GetFiles(PickUp)));
            // The new name is the original stem, _t_, one or more digits, _t_ and the extension,
            // for example book_t_123_t_.xlsx. The backslash escapes the extension's dot in the
            // pattern.
            Assert.Matches($@"^{Path.GetFileNameWithoutExtension(name)}_t_\d+_t_\{Path.GetExtension(name)}$", moved);
        }

        [Theory]
        [InlineData("word", "docx", "Document", "document")]
        [InlineData("excel", "xlsx", "Workbook", "workbook")]
        public void TheAddStopsWithItsMessageAndLeavesTheFileWhereItWas(string app, string extension, string kind, string file)
        {
            using (var session = Session(app))
            {
                // A file inside the edit app's own folder counts as already open in the online
                // app.
                var held = Path.Combine(Data("EditApp"), "held." + extension);
                File.WriteAllText(held, "held");
                session.Run("open " + held);
                Assert.Contains($"{kind} is opened via HowNow Online already", session.Click("OK"));

                var gone = Write("gone/gone." + extension);
                session.Run("open " + gone);
                // The folder is deleted after the file opens, so the file is missing when the
                // button checks for it.
                Directory.Delete(Path.GetDirectoryName(gone), true);
                Assert.Contains($"your {file} isn't where we expect it to be", session.Click("OK"));

                var kept = Write("kept." + extension);
                session.Run("open " + kept);
                // Cancelling Confirm Import leaves kept open and in place for the steps after it.
                Assert.Contains("Confirm Import", session.Click("Cancel"));

                // With Pickup removed, the next click reports a configuration error; kept is still
                // the open file here.
                Directory.Delete(PickUp);
                Assert.Contains("the configuration for the HowNow add-in is incorrect", session.Click("OK"));

                // With the app killed, the next click reports that it is not running, and Dispose
                // then skips its own kill.
                _editApp.Kill();
                _editApp.WaitForExit();
                Assert.Contains("The edit app is not running", session.Click("OK"));

                // None of the stopped adds closed, moved or deleted held or kept.
                Assert.Contains(held, session.Run("list"));
                Assert.Contains(kept, session.Run("list"));
                Assert.True(File.Exists(held) && File.Exists(kept));
            }
        }

        private string Write(string name)
        {
            var path = Path.Combine(_files, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, name);
            return path;
        }

        public void Dispose()
        {
            if (!_editApp.HasExited)
                _editApp.Kill();
        }
    }
}
