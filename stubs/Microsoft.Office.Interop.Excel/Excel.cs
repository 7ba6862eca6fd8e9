// Stand-in for Excel's interop assembly (Microsoft.Office.Interop.Excel, not served by NuGet): only
// the types and members that the add-in uses, declared as COM interfaces as the real ones are. The
// Excel stand-in host in stubs/OfficeHost implements them.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport, Guid("1FD07C57-85EA-424F-9CEF-6FD457C9019A"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _Application
    {
        string Version { get; }
        Workbooks Workbooks { get; }
        Workbook ActiveWorkbook { get; }
        ProtectedViewWindows ProtectedViewWindows { get; }
    }

    [ComImport, Guid("EAE50EED-F5ED-4EE5-94B8-4DD230B388C3"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Workbooks : IEnumerable
    {
        int Count { get; }
    }

    [ComImport, Guid("B3E7C2D4-61A9-4F08-8C5E-2A9D0F4B7E63"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ProtectedViewWindows : IEnumerable
    {
    }

    [ComImport, Guid("2778465A-6979-40DB-9A45-0325CBD9BC99"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Workbook
    {
        string FullName { get; }
        string Path { get; }
        string Name { get; }
        void Save();
        /// <summary>
        /// Excel's SaveAs also takes FileFormat, passwords and other optional arguments, and its
        /// Close also takes Filename and RouteWorkbook. These declarations keep only the parameters
        /// shown.
        /// </summary>
        void SaveAs([Optional] object Filename, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange);
        void Close([Optional] object SaveChanges);
    }

    [ComImport, Guid("EBE1ACEF-C849-44EB-95DE-714A525BB087"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ProtectedViewWindow
    {
        string SourcePath { get; }
        string SourceName { get; }
        Workbook Workbook { get; }
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1,
        xlShared = 2,
        xlExclusive = 3
    }

    public enum XlProtectedViewCloseReason
    {
        xlProtectedViewCloseNormal = 0,
        xlProtectedViewCloseEdit = 1,
        xlProtectedViewCloseForced = 2
    }
}
