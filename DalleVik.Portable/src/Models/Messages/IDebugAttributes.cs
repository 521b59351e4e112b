namespace DalleVik.Portable.Models.Messages
{
    /// <summary>A source of debug attributes, published as DebugAttributeChangedMessage.</summary>
    public interface IDebugAttributes
    {
    }
}
