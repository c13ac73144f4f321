using System;

namespace Cyrenex.SPMigrator.Helper.Common.Authentication
{
    /// <summary>An error the identity platform answered a sign-in or token request with (its code and description).</summary>
    public class OAuth2Exception : Exception
    {
        public OAuth2Exception(string error, string description) : base($"{error}: {description}")
        {
            Error = error;
        }

        public string Error { get; }
    }
}
