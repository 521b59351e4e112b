/*
 * Pairs a token with the extra values that came with it, where one key may map to several values.
 * Both are checked at construction and can't be replaced afterwards, because the setters are
 * private.
 */
namespace AsyncOAuth
{
    using System.Diagnostics;
    using System.Linq;

    public class TokenResponse<T> where T : Token
    {
        /// <summary>
        /// Hides the backing fields from the debugger so only the public properties show.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private T token;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ILookup<string, string> extraData;

        public TokenResponse(T token, ILookup<string, string> extraData)
        {
            Precondition.NotNull(token, "token", "");
            Precondition.NotNull(extraData, "extraData", "");

            Token = token;
            ExtraData = extraData;
        }

        public T Token
        {
            get
            {
                return this.token;
            }

            private set { this.token = value; }
        }

        public ILookup<string, string> ExtraData
        {
            get
            {
                return this.extraData;
            }

            private set { this.extraData = value; }
        }
    }
}
