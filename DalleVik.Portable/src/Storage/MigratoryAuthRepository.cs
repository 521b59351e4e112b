/*
 * Wraps another IAuthRepository, logging each call before forwarding it, and normalizes reads so
 * that a stored state whose CurrentState is None reaches callers as null.
 */
using DalleVik.Portable.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Splat;

namespace DalleVik.Portable.Storage
{
    public class MigratoryAuthRepository : IAuthRepository, IEnableLogger
    {
        private readonly IAuthRepository authRepository;

        public MigratoryAuthRepository(IAuthRepository authRepository)
        {
            this.authRepository = authRepository;
        }

        public async Task<bool> TryDelete()
        {
            this.Log().Info($"[AuthState] Delete");
            // The inner result is passed through unchanged: true stays true and false stays false.
            var deleted = await authRepository.TryDelete();
            if (deleted) return true;

            return false;
        }

        public async Task<AuthState> TryGet()
        {
            this.Log().Info($"[AuthState] Get");

            var authState = await authRepository.TryGet();

            // A stored state whose CurrentState is None is treated like no record, and the
            // caller gets null.
            if (authState != null && authState.CurrentState() != AuthenticationState.None) {
                // Logs the runtime type name of the inner repository, which shows which concrete
                // store answered.
                this.Log().Info($"[AuthState] Get from {authRepository.GetType().Name} : {authState.CurrentState()}");
                return authState;
            }
            this.Log().Info($"[AuthState] Get: No login record. Presumed not logged in.");
            return null;
        }

        public async Task<bool> TryUpsert(Action<AuthState> upsertAction)
        {
            this.Log().Info($"[AuthState] Upsert");
            // The action goes to the inner repository untouched, so that repository decides
            // whether it runs and what the returned bool means.
            return await authRepository.TryUpsert(upsertAction);
        }
    }
}
