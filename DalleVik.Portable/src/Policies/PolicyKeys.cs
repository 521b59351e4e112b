/*
 * Builds policy keys by joining parts with a colon and holds constant synchronizer keys built from
 * nameof values, so each nested key extends its parent's tag, as in
 * PolicyKeys:Synchronizer:SyncTypeDynamicAsyncPolicy.
 */
using System.Text;
using System;

namespace DalleVik.Portable.Policies
{
    public static class PolicyKeys
    {
        public const string Delimiter = ":";
        public const string BaseTag = nameof(PolicyKeys);

        /// <summary>
        /// Parts are joined in order with the delimiter only between them: ("a", "b") gives "a:b",
        /// one part gives itself, and no parts give an empty string.
        /// </summary>
        public static string CreateCompositeKey(params string[] keyParts)
        {
            var stringBuilder = new StringBuilder();

            for (int i = 0; i < keyParts.Length; i++)
            {
                if (i != 0)
                {
                    stringBuilder.Append(Delimiter);
                }

                stringBuilder.Append(keyParts[i]);
            }

            return stringBuilder.ToString();
        }

        public static string CreateUniqueKey(Type type) => type.ToString();

        public static class Synchronizer
        {
            public const string BaseTag = PolicyKeys.BaseTag + PolicyKeys.Delimiter + nameof(Synchronizer);

            public const string SourceActionDynamicAsyncPolicy = BaseTag + PolicyKeys.Delimiter + nameof(SourceActionDynamicAsyncPolicy);

            public const string SyncTypeDynamicAsyncPolicy = BaseTag + PolicyKeys.Delimiter + nameof(SyncTypeDynamicAsyncPolicy);
        }
    }
}
