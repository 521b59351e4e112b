namespace DalleVik.Portable.Extensions
{
    /// <summary>The name the tracker pages use for <see cref="Converters.EntityColorToColorConverter"/>.</summary>
    public class EntityColorConverter : Converters.EntityColorToColorConverter
    {
    }
}
