/*
 * Drives the add-in through the host for registration, ribbon loading, start-up auto-update and
 * handler errors. Results are checked in the registry, in the host's output, in the mark a feed's
 * installer leaves, and in the log the session collects. Tests that read the log run quit first,
 * because the session's log is complete only after the host has quit.
 */
using System.IO;
using System.Threading;
using Microsoft.Win32;
using OfficeHost;
using Xunit;

namespace OfficeAddin.Tests
{
    /// <summary>
    /// Register, load, start-up, errors and unload, through AddinModule as the host stand-in drives it.
    /// </summary>
    public class HostTests
    {
        /// <summary>
        /// Per-user key for Word. The Excel key is the same path with Word replaced by Excel.
        /// </summary>
        private const string WordRegistration = @"Software\Microsoft\Office\Word\Addins\OfficeAddin.AddinModule";

        [Fact]
        public void RegisterWritesTheRegistrationAndOnlyARegisteredAddinLoads()
        {
            // Unregistering first clears any registration that earlier tests left, so the refused
            // load below is really checked.
            Program.Register(false);
            Assert.Null(Registry.CurrentUser.OpenSubKey(WordRegistration));
            Assert.Null(Registry.CurrentUser.OpenSubKey(WordRegistration.Replace("Word", "Excel")));
            var host = Host.Create(TestConfig.Write(), out _);
            Assert.Contains("no add-in is registered", host.Load("word"));

            // Runs the ComRegisterFunction of each exported type in the add-in, which should
            // create both keys checked next.
            Program.Register(true);

            using (var key = Registry.CurrentUser.OpenSubKey(WordRegistration))
            {
                // GetValue returns the stored DWORD as a boxed int, so it compares equal to the
                // int literal.
                Assert.Equal(3, key.GetValue("LoadBehavior"));
                Assert.Equal("HowNow Office Add-in", key.GetValue("FriendlyName"));
            }

            Assert.NotNull(Registry.CurrentUser.OpenSubKey(WordRegistration.Replace("Word", "Excel")));
        }

        [Theory]
        [InlineData("word")]
        [InlineData("excel")]
        public void LoadingShowsTheRibbonWithItsButton(string app)
        {
            using (var session = new AddinSession(app))
            {
                // The host prints the ribbon as a tree indented two spaces per level, so this
                // checks the tab, group and button nesting as well as their names.
                Assert.Contains("tab HowNow\n    group Office Add-in\n      button Add To HowNow", session.Loaded);
            }
        }

        [Fact]
        public void StartupInTheLocalEnvironmentSkipsTheUpdateAndLogsBothVersions()
        {
            var feed = Feed(out var installed);
            using (var session = new AddinSession("word", ("EnvironmentType", "Local"), ("AutoUpdateVersionPath", feed)))
            {
                // Quitting flushes the log, so the assertions below see all of it.
                session.Run("quit");

                Assert.Contains("Local environment, auto-update skipped", session.Log);
                Assert.Contains("\"ApplicationVersion\":\"16.0\"", session.Log);
                Assert.Contains("\"MergeDeployVersion\":\"1.0.0.0\"", session.Log);
                Assert.False(File.Exists(installed));
            }
        }

        [Fact]
        public void StartupElsewhereDownloadsAndStartsANewerInstaller()
        {
            var feed = Feed(out var installed);
            using (var session = new AddinSession("excel", ("EnvironmentType", "Production"), ("AutoUpdateVersionPath", feed)))
            {
                // The installer runs on its own after start-up, so this polls up to 100 times at
                // 100 ms, about ten seconds, for its mark.
                for (var i = 0; i < 100 && !File.Exists(installed); i++)
                    Thread.Sleep(100);

                Assert.True(File.Exists(installed));
                session.Run("quit");
            }
        }

        [Fact]
        public void AnErrorFromAHandlerIsLoggedAndTheHostGoesOn()
        {
            var folder = TestConfig.Folder();
            File.WriteAllText(Path.Combine(folder, "a.docx"), "a");
            // UseCloud true with an edit-app folder under a directory that does not exist makes
            // the add handler fail while looking up that folder.
            using (var session = new AddinSession("word", ("UseCloud", "true"), ("EditAppInstallFolderRelativeToLocalApplicationDataFolder", "missing/" + Path.GetFileName(folder))))
            {
                session.Run("open " + Path.Combine(folder, "a.docx"));

                // OK answers any dialog the failure shows. Click returns once the command has
                // returned.
                session.Click("OK");

                // The file is still listed after the handler threw, which shows the host kept
                // running.
                Assert.Contains(Path.Combine(folder, "a.docx"), session.Run("list"));
                session.Run("quit");
                Assert.Contains("Unhandled error from Addin Express", session.Log);
                Assert.Contains("Failed to get Edit App install folder", session.Log);
            }
        }

        /// <summary>
        /// An update feed whose Release track offers a newer version with an installer that leaves a
        /// mark at installed.
        /// </summary>
        private static string Feed(out string installed)
        {
            // Writes a Release track holding a version line and an installer name, plus a shell
            // installer that touches installed. The folder is returned as a file URI with a
            // trailing slash, so names in the feed resolve inside it.
            var folder = TestConfig.Folder();
            installed = Path.Combine(folder, "installed");
            File.WriteAllText(Path.Combine(folder, "Release"), "9.0.0.0\ninstaller.sh\n");
            File.WriteAllText(Path.Combine(folder, "installer.sh"), $"touch '{installed}'\n");
            return new System.Uri(folder + "/").AbsoluteUri;
        }
    }
}
