/*
 * Stand-in for the UblSharp package (not served by the registry here): the UBL 2.1 basic value
 * types that the program uses, serialized by XmlSerializer as element text with their attributes.
 */
using System.Xml.Serialization;

namespace UblSharp.UnqualifiedDataTypes
{
    public class IdentifierType
    {
        [XmlAttribute] public string schemeID { get; set; }
        [XmlText] public string Value { get; set; }

        public static implicit operator IdentifierType(string value) => value == null ? null : new IdentifierType { Value = value };
        public static implicit operator string(IdentifierType id) => id?.Value;
        public override string ToString() => Value;
    }

    public class CodeType
    {
        [XmlText] public string Value { get; set; }

        public static implicit operator CodeType(string value) => value == null ? null : new CodeType { Value = value };
        public override string ToString() => Value;
    }

    public class TextType
    {
        [XmlText] public string Value { get; set; }

        public static implicit operator TextType(string value) => value == null ? null : new TextType { Value = value };
        public override string ToString() => Value;
    }

    public class NameType
    {
        [XmlText] public string Value { get; set; }

        public static implicit operator NameType(string value) => value == null ? null : new NameType { Value = value };
        public override string ToString() => Value;
    }

    public class QuantityType
    {
        [XmlAttribute] public string unitCode { get; set; }
        [XmlText] public decimal Value { get; set; }
    }
}
