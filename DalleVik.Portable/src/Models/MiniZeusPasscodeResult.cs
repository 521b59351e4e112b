/*
 * Holds the result of a passcode check. It records whether the passcode was correct, plus two
 * flags, too many attempts and gauge unlocked, that default to false when they are omitted.
 */
namespace DalleVik.Portable.Models
{
    public class MiniZeusPasscodeResult
    {
        public MiniZeusPasscodeResult(bool isCorrectPasscode, bool tooManyAttempts = false, bool isGaugeUnlocked = false)
        {
            IsCorrectPasscode = isCorrectPasscode;
            TooManyAttempts = tooManyAttempts;
            IsGaugeUnlocked = isGaugeUnlocked;
        }
        public bool IsCorrectPasscode{ get; set; }
        public bool TooManyAttempts{ get; set; }
        public bool IsGaugeUnlocked { get; set; }
    }
}
