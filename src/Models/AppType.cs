namespace OfficeAddin.Models
{
    /// <summary>
    /// The Office host the add-in is loaded in.
    /// </summary>
    public enum AppType
    {
        None,
        Word,
        Excel
    }
}
