// Stand-in for Word and Excel: the application object handed to the add-in, holding the open files
// and Protected View windows and reporting their changes as the hosts do (Word's DocumentChange,
// Excel's CommandBarsUpdate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace OfficeHost
{
    public abstract class HostApplication
    {
        internal readonly List<HostFile> Files = new List<HostFile>();
        internal readonly List<ProtectedView> Views = new List<ProtectedView>();
        private int _created;

        internal ADXAddinModule Module { get; set; }

        internal HostFile ActiveFile { get; private set; }

        internal abstract string Name { get; }

        internal abstract ADXRibbons Ribbon { get; }

        /// <summary>
        /// The name of a new file before it is saved, and the extension that SaveAs adds.
        /// </summary>
        internal abstract string NewFileName { get; }

        internal abstract string Extension { get; }

        /// <summary>
        /// The version is fixed here, where Word and Excel report the version that is installed.
        /// </summary>
        public string Version => "16.0";

        protected FileList OpenFiles => new FileList(Files);

        protected object Active => ActiveFile?.Wrap();

        internal abstract void ReportChange();

        internal abstract void ReportViewOpen(ProtectedView view);

        internal abstract void ReportViewClose(ProtectedView view, bool edit);

        /// <summary>
        /// Opens the file at path, or a new one for no path, and makes it the active one.
        /// </summary>
        internal HostFile Open(string path)
        {
            // A path that is already open is read again and added as a second file, where Word and
            // Excel return or reopen the file they already hold.
            var file = path == null ? new HostFile(this, NewFileName + ++_created) : Read(path);
            Files.Add(file);
            Activate(file);
            return file;
        }

        private HostFile Read(string path) => new HostFile(this, Path.GetFullPath(path), File.ReadAllBytes(path));

        internal void Activate(HostFile file)
        {
            ActiveFile = file;
            ReportChange();
        }

        internal HostFile Find(string name) =>
            Files.FirstOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase) || f.FullName.Equals(Path.GetFullPath(name), StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException("no open file " + name);

        internal void Closed(HostFile file)
        {
            Files.Remove(file);
            if (ActiveFile == file)
                ActiveFile = Files.LastOrDefault();
            ReportChange();
        }

        internal HostFile View(string path)
        {
            var view = new ProtectedView(Read(path));
            Views.Add(view);
            ReportViewOpen(view);
            return view.File;
        }

        /// <summary>
        /// Closes a Protected View window; closed to edit, its file then opens for editing.
        /// </summary>
        internal HostFile CloseView(string path, bool edit)
        {
            var view = Views.FirstOrDefault(v => v.File.FullName == Path.GetFullPath(path)) ?? throw new ArgumentException("no Protected View of " + path);
            // Only the normal and edit reasons are ever reported. The forced close that Office
            // also reports never occurs here.
            ReportViewClose(view, edit);
            Views.Remove(view);
            return edit ? Open(path) : view.File;
        }
    }

    [ComVisible(true)]
    public class WordApplication : HostApplication, Word._Application
    {
        internal override string Name => "Word";

        internal override ADXRibbons Ribbon => ADXRibbons.msrWordDocument;

        internal override string NewFileName => "Document";

        internal override string Extension => ".docx";

        public Word.Documents Documents => OpenFiles;

        public Word.Document ActiveDocument => (Word.Document)Active;

        public Word.ProtectedViewWindows ProtectedViewWindows => new FileList(Views);

        internal override void ReportChange() => Module?.RaiseAppEvent<ADXWordAppEvents>(e => e.RaiseDocumentChange());

        internal override void ReportViewOpen(ProtectedView view) => Module?.RaiseAppEvent<ADXWordAppEvents>(e => e.RaiseProtectedViewWindowOpen(view));

        internal override void ReportViewClose(ProtectedView view, bool edit) =>
            Module?.RaiseAppEvent<ADXWordAppEvents>(e => e.RaiseProtectedViewWindowBeforeClose(view, (int)(edit
                ? Word.WdProtectedViewCloseReason.wdProtectedViewCloseEdit
                : Word.WdProtectedViewCloseReason.wdProtectedViewCloseNormal)));
    }

    [ComVisible(true)]
    public class ExcelApplication : HostApplication, Excel._Application
    {
        internal override string Name => "Excel";

        internal override ADXRibbons Ribbon => ADXRibbons.msrExcelWorkbook;

        internal override string NewFileName => "Book";

        internal override string Extension => ".xlsx";

        public Excel.Workbooks Workbooks => OpenFiles;

        public Excel.Workbook ActiveWorkbook => (Excel.Workbook)Active;

        public Excel.ProtectedViewWindows ProtectedViewWindows => new FileList(Views);

        internal override void ReportChange() => Module?.RaiseAppEvent<ADXExcelAppEvents>(e => e.RaiseCommandBarsUpdate());

        internal override void ReportViewOpen(ProtectedView view) => Module?.RaiseAppEvent<ADXExcelAppEvents>(e => e.RaiseProtectedViewWindowOpen(view));

        internal override void ReportViewClose(ProtectedView view, bool edit) =>
            Module?.RaiseAppEvent<ADXExcelAppEvents>(e => e.RaiseProtectedViewWindowBeforeClose(view, (int)(edit
                ? Excel.XlProtectedViewCloseReason.xlProtectedViewCloseEdit
                : Excel.XlProtectedViewCloseReason.xlProtectedViewCloseNormal)));
    }

    /// <summary>
    /// A copy of the open files, or of the Protected View windows.
    /// </summary>
    [ComVisible(true)]
    public class FileList : Word.Documents, Excel.Workbooks, Word.ProtectedViewWindows, Excel.ProtectedViewWindows
    {
        private readonly List<object> _files;

        /// <summary>
        /// The list is copied when the property is read. Word's Documents and Excel's Workbooks
        /// follow later opens and closes, but this copy keeps the files of that moment.
        /// </summary>
        public FileList(IEnumerable<object> files) => _files = files.ToList();

        public int Count => _files.Count;

        public IEnumerator GetEnumerator() => _files.GetEnumerator();
    }

    [ComVisible(true)]
    public class ProtectedView : Word.ProtectedViewWindow, Excel.ProtectedViewWindow
    {
        public ProtectedView(HostFile file) => File = file;

        internal HostFile File { get; }

        public string SourcePath => File.Path;

        public string SourceName => File.Name;

        public Word.Document Document => File;

        public Excel.Workbook Workbook => File;
    }
}
