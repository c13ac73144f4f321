using System;
using System.Net;

namespace Cyrenex.SPMigrator.GraphClient
{
    /// <summary>A Graph call that did not succeed: the status and Graph's error code and message.</summary>
    public class GraphRequestException : Exception
    {
        public GraphRequestException(HttpStatusCode statusCode, string code, string message)
            : base($"{(int)statusCode} {code}: {message}")
        {
            StatusCode = statusCode;
            Code = code;
        }

        public HttpStatusCode StatusCode { get; }
        public string Code { get; }
    }
}
