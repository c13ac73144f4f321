using System;
using System.Web.Services.Protocols;
using Cyrenex.SPMigrator.SoapManager;

namespace Cyrenex.SharePoint.Client
{
    /// <summary>
    /// Puts CyrenexSoapExtension on a SOAP proxy method, so the invalid character references it
    /// strips are removed from that method's replies before they are read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CyrenexSoapExtensionAttribute : SoapExtensionAttribute
    {
        public override Type ExtensionType => typeof(CyrenexSoapExtension);

        public override int Priority { get; set; }
    }
}
