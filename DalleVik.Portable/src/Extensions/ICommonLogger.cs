namespace DalleVik.Portable.Extensions
{
    /// <summary>
    /// Marks a class that writes through CommonLoggerExtension.
    /// </summary>
    public interface ICommonLogger
    {
    }
}
