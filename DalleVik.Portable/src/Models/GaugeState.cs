/*
 * Holds unlock state and the passcode the user entered.
 */
namespace DalleVik.Portable.Models
{
    public class GaugeState
    {
        public bool IsAttemptingUnlock { get; set; }

        public bool DoesNeedSync { get; set; }

        public string UserEnteredPasscode { get; private set; } = string.Empty;

        public bool IsPasscodeSet
        {
            get
            {
                // A null or empty passcode counts as not set.
                if (!string.IsNullOrEmpty(UserEnteredPasscode))
                {
                    return true;
                }

                return false;
            }
        }

        public void ClearUserEnteredPasscode()
        {
            this.UserEnteredPasscode = string.Empty;
        }

        /// <summary>
        /// Storing a passcode also clears IsAttemptingUnlock; passing null or an empty string
        /// leaves IsPasscodeSet false.
        /// </summary>
        public void SetUserEnteredPasscode(string password)
        {
            this.UserEnteredPasscode = password;

            this.IsAttemptingUnlock = false;
        }
    }
}
