// Part of the stand-in for the product's licensed web API client: the refusal it answers every call with.
using System;

namespace Cyrenex.SharePoint.Client
{
    public class LicenseRefusedException : UnauthorizedAccessException
    {
        public LicenseRefusedException(string message) : base(message)
        {
        }
    }
}
