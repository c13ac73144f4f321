/*
 * Sits in the SOAP pipeline and cleans up messages. ChainStream swaps the wire stream for a memory
 * buffer, and ProcessMessage then moves data between the two at each stage. Incoming messages are
 * copied into the buffer for the deserializer. For the listed SOAP actions, numeric character
 * references to control characters (other than tab, LF and CR) are removed on the way. Outgoing
 * serialized bytes are copied from the buffer back to the wire.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.Services;
using System.Web;
using System.Web.Services.Protocols;



namespace Cyrenex.SPMigrator.SoapManager
{
    public class CyrenexSoapExtension : SoapExtension
    {
        /// <summary>
        /// The wire-side stream received in ChainStream.
        /// </summary>
        private Stream _oldStream;
        /// <summary>
        /// The buffer handed back to the pipeline; it is always a MemoryStream.
        /// </summary>
        private Stream _newStream;

        /// <summary>
        /// Actions compared with exact, case-sensitive string equality against message.Action.
        /// </summary>
        public List<string> HandleInvalidXmlSoapActions = new List<string> { "http://schemas.microsoft.com/sharepoint/soap/GetListItems", "http://microsoft.com/sharepoint/webpartpages/GetWebPartPage" };

        public override Stream ChainStream(Stream stream)
        {
            _oldStream = stream;
            _newStream = new MemoryStream();
            return _newStream;
        }

        public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute) => null;

        /// <summary>
        /// Builds an alternation of decimal and lowercase hex codes from 0 to 31, for example
        /// "|11|xb" for i = 11.
        /// </summary>
        public override object GetInitializer(Type serviceType)
        {
            var regexExpression = new StringBuilder("&#(0");

            for (var i = 1; i <= 31; i++)
            {
                // Tab, LF and CR are legal in XML, so they are left out.
                if (i == 9 || i == 10 || i == 13) continue;

                regexExpression.Append("|");
                regexExpression.Append(i.ToString());
                regexExpression.Append("|x");
                regexExpression.Append(i.ToString("x"));
            }

            regexExpression.Append(");");

            return new Regex(regexExpression.ToString(), RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        public override void Initialize(object initializer)
        { }

        public override void ProcessMessage(SoapMessage message)
        {
            switch (message.Stage)
            {
                case SoapMessageStage.AfterSerialize:
                    ProcessOutput(message);
                    break;
                case SoapMessageStage.BeforeDeserialize:
                    ProcessInput(message);
                    break;
            }
        }

        public void ProcessInput(SoapMessage message)
        {
            //Fix invalid characters in the message.
            var writer = new StreamWriter(_newStream);
            var originalMessage = new StreamReader(_oldStream).ReadToEnd();

            // Messages with any other action are passed through unchanged.
            if (this.HandleInvalidXmlSoapActions.Contains(message.Action))
            {
                // IgnoreCase lets "&#x1F;" match as well as "&#x1f;", while "&#9;" is kept.
                var invalidXMLRegEx = new Regex(@"&#(0|1|x1|2|x2|3|x3|4|x4|5|x5|6|x6|7|x7|8|x8|11|xb|12|xc|14|xe|15|xf|16|x10|17|x11|18|x12|19|x13|20|x14|21|x15|22|x16|23|x17|24|x18|25|x19|26|x1a|27|x1b|28|x1c|29|x1d|30|x1e|31|x1f);", RegexOptions.IgnoreCase | RegexOptions.Compiled);

                if (invalidXMLRegEx.IsMatch(originalMessage))
                {
                    // replace function below is case insensitive.
                    originalMessage = invalidXMLRegEx.Replace(originalMessage, string.Empty);
                }
            }

            // WriteLine adds a trailing newline. The writer is flushed but not disposed, because
            // disposing it would close _newStream.
            writer.WriteLine(originalMessage);
            writer.Flush();
            // Rewinds the buffer so the deserializer reads from the start.
            _newStream.Position = 0;
        }

        public void ProcessOutput(SoapMessage message)
        {
            _newStream.Position = 0;
            var streamToProcess = _newStream as MemoryStream;
            if (streamToProcess == null)
                return;

            var messageBytes = streamToProcess.ToArray();

            if (messageBytes.Length == 0)
            {
                // No data was initially sent to processing.
                return;
            }

            // Sends the serialized message, held in the buffer, to the wire.
            _oldStream.Write(messageBytes, 0, messageBytes.Length);
        }
    }
}
