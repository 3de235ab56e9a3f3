using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

/// <summary>
/// A Dictionary that XmlSerializer can write and read, for example as a field of a serialized
/// struct. Each entry is written as &lt;item&gt;&lt;key&gt;…&lt;/key&gt;&lt;value&gt;…&lt;/value&gt;&lt;/item&gt;,
/// with the key and value written by XmlSerializers for their own types.
/// </summary>
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
{
    static readonly XmlSerializer KeySerializer = new XmlSerializer(typeof(TKey));
    static readonly XmlSerializer ValueSerializer = new XmlSerializer(typeof(TValue));

    // Keeps the xmlns:xsi and xmlns:xsd attributes off every key and value.
    static readonly XmlSerializerNamespaces NoNamespaces = CreateNoNamespaces();

    public XmlSchema GetSchema()
    {
        return null;
    }

    /// <summary>
    /// Reads the entries inside the dictionary's element, which may be empty, and leaves the
    /// reader past its end.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
        Clear();

        reader.MoveToContent();
        bool isEmpty = reader.IsEmptyElement;
        reader.ReadStartElement();
        if (isEmpty)
        {
            return;
        }

        reader.MoveToContent();
        while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
        {
            reader.ReadStartElement("item");

            reader.ReadStartElement("key");
            TKey key = (TKey)KeySerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement("value");
            TValue value = (TValue)ValueSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadEndElement();
            Add(key, value);

            reader.MoveToContent();
        }
        reader.ReadEndElement();
    }

    public void WriteXml(XmlWriter writer)
    {
        foreach (KeyValuePair<TKey, TValue> pair in this)
        {
            writer.WriteStartElement("item");

            writer.WriteStartElement("key");
            KeySerializer.Serialize(writer, pair.Key, NoNamespaces);
            writer.WriteEndElement();

            writer.WriteStartElement("value");
            ValueSerializer.Serialize(writer, pair.Value, NoNamespaces);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
    }

    static XmlSerializerNamespaces CreateNoNamespaces()
    {
        var namespaces = new XmlSerializerNamespaces();
        namespaces.Add("", "");
        return namespaces;
    }
}
