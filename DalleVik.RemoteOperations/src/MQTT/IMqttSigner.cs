/*
 * Declares an MQTT request signer whose endpoint, HTTP method, service and region are settable,
 * and which turns headers, query parameters and connection options into a signature string.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace DalleVik.RemoteOperations.MQTT
{
    public interface IMqttSigner
    {
        Uri EndpointUri { get; set; }

        string HttpMethod { get; set; }

        string Service { get; set; }

        string Region { get; set; }

        string ComputeSignature(IDictionary<string, string> headers,
            string queryParameters, IMqttConnectionOptions connectionOptions);
    }
}
