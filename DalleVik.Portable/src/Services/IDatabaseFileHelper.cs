/*
 * Contract that maps a file name to a local file path string.
 */
namespace DalleVik.Portable.Services
{
    public interface IDatabaseFileHelper
    {
        string GetLocalFilePath(string filename);
    }
}
