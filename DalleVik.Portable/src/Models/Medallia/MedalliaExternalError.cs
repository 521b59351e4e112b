/*
 * Data holder pairing an integer error code with a message text.
 */
namespace DalleVik.Portable.Models.Medallia
{
    public class MedalliaExternalError
    {
        public int ErrorCode { get; set; }
        public string Message { get; set; }
    }
}
