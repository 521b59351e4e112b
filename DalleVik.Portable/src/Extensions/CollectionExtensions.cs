/*
 * Turns a Collection's items into EntitySelectedMessage objects, and reads and writes typed values
 * in a string-keyed property dictionary.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using System.Collections;
using System.Collections.Generic;

namespace DalleVik.Portable.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Always returns a list, which is empty when the collection or its Items is null. Items
        /// whose conversion yields null are skipped.
        /// </summary>
        public static IEnumerable<EntitySelectedMessage> ToEntitySelectedMessages(this Collection collection)
        {
            var retVal = new List<EntitySelectedMessage>();
            if (collection == null || collection.Items == null)
                return retVal;

            foreach (var item in collection.Items)
            {
                var selectedMessage = item.ToEntitySelectedMessage();
                if (selectedMessage != null)
                    retVal.Add(selectedMessage);
            }

            return retVal;
        }
        /// <summary>
        /// A null dictionary, a missing key or a null value gives default(T). A stored value of an
        /// incompatible type makes the cast throw InvalidCastException.
        /// </summary>
        public static T GetPropertyValue<T>(this IDictionary<string, object> properties, string propertyName)
        {
            var retVal = default(T);
            if (properties == null)
                return retVal;

            if (properties.ContainsKey(propertyName) && properties[propertyName] != null)
                retVal = (T)properties[propertyName];

            return retVal;
        }

        /// <summary>
        /// Creates a new dictionary when given null, so callers must keep the return value. An
        /// existing key is overwritten rather than rejected.
        /// </summary>
        public static IDictionary<string, object> SetPropertyValue<T>(this IDictionary<string, object> properties, string propertyName, T value)
        {
            if (properties == null)
                properties = new Dictionary<string, object>();

            if (properties.ContainsKey(propertyName))
                properties[propertyName] = value;
            else
                properties.Add(propertyName, value);

            return properties;
        }
    }
}
