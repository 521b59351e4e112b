/*
 * Customizes Json.NET serialization per declared type: callers register property names to hide or
 * to rename, and CreateProperty consults those tables as each property contract is built. One
 * shared instance is created lazily through Instance, so registrations made anywhere affect every
 * serializer that uses it. ResolveContract rebuilds the contract on each call, so a change to the
 * tables applies to the next serialization. Properties whose declared type is NotificationBase
 * also get automatic type-name handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.SignalR
{
    /// <summary>
    /// Supports ignoring properties on known object types 
    /// </summary>
    public class PropertyRenameAndIgnoreSerializerContractResolver : DefaultContractResolver
    {
        private static PropertyRenameAndIgnoreSerializerContractResolver instance;

        /// <summary>
        /// Keyed by the exact declaring type; the names are the JSON names produced by the base
        /// resolver, before any rename applied here.
        /// </summary>
        private readonly Dictionary<Type, HashSet<string>> ignores;
        private readonly Dictionary<Type, Dictionary<string, string>> renames;
        private readonly Dictionary<Type, TypeNameHandling> knownTypeNameHandling;

        public static PropertyRenameAndIgnoreSerializerContractResolver Instance
        {
            get => instance ?? (instance = new PropertyRenameAndIgnoreSerializerContractResolver());
        }

        private PropertyRenameAndIgnoreSerializerContractResolver()
        {
			this.ignores = new Dictionary<Type, HashSet<string>> { };
			this.renames = new Dictionary<Type, Dictionary<string, string>> { };
			// Only properties declared exactly as NotificationBase get TypeNameHandling.Auto, so
			// Json.NET writes a $type entry when the runtime value is a derived type and can
			// restore that type on reading.
			this.knownTypeNameHandling = new Dictionary<Type, TypeNameHandling> { { typeof(NotificationBase), TypeNameHandling.Auto } };
        }

        public void IgnoreProperty(Type type, params string[] jsonPropertyNames)
        {
            if (!this.ignores.ContainsKey(type))
            {
                this.ignores.Add(type, new HashSet<string>());
            }

            foreach (var prop in jsonPropertyNames)
            {
                this.ignores[type].Add(prop);
            }

        }

        public void UndoIgnoreProperty(Type type, params string[] jsonPropertyNames)
        {
            if (!this.ignores.ContainsKey(type))
            {
                return;
            }

            foreach (var prop in jsonPropertyNames)
            {
                this.ignores[type].Remove(prop);
            }

            // Drops the type's entry once its set is empty, so later lookups for that type take
            // the not-found path.
            if (!this.ignores[type].Any())
            {
                this.ignores.Remove(type);
            }
        }

        public void RenameProperty(Type type, string propertyName, string newJsonPropertyName)
        {
            if (!renames.ContainsKey(type))
            {
                renames.Add(type, new Dictionary<string, string>());
            }

            // Indexer assignment lets a second rename of the same property replace the first
            // instead of throwing.
            this.renames[type][propertyName] = newJsonPropertyName;
        }
        public void UndoRenameProperty(Type type, string propertyName, string newJsonPropertyName)
        {
            if (!renames.ContainsKey(type))
            {
                return;
            }

            this.renames[type].Remove(propertyName);

            if (!this.renames[type].Any())
            {
                renames.Remove(type);
            }
        }

        public override JsonContract ResolveContract(Type type)
        {
            // Skips the base class's contract cache, which would otherwise keep returning
            // contracts built before a later IgnoreProperty or RenameProperty call.
            return this.CreateContract(type);
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);

            if (this.knownTypeNameHandling.ContainsKey(property.PropertyType) && 
                this.knownTypeNameHandling.TryGetValue(property.PropertyType, out var knownTypenNameHandling))
            {
                property.TypeNameHandling = knownTypenNameHandling;
            }

            // Matching uses DeclaringType, so an ignore registered for a derived type does not
            // hide a property that it inherits from a base class.
            if (this.IsIgnored(property.DeclaringType, property.PropertyName))
            {
                property.ShouldSerialize = instance => false;
                property.Ignored = true;
            }

            // The rename lookup uses the name as it was before this step, so renames must be
            // registered under the base resolver's JSON name.
            if (this.IsRenamed(property.DeclaringType, property.PropertyName, out var newJsonPropertyName))
            {
                property.PropertyName = newJsonPropertyName;
            }

            return property;
        }

        private bool IsIgnored(Type type, string jsonPropertyName)
        {
            if (this.ignores == null) { return false; }
            if (!this.ignores.ContainsKey(type)) { return false; }

            return this.ignores[type].Contains(jsonPropertyName);
        }

        private bool IsRenamed(Type type, string jsonPropertyName, out string newJsonPropertyName)
        {
            Dictionary<string, string> renames;

            if (!this.renames.TryGetValue(type, out renames) || !renames.TryGetValue(jsonPropertyName, out newJsonPropertyName))
            {
                newJsonPropertyName = null;
                return false;
            }

            return true;
        }
    }
}
