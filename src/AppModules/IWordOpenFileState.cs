/*
 * Adds no members: a distinct IOpenFileState type, apart from IExcelOpenFileState.
 */
namespace OfficeAddin.AppModules
{
    public interface IWordOpenFileState : IOpenFileState
    {
    }
}
