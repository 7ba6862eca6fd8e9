// Stand-in for Word's interop assembly (Microsoft.Office.Interop.Word, not served by NuGet): only the
// types and members that the add-in uses, declared as COM interfaces as the real ones are. The Word
// stand-in host in stubs/OfficeHost implements them.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    [ComImport, Guid("C14B94B5-2124-4431-892B-DDB5510F6E44"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _Application
    {
        string Version { get; }
        Documents Documents { get; }
        Document ActiveDocument { get; }
        ProtectedViewWindows ProtectedViewWindows { get; }
    }

    [ComImport, Guid("9030451A-CFBA-4D6C-AF8C-D8BEC1CA831B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Documents : IEnumerable
    {
        int Count { get; }
    }

    [ComImport, Guid("5A1F1B8E-2C0D-4E52-9B63-7D4C1A0F3E21"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ProtectedViewWindows : IEnumerable
    {
    }

    [ComImport, Guid("DC07816E-C456-41AA-8AC5-A5B76373B87F"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Document
    {
        string FullName { get; }
        string Path { get; }
        string Name { get; }
        void SaveAs([Optional] ref object FileName);
        void Close([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument);
    }

    [ComImport, Guid("73A8D3B5-6BD4-4CA6-92B8-E188D4E639B0"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ProtectedViewWindow
    {
        string SourcePath { get; }
        string SourceName { get; }
        Document Document { get; }
    }

    public enum WdProtectedViewCloseReason
    {
        wdProtectedViewCloseNormal = 0,
        wdProtectedViewCloseEdit = 1,
        wdProtectedViewCloseForced = 2
    }
}
