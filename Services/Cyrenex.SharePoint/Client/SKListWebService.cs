using System;
using System.Linq;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using SharePointHost;

namespace Cyrenex.SharePoint.Client
{
    /// <summary>
    /// Proxy of SharePoint's Lists web service (_vti_bin/Lists.asmx) of the site at Url.
    /// The SharePoint server here is an in-process stand-in, so a method hands its request to the
    /// server directly instead of posting the SOAP envelope; CyrenexSoapExtension stays registered
    /// on each method, where it cleans the reply whenever the call goes over SOAP.
    /// </summary>
    [WebServiceBinding(Name = "ListsSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class SKListWebService : SKSoapService
    {
        private const string ErrorCodeOk = "0x00000000";
        private const string ErrorCodeFieldNotFound = "0x81020014";

        public override string ServicePage => "Lists.asmx";

        /// <summary>
        /// Changes a list's fields. Each Method of updateFields holds the Field element of one
        /// field (found by its Name) with the attributes to set; the reply has one Method result
        /// a request, with ErrorCode 0x00000000 when it was applied.
        /// </summary>
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/UpdateList", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/",
            ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal,
            ParameterStyle = SoapParameterStyle.Wrapped)]
        [CyrenexSoapExtension]
        public XmlNode UpdateList(string listName, XmlNode listProperties, XmlNode newFields, XmlNode updateFields, XmlNode deleteFields, string listVersion)
        {
            string siteUrl = Url.Substring(0, Url.IndexOf("/_vti_bin/", StringComparison.OrdinalIgnoreCase) is int i && i >= 0 ? i : Url.Length);
            var web = SharePointServer.At(siteUrl).GetWeb(siteUrl);
            Guid listId = Guid.TryParse(listName?.Trim('{', '}'), out var id) ? id : Guid.Empty;
            var list = web.GetListById(listId) ?? web.GetListByUrl(listName)
                       ?? throw new SoapException("List does not exist.", SoapException.ServerFaultCode);

            var result = new XmlDocument();
            var results = result.CreateElement("Results", "http://schemas.microsoft.com/sharepoint/soap/");
            result.AppendChild(results);
            foreach (XmlElement method in updateFields?.SelectNodes("//*[local-name()='Method']")?.OfType<XmlElement>() ?? Enumerable.Empty<XmlElement>())
            {
                var methodResult = result.CreateElement("Method", results.NamespaceURI);
                methodResult.SetAttribute("ID", method.GetAttribute("ID"));
                var fieldXml = method.SelectSingleNode("*[local-name()='Field']") as XmlElement;
                var field = fieldXml == null ? null : list.GetField(fieldXml.GetAttribute("Name"));
                var errorCode = result.CreateElement("ErrorCode", results.NamespaceURI);
                if (field == null)
                {
                    errorCode.InnerText = ErrorCodeFieldNotFound;
                    var errorText = result.CreateElement("ErrorText", results.NamespaceURI);
                    errorText.InnerText = "Field not found.";
                    methodResult.AppendChild(errorCode);
                    methodResult.AppendChild(errorText);
                }
                else
                {
                    lock (web.Server.SyncRoot)
                    {
                        if (fieldXml.HasAttribute("DisplayName"))
                            field.Title = fieldXml.GetAttribute("DisplayName");
                        if (fieldXml.HasAttribute("Type"))
                            field.TypeAsString = fieldXml.GetAttribute("Type");
                        if (fieldXml.HasAttribute("Required"))
                            field.Required = fieldXml.GetAttribute("Required").Equals("TRUE", StringComparison.OrdinalIgnoreCase);
                        field.SchemaXml = fieldXml.OuterXml;
                    }
                    errorCode.InnerText = ErrorCodeOk;
                    methodResult.AppendChild(errorCode);
                    methodResult.AppendChild(result.ImportNode(fieldXml, true));
                }
                results.AppendChild(methodResult);
            }
            return results;
        }
    }
}
