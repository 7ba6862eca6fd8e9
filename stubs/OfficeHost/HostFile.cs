// Stand-in for Word's documents and Excel's workbooks: a real file on disk, read when it opens and
// written by Save and SaveAs.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace OfficeHost
{
    [ComVisible(true)]
    public class HostFile : Word.Document, Excel.Workbook
    {
        private static readonly FieldInfo WrapperCount =
            Type.GetType("Mono.Interop.ComInteropProxy").GetField("ref_count", BindingFlags.NonPublic | BindingFlags.Instance);

        private readonly HostApplication _app;
        private readonly byte[] _content;
        private readonly string _newName;
        private string _path;
        private object _wrapper;

        public HostFile(HostApplication app, string newName)
        {
            _app = app;
            _newName = newName;
            _content = new byte[0];
        }

        public HostFile(HostApplication app, string path, byte[] content)
        {
            _app = app;
            _path = path;
            _content = content;
        }

        /// <summary>
        /// An unsaved file has no Path, and its FullName is its Name.
        /// </summary>
        public string FullName => _path ?? _newName;

        public string Path => _path == null ? string.Empty : System.IO.Path.GetDirectoryName(_path);

        public string Name => _path == null ? _newName : System.IO.Path.GetFileName(_path);

        public void Save() => System.IO.File.WriteAllBytes(_path ?? throw new InvalidOperationException(Name + " was never saved"), _content);

        /// <summary>
        /// Takes backslashes as separators, as Windows does, and adds the host's extension to a name
        /// without one.
        /// </summary>
        private void SaveAs(object fileName)
        {
            var path = System.IO.Path.GetFullPath(((string)fileName).Replace('\\', '/'));
            _path = System.IO.Path.HasExtension(path) ? path : path + _app.Extension;
            Save();
        }

        void Word.Document.SaveAs(ref object fileName) => SaveAs(fileName);

        void Excel.Workbook.SaveAs(object fileName, Excel.XlSaveAsAccessMode accessMode) => SaveAs(fileName);

        void Word.Document.Close(ref object saveChanges, ref object originalFormat, ref object routeDocument) => Close();

        void Excel.Workbook.Close(object saveChanges)
        {
            if (saveChanges is true)
                Save();
            Close();
        }

        internal void Close() => _app.Closed(this);

        /// <summary>
        /// The add-in releases the file it gets from the host with Marshal.ReleaseComObject, which
        /// takes a COM object. Mono gives a managed object back unwrapped, so the file is handed out
        /// as .NET hands out a COM object: through one wrapper whose count rises each time.
        /// </summary>
        internal object Wrap()
        {
            var proxy = _wrapper == null ? null : RemotingServices.GetRealProxy(_wrapper);
            if (proxy != null && (int)WrapperCount.GetValue(proxy) > 0)
                WrapperCount.SetValue(proxy, (int)WrapperCount.GetValue(proxy) + 1);
            else
                _wrapper = Marshal.GetTypedObjectForIUnknown(Marshal.GetIUnknownForObject(this), Type.GetType("System.__ComObject"));
            return _wrapper;
        }
    }
}
