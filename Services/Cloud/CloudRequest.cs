/*
 * Sends HTTP requests with HttpWebRequest and hands back the reply body. The JSON helpers
 * (GetJson, PostJson, PostForm) all go through Send for the raw bytes and then Parse to turn them
 * into a JToken, while GetBytes returns the bytes untouched for file content. A bearer
 * Authorization header is added only when a token is given. ToCloudToken turns an OAuth token
 * reply into a CloudToken whose expiry is counted from the local clock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Cyrenex.SPMigrator.Services.Cloud
{
    /// <summary>
    /// Sends the REST calls of the cloud storage services with a bearer token. A reply with an error
    /// status throws the WebException (its Response carries the status, e.g. 403 for a call the
    /// account may not make).
    /// </summary>
    public static class CloudRequest
    {
        public static JToken GetJson(string url, string accessToken, IDictionary<string, string> headers = null)
        {
            // A GET carries no body, so Send sets neither a content type nor a length.
            return Parse(Send("GET", url, accessToken, null, null, headers));
        }

        public static JToken PostJson(string url, string accessToken, JToken body, IDictionary<string, string> headers = null)
        {
            // The body is sent as compact UTF-8 JSON; a null body goes out as a POST with a zero
            // Content-Length and no content type.
            var bytes = body == null ? null : Encoding.UTF8.GetBytes(body.ToString(Newtonsoft.Json.Formatting.None));
            return Parse(Send("POST", url, accessToken, bytes, bytes == null ? null : "application/json", headers));
        }

        /// <summary>Posts a form (a=1&amp;b=2), as the OAuth token endpoints take it.</summary>
        public static JToken PostForm(string url, string form)
        {
            // No bearer token is sent: the form's own fields (client id, secret, code or refresh
            // token) carry the credentials, and a null form is posted as an empty body.
            return Parse(Send("POST", url, null, Encoding.UTF8.GetBytes(form ?? string.Empty), "application/x-www-form-urlencoded", null));
        }

        /// <summary>The reply's body as bytes (file content).</summary>
        public static byte[] GetBytes(string method, string url, string accessToken, IDictionary<string, string> headers = null)
        {
            // The method is left to the caller because some downloads are POSTs (Dropbox's
            // files/download).
            return Send(method, url, accessToken, null, null, headers);
        }

        private static byte[] Send(string method, string url, string accessToken, byte[] body, string contentType, IDictionary<string, string> headers)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            if (!string.IsNullOrEmpty(accessToken))
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
            if (headers != null)
                foreach (var header in headers)
                    request.Headers[header.Key] = header.Value;
            if (body != null)
            {
                request.ContentType = contentType;
                // ContentLength has to be set before GetRequestStream is opened and the body
                // written.
                request.ContentLength = body.Length;
                using (var stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }
            else if (method == "POST")
            {
                // A POST without a body still declares Content-Length 0, so the request states an
                // empty body instead of leaving the length open.
                request.ContentLength = 0;
            }
            // GetResponse throws a WebException for error statuses, so only successful replies are
            // read below.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var buffer = new MemoryStream())
            {
                // A missing response stream yields an empty array instead of an exception.
                stream?.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        private static JToken Parse(byte[] bytes)
        {
            var text = Encoding.UTF8.GetString(bytes ?? new byte[0]);
            // An empty or whitespace-only reply becomes an empty JObject, so callers that index it
            // (reply["items"]) get null instead of a parse error.
            return string.IsNullOrWhiteSpace(text) ? new JObject() : JToken.Parse(text);
        }

        /// <summary>Reads a token endpoint's reply (access_token, refresh_token, token_type, expires_in).</summary>
        public static SKModels.Cloud.CloudToken ToCloudToken(JToken reply)
        {
            // A missing expires_in counts as 3600 seconds; for example, expires_in 600 received at
            // 09:00:00 gives ExpiresOn 09:10:00 local time.
            int expiresIn = (int?)reply["expires_in"] ?? 3600;
            return new SKModels.Cloud.CloudToken
            {
                AccessToken = (string)reply["access_token"],
                RefreshToken = (string)reply["refresh_token"],
                TokenType = (string)reply["token_type"],
                ExpiresIn = expiresIn,
                ExpiresOn = DateTime.Now.AddSeconds(expiresIn)
            };
        }
    }
}
