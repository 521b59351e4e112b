/*
 * Carries a new authentication state as a message; the constructor sets it once and the property
 * cannot be changed from outside the class.
 */
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    public class AuthenticationStateChangedMessage
    {
        /// <summary>
        /// The new <see cref="AuthenticationState"/>.
        /// </summary>
        public AuthenticationState NewAuthenticationState { get; private set; }

        public AuthenticationStateChangedMessage(AuthenticationState newState)
        {
            NewAuthenticationState = newState;
        }
    }
}
