namespace OfficeAddin.Models
{
    /// <summary>
    /// Names of the properties attached to every log event.
    /// </summary>
    public enum LogFields
    {
        ApplicationName,
        EnvironmentName,
        EnvironmentType,
        ApplicationVersion,
        MergeDeployVersion,
        Application
    }
}
