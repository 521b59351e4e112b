/*
 * A decoded image as a platform provides it: its pixel size and its bytes.
 */
namespace DalleVik.Portable
{
    public interface IImage
    {
        int Width { get; }
        int Height { get; }
        byte[] ToBytes();
    }
}
