/*
 * Builds auth state from two places: the refresh token, stored as UTF-8 bytes in secure storage
 * under one fixed key, and the access token and profile taken from the User singleton record. Any
 * exception from reading or deleting is logged and turned into a null or false result rather than
 * thrown. Upserting is not supported here.
 */
using DalleVik.Portable.Models;
using System.Threading.Tasks;
using Splat;

namespace DalleVik.Portable.Storage
{
    public class AuthRepositoryV2RefreshTokenSecure : IAuthRepository, IEnableLogger
    {
        private const string RefreshTokenKey = "RideCommandRefreshToken";

        private readonly ISecureStorageLocker secureStorageLocker;
        private readonly ISingletonRepository<User> userRepository;

        public AuthRepositoryV2RefreshTokenSecure(ISecureStorageLocker secureStoreageLocker, ISingletonRepository<User> userRepository)
        {
            this.secureStorageLocker = secureStoreageLocker;
            this.userRepository = userRepository;
        }

        public Task<bool> TryDelete()
        {
            try
            {
                this.Log().Info("Deleting V2 AuthState...");
                // Only the secure-storage token is removed; the access token and profile on the
                // User record are left as they are.
                this.secureStorageLocker.Delete(RefreshTokenKey);

                return Task.FromResult(true);
            }
            catch (System.Exception ex)
            {
                this.Log().Info($"[AuthRepoV2RefreshTokenSecure] Authentication not stored in this version. Falling back to next. (delete) {ex}");

                return Task.FromResult(false);
            }
        }

        public async Task<AuthState> TryGet()
        {
            try
            {
                // Checking Contains first means a missing key returns null without reading
                // storage.
                if (!this.secureStorageLocker.Contains(RefreshTokenKey))
                {
                    return null;
                }

                var refreshTokenByteArray = this.secureStorageLocker.Retrieve(RefreshTokenKey);

                var userModel = await this.userRepository.Get().ConfigureAwait(false);

                // Both parts must exist. A stored token with no User record, or a null byte array,
                // gives null.
                return userModel != null && refreshTokenByteArray != null
                    ? new AuthState
                    {
                        AccessToken = userModel.AccessToken,
                        RefreshToken = System.Text.Encoding.UTF8.GetString(refreshTokenByteArray),
                        Profile = userModel.Profile,
                    }
                    : null;
            }
            catch (System.Exception ex)
            {
                this.Log().Info($"[AuthRepoV2RefreshTokenSecure] Authentication not stored in this version. Falling back to next. (get) {ex}");

                return null;
            }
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
