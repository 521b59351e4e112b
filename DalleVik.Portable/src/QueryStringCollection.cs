/*
 * Turns string pairs into a URL query string of key=value parts joined by "&".
 */
namespace DalleVik.Portable
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Text;

	public sealed class QueryStringCollection : Dictionary<string, string>
	{
        public QueryStringCollection() { }

        public QueryStringCollection(IEnumerable<KeyValuePair<string, string>> args)
        {
            // A repeated key overwrites the earlier value, so the last one wins.
            foreach (var arg in args)
                this[arg.Key] = arg.Value;
        }

        public override string ToString()
        {
            int count = Count;
            if (count == 0) return String.Empty;

            var result = new StringBuilder();
            foreach (var key in this.Keys)
            {
                // Only values are URL-encoded; keys are written as they are.
                result.AppendFormat("{0}={1}&", key, WebUtility.UrlEncode(this[key]));
            }

            // Drops the trailing "&", e.g. "a=1&b=x+y&" becomes "a=1&b=x+y".
            if (result.Length > 0)
                result.Length--;

            return result.ToString();
        }
	}
}
