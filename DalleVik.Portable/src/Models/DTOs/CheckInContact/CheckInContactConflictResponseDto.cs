/*
 * Two flags read with default JSON names: IsEmailUsed and IsPhoneUsed.
 */
namespace DalleVik.Portable.Models.DTOs.CheckInContact
{
    public class CheckInContactConflictResponseDto
    {
        public bool IsEmailUsed { get; set; }
        public bool IsPhoneUsed { get; set; }
    }
}
