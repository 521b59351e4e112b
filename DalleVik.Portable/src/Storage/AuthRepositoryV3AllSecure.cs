/*
 * Keeps the authentication state as one JSON document, UTF-8 encoded, under a single
 * secure-storage key, and offers try-style get, upsert and delete that return null or false
 * instead of throwing. TryUpsert reads the current state through TryGet, lets the caller change
 * it, then writes the whole object back. TryGet deletes an entry it cannot read or parse, and the
 * log text treats null or false as falling back to another store.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using Splat;

namespace DalleVik.Portable.Storage
{
    public class AuthRepositoryV3AllSecure : IAuthRepository, IEnableLogger
    {
        /// <summary>
        /// Despite its name, the key holds the whole serialized AuthState, not only a token.
        /// </summary>
        private const string RefreshTokenKey = "RideCommandAuthentication";

        private readonly ISecureStorageLocker secureStorageLocker;

        public AuthRepositoryV3AllSecure(ISecureStorageLocker secureStoreageLocker)
        {
            secureStorageLocker = secureStoreageLocker;
        }

        public Task<bool> TryDelete()
        {
            try
            {
                // With the Contains check, a missing entry still counts as a successful delete and
                // returns true.
                if (secureStorageLocker.Contains(RefreshTokenKey))
                {
                    secureStorageLocker.Delete(RefreshTokenKey);
                }
                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                this.Log().Info($"[AuthRepoV3AllSecure] Authentication not stored in this version. Falling back to next. (delete) {e}");
                return Task.FromResult(false);
            }
        }

        public async Task<AuthState> TryGet()
        {
            try
            {
                if (!secureStorageLocker.Contains(RefreshTokenKey))
                {
                    this.Log().Info("[AuthRepoV3AllSecure] Authentication not stored in this version. Falling back to next. (get)");
                    // Null means nothing is stored under the key; a corrupt entry also ends in
                    // null below.
                    return null;
                }

                var bytes = secureStorageLocker.Retrieve(RefreshTokenKey);
                var json = System.Text.Encoding.UTF8.GetString(bytes);
                return JsonConvert.DeserializeObject<AuthState>(json);
            }
            catch (Exception e)
            {
                this.Log().Info($"[AuthRepoV3AllSecure] Authentication corrupt. Fixing and falling back. (get) {e}");
                // Removes the unreadable entry so the next read finds nothing stored instead of
                // failing on the same data again.
                await TryDelete();
                return null;
            }
        }

        public async Task<bool> TryUpsert(Action<AuthState> upsertAction)
        {
            try
            {
                // A null from TryGet, whether the entry was missing or corrupt, starts from a new
                // AuthState, so the action always receives a non-null object.
                var authState = await TryGet() ?? new AuthState();
                upsertAction.Invoke(authState);
                var authStatejson = JsonConvert.SerializeObject(authState);
                var bytes = System.Text.Encoding.UTF8.GetBytes(authStatejson);
                // Overwrites the key with the full state; if the action or serializer throws
                // first, nothing is written and false is returned.
                secureStorageLocker.Store(RefreshTokenKey, bytes);
                return true;
            }
            catch (Exception e)
            {
                this.Log().Info($"[AuthRepoV3AllSecure] Authentication not stored in this version. Falling back to next. (upsert) {e}");
                return false;
            }
        }
    }
}
