using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Cyrenex.SPMigrator.SKModels.Common
{
    /// <summary>
    /// A dictionary that XmlSerializer can write and read (a plain Dictionary cannot): each entry
    /// is an &lt;item&gt; holding a &lt;key&gt; and a &lt;value&gt;, each written by the serializer of its type.
    /// The mapping dialogs hand their content type mappings (source -> destination) on in it.
    /// As JSON (a scheduled job's saved copy options) it is a list of key/value pairs: JSON names
    /// only text keys, and these keys are content types.
    /// </summary>
    [XmlRoot("dictionary")]
    [Newtonsoft.Json.JsonArray]
    public class XmlDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
                return;
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                var key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                var value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                this[key] = value;
                reader.ReadEndElement();
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));
            foreach (var entry in this)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, entry.Key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                valueSerializer.Serialize(writer, entry.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
