namespace OfficeAddin.Models
{
    /// <summary>
    /// How ShellExecute shows the window of the program it starts (Win32's SW_ values).
    /// </summary>
    public enum ShowCommands
    {
        SW_SHOWNORMAL = 1
    }
}
