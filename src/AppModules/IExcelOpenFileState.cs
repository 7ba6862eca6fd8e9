/*
 * Adds no members: a distinct IOpenFileState type, apart from IWordOpenFileState.
 */
namespace OfficeAddin.AppModules
{
    public interface IExcelOpenFileState : IOpenFileState
    {
    }
}
