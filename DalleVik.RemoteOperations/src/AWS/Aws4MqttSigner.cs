/*
 * Computes the AWS Signature Version 4 hex signature for a request. The steps build a canonical
 * request from the method, path, sorted query, sorted headers and the body hash, then hash it into
 * the string to sign. A key derived by chained HMACs over the date, region and service then signs
 * that string. The endpoint, method, service and region properties must be set before
 * ComputeSignature is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DalleVik.RemoteOperations.MQTT;

namespace DalleVik.RemoteOperations.AWS
{
    /// <summary>
    /// AWS Signature Version 4 (AWS4-HMAC-SHA256). The request time is the X-Amz-Date header, or
    /// else the X-Amz-Date query parameter; the signature comes back as lowercase hex.
    /// </summary>
    public class Aws4MqttSigner : IMqttSigner
    {
        public const string Algorithm = "AWS4-HMAC-SHA256";

        public Uri EndpointUri { get; set; }

        public string HttpMethod { get; set; } = "GET";

        public string Service { get; set; }

        public string Region { get; set; }

        public string ComputeSignature(IDictionary<string, string> headers,
            string queryParameters, IMqttConnectionOptions connectionOptions)
        {
            // Splits each pair at its first '=' and sorts by key, then value, using ordinal
            // comparison. Values are used as given, so they must already be URI-encoded.
            var query = (queryParameters ?? string.Empty).Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2)).Select(p => (Key: p[0], Value: p.Length > 1 ? p[1] : string.Empty))
                .OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal).ToList();
            var sortedHeaders = headers.OrderBy(h => h.Key.ToLowerInvariant(), StringComparer.Ordinal).ToList();
            // The header wins over the query parameter. The query value is unescaped. If neither
            // source gives a date, amzDate is empty and the Substring below throws.
            string amzDate = sortedHeaders.FirstOrDefault(h => h.Key.Equals("X-Amz-Date", StringComparison.OrdinalIgnoreCase)).Value
                ?? Uri.UnescapeDataString(query.FirstOrDefault(p => p.Key == "X-Amz-Date").Value ?? string.Empty);
            // The first eight characters of the timestamp are the yyyyMMdd date.
            string scope = $"{amzDate.Substring(0, 8)}/{Region}/{Service}/aws4_request";

            // Each canonical header line ends in a newline, so joining adds a blank line before
            // the signed-header list.
            string canonicalRequest = string.Join("\n",
                HttpMethod,
                string.IsNullOrEmpty(EndpointUri.AbsolutePath) ? "/" : EndpointUri.AbsolutePath,
                string.Join("&", query.Select(p => $"{p.Key}={p.Value}")),
                string.Concat(sortedHeaders.Select(h => $"{h.Key.ToLowerInvariant()}:{h.Value.Trim()}\n")),
                string.Join(";", sortedHeaders.Select(h => h.Key.ToLowerInvariant())),
                connectionOptions.BodyHash);
            string stringToSign = string.Join("\n", Algorithm, amzDate, scope,
                Hex(SHA256.HashData(Encoding.UTF8.GetBytes(canonicalRequest))));

            byte[] key = Encoding.UTF8.GetBytes("AWS4" + connectionOptions.SecretKey);
            // Derives the signing key from the date, region, service and "aws4_request". The final
            // round HMACs the string to sign, giving the signature.
            foreach (string part in new[] { amzDate.Substring(0, 8), Region, Service, "aws4_request", stringToSign })
                key = HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(part));
            return Hex(key);
        }

        private static string Hex(byte[] bytes) => Convert.ToHexString(bytes).ToLowerInvariant();
    }
}
