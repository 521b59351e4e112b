/*
 * Reads auth state from the stored User singleton record, keeping refresh token, access token and
 * profile on that record. It deletes by clearing those three fields, and it does not support
 * writing.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Storage
{
    public class AuthRepositoryV1AllUserRepository : IAuthRepository
    {
        private readonly ISingletonRepository<User> userRepository;

        public AuthRepositoryV1AllUserRepository(ISingletonRepository<User> userRepository)
        {
            this.userRepository = userRepository;
        }

        public async Task<bool> TryDelete()
        {
            // Upsert edits the existing record in place, so the record itself stays and only the
            // auth fields are nulled.
            await userRepository.Upsert(u =>
            {
                u.RefreshToken = null;
                u.AccessToken = null;
                u.Profile = null;
            });

            return true;
        }

        public async Task<AuthState> TryGet()
        {
            var user = await userRepository.Get().ConfigureAwait(false);

            if (user == null) return null;

            // A refresh token with no access token gives a logged-out state instead of copying the
            // tokens across.
            if (user.AccessToken == null && !string.IsNullOrEmpty(user.RefreshToken))
            {
                return new AuthState().LogOut();
            }

            return new AuthState
            {
                RefreshToken = user.RefreshToken,
                AccessToken = user.AccessToken,
                Profile = user.Profile,
            };
        }

        /// <summary>
        /// The action is never invoked, so callers always get false.
        /// </summary>
        public Task<bool> TryUpsert(System.Action<AuthState> upsertAction)
        {
            return Task.FromResult(false);
        }
    }
}
