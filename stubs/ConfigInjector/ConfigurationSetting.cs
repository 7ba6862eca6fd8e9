// Stand-in for the ConfigInjector package (not served by NuGet): a setting is a class of its own
// whose value is read from appSettings under the class's name.
namespace ConfigInjector
{
    public interface IConfigurationSetting
    {
    }

    public abstract class ConfigurationSetting<T> : IConfigurationSetting
    {
        public virtual T Value { get; set; }

        public static implicit operator T(ConfigurationSetting<T> setting) => setting.Value;

        public override string ToString() => Value?.ToString();
    }
}
