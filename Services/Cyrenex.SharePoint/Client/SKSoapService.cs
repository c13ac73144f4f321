using System.Web.Services.Protocols;

namespace Cyrenex.SharePoint.Client
{
    /// <summary>A proxy of one of SharePoint's SOAP web services (_vti_bin/*.asmx) of a site.</summary>
    public abstract class SKSoapService : SoapHttpClientProtocol
    {
        /// <summary>The service's page under _vti_bin, e.g. "Lists.asmx".</summary>
        public abstract string ServicePage { get; }
    }
}
