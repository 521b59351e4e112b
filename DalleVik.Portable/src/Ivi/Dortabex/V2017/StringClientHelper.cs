using System.Collections.Generic;
using DalleVik.Portable.Ivi.Dortabex.V2017;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    /// <summary>
    /// A process-wide cache of display strings. All state is static, so every caller shares one
    /// device's strings. Refresh must run before Fetch, because Fetch sends through the conduit
    /// that Refresh stores.
    /// </summary>
    public static class StringClientHelper
    {
        #region Private Fields

        /// <summary>
        /// The data indexed by the string key
        /// </summary>
        private static Dictionary<int, string> stringData = new Dictionary<int, string>();
        /// <summary>
        /// Kept in device order for lookups by index; stringData holds the values by key.
        /// </summary>
        private static List<StringInfo> stringMaps = new List<StringInfo>();
        /// <summary>
        /// Client specific BT Conduit reference
        /// </summary>
        private static Dortabex2017IviHandler btconduit; 
        #endregion

        #region Private Properties
        private static IThreadInvocationHelper threadHelper;
        #endregion
        #region Public Methods

        /// <summary>
        /// Fetch's all new string values from the server
        /// </summary>
        public async static Task<bool> Fetch()
        {
            // Resolved on the first Fetch rather than in a static initializer.
            if(threadHelper== null)
            {
                threadHelper = AppIoC.Resolve<IThreadInvocationHelper>();
            }
            //Create the message with specific details
            GetStringMessageHandler getStringsMessage = new GetStringMessageHandler();
            // Asks for every key that Refresh registered. With no keys, the request still goes out
            // with an empty list.
            foreach (var stringMap in stringData)
            {
                getStringsMessage.SendMessage.StringList.Add(stringMap.Key);
            }

          // The send runs on a background thread, and the receipt is read only after it completes.
          await  threadHelper.InvokeOnBackgroundThread(() =>
            {
                //Send the message through our client
                btconduit.SendProtoMessage(getStringsMessage);
            });
          

            //If we succeeded, transfer all the string data to our dictionary
            if (getStringsMessage.ReceiptMessage != null && getStringsMessage.ReceiptMessage.Status == MessageStatus.Success)
            {
                // Values for keys that were not requested are stored too. On failure the cache
                // keeps its earlier values.
                foreach (StringCurrentValue currentValue in getStringsMessage.ReceiptMessage.CurrentValues)
                {
                    stringData[currentValue.Key] = currentValue.Value;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public static StringInfo GetStringInfo(int index)
        {
            // An out-of-range index returns null instead of throwing.
            if(index>=0 && index < stringMaps.Count)
            {
                return stringMaps[index];
            }
            return null;
        }
        public static StringInfo GetStringInfo(string name)
        {
            // Returns the first match by name, or null.
            return stringMaps.Find((x) => x.Name == name);
        }
        /// <summary>
        /// Returns a string value represented by the key specific as a parameter
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetStringValue(int key)
        {
            // TryGetValue writes null on a miss, so an unknown key returns null. A key from
            // Refresh that has not been fetched yet returns empty.
            var value = string.Empty;
            stringData.TryGetValue(key, out value);
            return value;
        }
        public static int Count()
        {
            return stringMaps.Count;
        }

        /// <summary>
        /// Replaces the whole cache with the device's map. Every value is reset to empty until the
        /// next successful Fetch.
        /// </summary>
        internal static void Refresh(Dortabex2017IviHandler conduit)
        {
            btconduit = conduit;
            stringData.Clear();
            stringMaps.Clear();
            foreach (var map in conduit.DeviceInfo.StringMap)
            {
                stringMaps.Add(map);
                stringData[map.Key] = string.Empty;
            }
        } 
        #endregion
    }
}
