/*
 * Wraps AuthStateService with a short-lived copy of Get's result, so repeated reads within
 * CacheAge skip the repository and the token checks. A version counter guards the cache: Upsert
 * and Delete bump it before and after writing. Get stores its result only if the version it saw
 * before reading is unchanged. Upsert and Delete are serialised by a per-instance mutex that is
 * separate from the base class's static one.
 */
using System;
using System.Security.Cryptography;

using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using System.Threading.Tasks;
using Xamarin.Essentials;
using DalleVik.Portable.Exceptions;
using Splat;


namespace DalleVik.Portable.Services
{
    public class CachedAuthStateService
        : AuthStateService
        , IEnableLogger
    {
        /// <summary>
        /// Taken by Upsert and Delete only; Get never waits on it.
        /// </summary>
        readonly SafeMutex mutex = new SafeMutex();
        AuthState cachedAuthState;
        DateTime cacheExpiration;
        readonly object cacheSync = new object();
        /// <summary>
        /// Bumped by every InvalidateCache, so an in-flight Get can tell that a write may have
        /// happened while it read.
        /// </summary>
        int cacheVersion;
        bool showDebugInfo = false;

        /// <summary>
        /// A new CacheAge affects only expirations set by later refreshes.
        /// </summary>
        private TimeSpan cacheAge = TimeSpan.FromMinutes(1);
        public TimeSpan CacheAge
        {
            get => cacheAge;
            set => SetProperty(ref cacheAge, value);
        }

        public CachedAuthStateService(IOidcClient authClient,
                                      IAuthRepository authRepository,
                                      IEventHub eventHub,
                                      INetworkConnectivityService networkConnectivityService,
                                      IConfigurationService configurationService,
                                      IThreadInvocationHelper threadHelper,
                                      IXamarinEssentialsService xamarinEssentialsService)
            : base(authClient, authRepository, eventHub, networkConnectivityService, configurationService, threadHelper, xamarinEssentialsService)
        {
            InvalidateCache();
        }

        public override async Task<AuthState> Get()
        {
            AuthState returnAuth = null;

            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine("Entered CachedAuthStateService.Get()");

            // DateTime.MinValue, set by InvalidateCache, always fails this test, forcing a fresh
            // read.
            if (DateTime.UtcNow.Ticks < cacheExpiration.Ticks)
            {
                if (showDebugInfo)
                    System.Diagnostics.Debug.WriteLine("CachedAuthStateService.Get() returning cachedValue");
                returnAuth = cachedAuthState;
            }
            else
            {
                if (showDebugInfo)
                    System.Diagnostics.Debug.WriteLine("CachedAuthStateService.Get() getting new cached value");
                int version;
                lock (cacheSync)
                    version = cacheVersion;
                returnAuth = await base.Get();
                // Caches the result even when base.Get took an error path, for the full CacheAge,
                // unless the cache was invalidated while reading.
                lock (cacheSync)
                {
                    // Example: Get records version 3, then base.Get finds no stored state and
                    // calls the overridden Delete, which invalidates twice and leaves version 5.
                    // The check fails, so that logged-out result is returned but not cached. A
                    // token refresh does the same through Upsert.
                    if (version == cacheVersion)
                        Refresh(returnAuth);
                }
            }

            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine("Exited CachedAuthStateService.Get()");

            return returnAuth;
        }

        public override async Task Upsert(Action<AuthState> upsertAction)
        {
            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine("Entered CachedAuthStateService.Upsert()");

            bool isLocked = false;

            try
            {
                isLocked = await mutex.WaitAsync(); //lock the entire area to ensure we don't reset the cache with a null auth service

                // Invalidating before the write stops concurrent Gets from serving the old cached
                // value during it. Invalidating after it discards anything a Get cached while the
                // write was in progress.
                InvalidateCache();
                await base.Upsert(upsertAction);
                InvalidateCache();

            }
            finally
            {
                if (isLocked)
                    mutex.Release();
            }

            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine("Exited CachedAuthStateService.Upsert()");
        }

        public override async Task<bool> Delete()
        {
            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine("Entered CachedAuthStateService.Delete()");

            bool result = false;

            bool isLocked = false;

            try
            {
                isLocked = await mutex.WaitAsync(); //lock the entire area to ensure we don't reset the cache with a null auth service

                InvalidateCache();
                result = await base.Delete();
                InvalidateCache();

            }
            finally
            {
                if (isLocked)
                    mutex.Release();
            }

            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine("Exited CachedAuthStateService.Delete()");

            return result;
        }

        void InvalidateCache()
        {
            lock (cacheSync)
            {
                cacheVersion++;
                cacheExpiration = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Called only inside lock(cacheSync) by Get, keeping the version check and the store
        /// together.
        /// </summary>
        void Refresh(AuthState newState)
        {
            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine("CachedAuthStateService.Refresh()");

            cachedAuthState = newState;
            cacheExpiration = DateTime.UtcNow.Add(CacheAge);
        }
    }
}
