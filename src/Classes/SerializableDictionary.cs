/*
 * Lets the XmlSerializer handle a Dictionary through IXmlSerializable. WriteXml emits one Item per
 * pair, using static per-type serializers rooted at Key and Value. ReadXml walks that same shape
 * and adds each pair, so the two methods must keep the same element names and order.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace FieldUpdater.Classes
{
    /// <summary>
    /// A dictionary that the XmlSerializer can write and read back, as item elements holding a key and a value.
    /// </summary>
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        /// <summary>
        /// The serializers are built once per closed generic type and are shared by every instance
        /// of it.
        /// </summary>
        private static readonly XmlSerializer KeySerializer = new XmlSerializer(typeof(TKey), new XmlRootAttribute("Key"));
        private static readonly XmlSerializer ValueSerializer = new XmlSerializer(typeof(TValue), new XmlRootAttribute("Value"));

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // An empty wrapper such as a self-closing element has no end tag, so reading stops
            // right after its start tag.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;
            // MoveToContent skips whitespace, and the loop ends when it reaches the wrapper's end
            // tag.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                reader.ReadStartElement("Item");
                TKey key = (TKey)KeySerializer.Deserialize(reader);
                // Add throws if the XML repeats a key.
                Add(key, (TValue)ValueSerializer.Deserialize(reader));
                reader.ReadEndElement();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            // The wrapper element itself is written by the caller's serializer, not here.
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                writer.WriteStartElement("Item");
                KeySerializer.Serialize(writer, pair.Key);
                ValueSerializer.Serialize(writer, pair.Value);
                writer.WriteEndElement();
            }
        }
    }
}
