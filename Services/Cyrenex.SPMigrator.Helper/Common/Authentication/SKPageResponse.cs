using System;
using System.Net;

namespace Cyrenex.SPMigrator.Helper.Common.Authentication
{
    /// <summary>
    /// A page of the Microsoft sign-in as it was answered (redirects not followed): a 302 Found
    /// carries the authorization code in its Location header; a 200 page is one the user must
    /// complete (the consent page).
    /// </summary>
    public class SKPageResponse
    {
        public HttpStatusCode StatusCode { get; set; }
        public WebHeaderCollection Headers { get; set; } = new WebHeaderCollection();
        public string Content { get; set; }
        /// <summary>The address the page was answered from (form actions are relative to it).</summary>
        public Uri ResponseUri { get; set; }
    }
}
