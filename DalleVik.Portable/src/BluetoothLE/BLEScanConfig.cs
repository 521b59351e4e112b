using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.BluetoothLE;

namespace DalleVik.Portable.BluetoothLE
{
    /// <summary>
    /// Configuration for the opreation to scan from all available bluetooth LE
    /// </summary>
    public class BLEScanConfig : ScanConfig
    {
        private bool showDebugInfo = false;

        /// <summary>
        /// A fresh random GUID per instance, so two configs holding the same items still have
        /// different Ids.
        /// </summary>
        public string Id { get; } = Guid.NewGuid().ToString();

        /// <summary>
        /// The names of devices to scan for
        /// </summary>
        public List<string> SearchDeviceNames { get; set; } = new List<string>();

        /// <summary>
        /// Retrieve all searchable items
        /// </summary>
        /// <returns>A collection of the searchable items in string presentation</returns>
        public IEnumerable<string> AllSearchableItems()
        {
            // Service UUIDs come first, then device names, all as strings in one list. Returns an
            // empty list when both are null or empty.
            var result = new List<string>();

            if (ServiceUuids != null && ServiceUuids.Any())
            {
                result.AddRange(ServiceUuids.Select(a => a.ToString()));
            }

            if (SearchDeviceNames != null && SearchDeviceNames.Any())
            {
                result.AddRange(SearchDeviceNames);
            }

            return result;
        }

        /// <summary>
        /// Check whether the current scan config contains one of the inputted items
        /// </summary>
        /// <param name="searchableItems">Searchable items</param>
        /// <param name="useExactMatch">Whether to use exact match or contain the input</param>
        /// <returns>Whether the current scan config contains one of the inputted items</returns>
        public bool ContainsOneOrMoreSearchableItems(IEnumerable<string> searchableItems, bool useExactMatch = false)
        {
            bool result = false;

            // Stops at the first match. An empty sequence returns false, and a null one throws.
            foreach (var i in searchableItems)
            {
                result = ContainsSearchableItem(i, useExactMatch);
                if (result)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Check whether the current scan config contains the inputted item
        /// </summary>
        /// <param name="searchableItem">Item to check</param>
        /// <param name="useExactMatch">Whether to use exact match or contain the input</param>
        /// <returns>Whether the current scan config contains the inputted item</returns>
        public bool ContainsSearchableItem(string searchableItem, bool useExactMatch = false)
        {
            bool result = false;

            // Null or empty input never matches. Without this guard, an empty input would match
            // every item under the Contains checks below.
            if (string.IsNullOrEmpty(searchableItem))
            {
                return result;
            }

            foreach(var i in AllSearchableItems())
            {
                // An empty configured item would match any input under the Contains checks, so it
                // is skipped.
                if (string.IsNullOrEmpty(i))
                {
                    continue;
                }

                result = (i.Equals(searchableItem) || searchableItem.Equals(i));
                if (!result && !useExactMatch)
                {
                    // Non-exact matching is case-sensitive and succeeds when either string
                    // contains the other. For example, input "Rider" matches configured
                    // "AlbeTia-01", and input "AlbeTia-01-A" matches it too. UUIDs and names share
                    // one list, so a name can match part of a UUID string.
                    result = (i.StartsWith(searchableItem) || i.Contains(searchableItem) ||
                                     searchableItem.StartsWith(i) || searchableItem.Contains(i));
                }

                if (result)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        ///  Combine the inputted scan config to the current scan config via searchable items
        /// </summary>
        /// <param name="addScanConfig">Scan config to be added to the current scan config</param>
        /// <returns>Name of added devices in string</returns>
        public IEnumerable<string> AddSearchableConfig(BLEScanConfig addScanConfig)
        {
            var result = new List<string>();

            // Only items not already present are appended, and only those are returned. Duplicates
            // inside addScanConfig are all appended, because the check runs against the list as it
            // was before. Throws if addScanConfig or any of the lists is null.
            var missingSUIDs = addScanConfig.ServiceUuids.Where(_ => !ServiceUuids.Any(cs => cs == _)).ToList();

            if (missingSUIDs.Any())
            {
                ServiceUuids.AddRange(missingSUIDs);
                result.AddRange(missingSUIDs.Select(a => a.ToString()));
            }

            var missingSDNs = addScanConfig.SearchDeviceNames.Where(_ => !SearchDeviceNames.Any(cs => cs == _)).ToList();

            if (missingSDNs.Any())
            {
                SearchDeviceNames.AddRange(missingSDNs);
                result.AddRange(missingSDNs);
            }

            return result;
        }

        /// <summary>
        /// Remove the searchable items in the inputted config from the current scan config
        /// </summary>
        /// <param name="removeScanConfig">Config to be removed from the current scan config</param>
        public void RemoveSearchableConfig(BLEScanConfig removeScanConfig)
        {
            // ToArray snapshots the source, so passing this same config removes everything instead
            // of throwing on a list modified during enumeration. Remove drops one occurrence per
            // listed item.
            foreach (var i in removeScanConfig.ServiceUuids.ToArray())
            {
                if (ServiceUuids.Contains(i))
                {
                    ServiceUuids.Remove(i);
                }
            }

            foreach (var i in removeScanConfig.SearchDeviceNames.ToArray())
            {
                if (SearchDeviceNames.Contains(i))
                {
                    SearchDeviceNames.Remove(i);
                }
            }
        }
    }
}
