/*
 * Builds Polly bulkhead policies for synchronizer keys, choosing the form by key prefix.
 * Source-action keys get a bulkhead wrapped around a jittered retry, with parallelism looked up by
 * the key's last segment. Sync-type keys get a bulkhead of 6, and any other key a bulkhead of 3.
 * Each returned delegate builds a new policy on every call, and the registry stores the first one.
 */
using Polly;
using Polly.Bulkhead;
using Polly.Contrib.WaitAndRetry;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Policies
{
    public class SynchronizerPolicyProviderFactory :
        IDynamicAsyncPolicyProviderFactory
    {
        private Dictionary<string, int> maxParellelismForSyncModelDynamicDictionary;

        public SynchronizerPolicyProviderFactory()
        {
            maxParellelismForSyncModelDynamicDictionary = CreateKnownMaxParellelismForSyncModelDynamic();
        }

        public bool IsKeyPartiallyKnown(string dynamicKey)
        {
            // Claims every key with the synchronizer prefix, so this factory answers for all such
            // keys, including ones matching neither branch below.
            return dynamicKey.StartsWith("PolicyKeys:Synchronizer");
        }

        public Func<IAsyncPolicy> GetDynamicAsyncPolicyProvider(string dynamicKey)
        {
            if (dynamicKey.StartsWith("PolicyKeys:Synchronizer:SourceActionDynamicAsyncPolicy"))
            {
                return () =>
                {
                    // A queue length of int.MaxValue makes excess calls wait for a slot instead of
                    // being rejected.
                    AsyncBulkheadPolicy restrictConcurrencyPolicy =
                        Policy.BulkheadAsync(GetMaxParellelismForSyncModelDynamic(dynamicKey), int.MaxValue);

                    // Only exceptions accepted by CanPollyRetryForException are retried; any other
                    // exception propagates at once.
                    AsyncPolicy pollyRetryPolicy = Policy.Handle<Exception>(ExceptionExtensions.CanPollyRetryForException)
                       .WaitAndRetryAsync(DefaultWaitAndRetryDelay());

                    // The bulkhead is the outer policy, so a call holds its slot through all of
                    // its retries and delays.
                    return Policy.WrapAsync(restrictConcurrencyPolicy, pollyRetryPolicy);
                };
            }
            else if (dynamicKey.StartsWith("PolicyKeys:Synchronizer:SyncTypeDynamicAsyncPolicy"))
            {
                return () => Policy.BulkheadAsync(6, int.MaxValue);
            }
            return () => Policy.BulkheadAsync(3, int.MaxValue);
        }

        private IEnumerable<TimeSpan> DefaultWaitAndRetryDelay() =>
            Backoff.DecorrelatedJitterBackoffV2(TimeSpan.FromSeconds(3), 3, (int)DateTime.Now.Ticks);

        private int GetMaxParellelismForSyncModelDynamic(string dynamicKey)
        {
            // Uses the text after the last colon. If it equals the unique key made for
            // RideRecording, the limit is 8; a missing, empty or unlisted suffix falls back to 3.
            string key = dynamicKey?.Split(":".ToArray())?.LastOrDefault();

            if (!string.IsNullOrEmpty(key) && maxParellelismForSyncModelDynamicDictionary.TryGetValue(key, out int result))
            {
                return result;
            }

            return 3;
        }

        private Dictionary<string, int> CreateKnownMaxParellelismForSyncModelDynamic()
       => new Dictionary<string, int>()
       {
           { PolicyKeys.CreateUniqueKey(typeof(Models.Vehicle)), 5 },
           { PolicyKeys.CreateUniqueKey(typeof(Models.RideRecording)), 8 },
           { PolicyKeys.CreateUniqueKey(typeof(Models.Waypoint)), 5 },
           { PolicyKeys.CreateUniqueKey(typeof(Models.PlannedRide)), 5 },
           { PolicyKeys.CreateUniqueKey(typeof(Models.V2.PlannedRide)), 5 }
       };
    }
}
