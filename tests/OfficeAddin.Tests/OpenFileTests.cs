/*
 * Writes open-file records under the current user's registry as the client would, then opens,
 * views, edits and closes files in the host and checks each record's Status. The constructor
 * deletes the whole records key, so every test starts with none. Records returns the keys in the
 * registry's listing order, and each Status check reads them back in that same order.
 */
using System.IO;
using System.Linq;
using Microsoft.Win32;
using OfficeAddin.Helpers;
using Xunit;

namespace OfficeAddin.Tests
{
    /// <summary>
    /// Open-file tracking and Protected View, against OpenFiles records that the test writes as the
    /// HowNow client would, each with a Filename and a Status.
    /// </summary>
    public class OpenFileTests
    {
        private const string OpenFiles = @"Software\ixsalia\HowNow\OpenFiles";
        private readonly string _files = TestConfig.Folder();

        /// <summary>
        /// Passing false stops DeleteSubKeyTree from throwing when the key does not exist.
        /// </summary>
        public OpenFileTests() => Registry.CurrentUser.DeleteSubKeyTree(OpenFiles, false);

        [Theory]
        [InlineData("word", "docx")]
        [InlineData("excel", "xlsx")]
        public void ClosingATrackedFileMarksItsRecordClosedAndLeavesTheOthersOpen(string app, string extension)
        {
            var closed = Write("Closed." + extension);
            var open = Write("open." + extension);
            // The first record holds the name in upper case, so closing the file must match it
            // without regard to case.
            var records = Records(closed.ToUpper(), open);
            using (var session = new AddinSession(app))
            {
                session.Run("open " + closed);
                session.Run("open " + open);

                session.Run("close " + closed);

                // Select is lazy, so each Status is read from the registry when Assert.Equal runs.
                // Only the closed file's record changes.
                Assert.Equal(new[] { "Closed", "Open" }, records.Select(Status));
            }
        }

        [Theory]
        [InlineData("word", "docx")]
        [InlineData("excel", "xlsx")]
        public void AFileInProtectedViewStaysOpenUntilItsWindowClosesOtherThanToEdit(string app, string extension)
        {
            var edited = Write("edited." + extension);
            var viewed = Write("viewed." + extension);
            var records = Records(edited, viewed);
            using (var session = new AddinSession(app))
            {
                // Viewing in Protected View and then creating a new file leaves both records Open.
                session.Run("view " + viewed);
                session.Run("new");
                Assert.Equal(new[] { "Open", "Open" }, records.Select(Status));
                // Closing the view window marks only the viewed file's record Closed.
                session.Run("closeview " + viewed);
                Assert.Equal(new[] { "Open", "Closed" }, records.Select(Status));

                session.Run("view " + edited);
                // Switching from view to edit is not a close, so the edited file's record stays
                // Open and the file stays listed.
                session.Run("edit " + edited);
                Assert.Equal(new[] { "Open", "Closed" }, records.Select(Status));
                Assert.Contains(edited, session.Run("list"));
            }
        }

        [Theory]
        [InlineData("false", "Closed")]
        [InlineData("true", "Open")]
        public void UnloadingMarksEveryTrackedFileClosedOnPremiseOnly(string useCloud, string status)
        {
            // One file is opened normally and one in Protected View; both are tracked.
            var word = Write("a.docx");
            var viewed = Write("b.docx");
            var records = Records(word, viewed);
            using (var session = new AddinSession("word", ("UseCloud", useCloud)))
            {
                session.Run("open " + word);
                session.Run("view " + viewed);

                session.Run("quit");

                // On quit, both records become Closed when UseCloud is false and stay Open when it
                // is true.
                Assert.Equal(new[] { status, status }, records.Select(Status));
            }
        }

        [Fact]
        public void RemoveFromOpenFilesStopsAtTheFirstMatchAndAtARecordWithoutAFilename()
        {
            var file = Write("a.docx");
            // Two records for the same file.
            var twice = Records(file, file);

            RegistryHelper.RemoveFromOpenFiles(file);

            // Only the first matching record is marked Closed.
            Assert.Equal(new[] { "Closed", "Open" }, twice.Select(Status));
            // No false argument here: the key must exist, and Records above created it.
            Registry.CurrentUser.DeleteSubKeyTree(OpenFiles);
            // The first record has no Filename, so the search stops there and the file's record
            // stays Open.
            var afterBlank = Records(null, file);

            RegistryHelper.RemoveFromOpenFiles(file);

            Assert.Equal(new[] { "Open", "Open" }, afterBlank.Select(Status));
        }

        private string Write(string name)
        {
            var path = Path.Combine(_files, name);
            File.WriteAllText(path, name);
            return path;
        }

        /// <summary>
        /// Writes an Open record for each file name (none for null) in the order in which the registry
        /// lists them, and returns their keys in that order.
        /// </summary>
        private static string[] Records(params string[] filenames)
        {
            // Keys are created first and then read back; each file name goes to the key at that
            // listing position, not to the key whose name is its index.
            for (var i = 0; i < filenames.Length; i++)
                Registry.CurrentUser.CreateSubKey($@"{OpenFiles}\{i}").Close();
            string[] names;
            using (var openFiles = Registry.CurrentUser.OpenSubKey(OpenFiles))
                names = openFiles.GetSubKeyNames();
            for (var i = 0; i < names.Length; i++)
            {
                using (var record = Registry.CurrentUser.OpenSubKey($@"{OpenFiles}\{names[i]}", true))
                {
                    // A null name leaves the record without a Filename value, which gives the
                    // blank record the removal test needs.
                    if (filenames[i] != null)
                        record.SetValue("Filename", filenames[i]);
                    record.SetValue("Status", "Open");
                }
            }

            return names;
        }

        private static string Status(string record)
        {
            using (var key = Registry.CurrentUser.OpenSubKey($@"{OpenFiles}\{record}"))
                return (string)key.GetValue("Status");
        }
    }
}
