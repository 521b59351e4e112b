/*
 * Runs deep-link custom data through an ordered array of plugins, first publishing the raw
 * dictionary on the event hub. Initialize must be called before ParseBranchCustomData, because the
 * plugin array is only set there. The first plugin that fails or reports the link as used ends the
 * search, and its type is stamped on the returned result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.DeepLink;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    /// <inheritdoc cref="IDeepLinkDataService"/>
    public class DeepLinkDataService : IDeepLinkDataService
    {
        private IDeepLinkPlugin[] deepLinkPlugins;
        private IEventHub eventHub;

        /// <summary>
        /// Constructor
        /// </summary>
        public DeepLinkDataService(IEventHub eventHub)
        {
            this.eventHub = eventHub;
        }

        /// <summary>
        /// Initializes the data service
        /// </summary>
        public void Initialize(IDeepLinkPlugin[] deepLinkPlugins)
        {
            this.deepLinkPlugins = deepLinkPlugins;
        }

        /// <inheritdoc/>
        public async Task<ProcessResult> ParseBranchCustomData(Dictionary<string, string> customData)
        {
            eventHub.Publish(new BranchDebugTestingMessage { Dictionary = customData} );

            // Array order sets priority, and a null array from a missing Initialize call throws
            // here, outside the try.
            foreach (var plugin in this.deepLinkPlugins)
            {
                ProcessResult result;

                try
                {
                    result = await plugin.ProcessData(customData);
                }
                catch (Exception e)
                {
                    // A throwing plugin becomes a failed result, so it stops the search instead of
                    // propagating.
                    result = new ProcessResult
                    {
                        Completed = false,
                        Exception = e
                    };
                }

                if (!result.Completed)
                {
                    result.SourceType = plugin.GetType();
                    return result;
                }

                // A completed result that did not use the link falls through to the next plugin.
                if (result.LinkWasUtilized)
                {
                    result.SourceType = plugin.GetType();
                    return result;
                }
            }
            
            // Reached when no plugin claimed the link, including when the array is empty.
            return new ProcessResult
            {
                Completed = true,
                LinkWasUtilized = false
            };
        }
    }
}
