namespace DalleVik.Portable.I18n
{
    /// <summary>The language the phone is set to, as the platform names it.</summary>
    public interface IDeviceSystemLanguage
    {
        PlatformCulture GetDeviceLanguage();
    }

    /// <summary>A platform locale name ("en_US") in .NET form ("en-US").</summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString) => PlatformString = platformCultureString?.Replace('_', '-');

        public string PlatformString { get; }
    }
}
