/*
 * Wraps one ShareItem as the body of a reshare request.
 */
namespace DalleVik.Portable.Models
{
    public class ReshareRequest
    {
        public ShareItem ShareItem { get; set; }
    }
}
