/*
 * Stand-in for the UblSharp package (not served by the registry here): the ext:UBLExtensions block,
 * whose ExtensionContent carries one element as it is.
 */
using System.Xml;
using System.Xml.Serialization;

namespace UblSharp.CommonExtensionComponents
{
    public class UBLExtensionType
    {
        [XmlElement(Namespace = UblNamespaces.Ext)] public ExtensionContentType ExtensionContent { get; set; }
    }

    public class ExtensionContentType
    {
        [XmlAnyElement] public XmlElement Any { get; set; }

        public static implicit operator ExtensionContentType(XmlElement element) => element == null ? null : new ExtensionContentType { Any = element };
    }
}
