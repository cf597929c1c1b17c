/*
 * The custom properties of a level, layer item or the level itself: values keyed by name, each
 * kept with its type. In XML every entry is a Property element with Name and Type attributes
 * holding the value as that type's own element, for example
 * <Property Name="Bombs" Type="Vector2"><Vector2><X>3</X><Y>0</Y></Vector2></Property>.
 * An Item property holds the name of another item until RestoreItemAssociations finds it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace PhysicsDemolition
{
    public class CustomProperty
    {
        public string name;
        public Type type;
        public object value;

        public CustomProperty(string name, Type type, object value)
        {
            this.name = name;
            this.type = type;
            this.value = value;
        }
    }

    public class SerializableDictionary : Dictionary<string, CustomProperty>, IXmlSerializable
    {
        // Type attribute names and the types they stand for; an Item is stored by name
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>
        {
            { "string", typeof(string) },
            { "bool", typeof(bool) },
            { "float", typeof(float) },
            { "Vector2", typeof(Vector2) },
            { "Color", typeof(Color) },
            { "Item", typeof(Item) },
        };

        static readonly Dictionary<Type, XmlSerializer> _serializers = new Dictionary<Type, XmlSerializer>();

        private static XmlSerializer GetSerializer(Type type)
        {
            // Item values are written as the item's name
            if (type == typeof(Item))
            {
                type = typeof(string);
            }

            XmlSerializer serializer;
            if (!_serializers.TryGetValue(type, out serializer))
            {
                serializer = new XmlSerializer(type);
                _serializers.Add(type, serializer);
            }
            return serializer;
        }

        private static string GetTypeName(Type type)
        {
            foreach (KeyValuePair<string, Type> pair in _types)
            {
                if (pair.Value == type)
                {
                    return pair.Key;
                }
            }
            throw new Exception("Custom property type not known: " + type);
        }

        /// <summary>
        /// Replaces the name held by each Item property with the item of that name in the level.
        /// </summary>
        public void RestoreItemAssociations(Level level)
        {
            foreach (CustomProperty property in Values)
            {
                if (property.type == typeof(Item) && property.value is string)
                {
                    property.value = level.getItemByName((string)property.value);
                }
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }

            reader.MoveToContent();
            while (reader.NodeType == XmlNodeType.Element)
            {
                string name = reader.GetAttribute("Name");
                Type type;
                if (!_types.TryGetValue(reader.GetAttribute("Type"), out type))
                {
                    throw new Exception("Custom property type not known: " + reader.GetAttribute("Type"));
                }

                reader.ReadStartElement("Property");
                reader.MoveToContent();
                object value = GetSerializer(type).Deserialize(reader);
                reader.MoveToContent();
                reader.ReadEndElement();
                reader.MoveToContent();

                Add(name, new CustomProperty(name, type, value));
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);

            foreach (CustomProperty property in Values)
            {
                writer.WriteStartElement("Property");
                writer.WriteAttributeString("Name", property.name);
                writer.WriteAttributeString("Type", GetTypeName(property.type));

                object value = property.value;
                if (property.type == typeof(Item) && value is Item)
                {
                    value = ((Item)value).Name;
                }
                GetSerializer(property.type).Serialize(writer, value, namespaces);

                writer.WriteEndElement();
            }
        }
    }
}
