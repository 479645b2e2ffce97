/*
 * Stand-in for the UblSharp package (not served by the registry here): the UBL 2.1 documents that
 * the program builds, saves or loads, with the header they share, UblDocument.Load and Save.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UblSharp.CommonAggregateComponents;
using UblSharp.CommonExtensionComponents;
using UblSharp.CoreComponentTypes;
using UblSharp.UnqualifiedDataTypes;

namespace UblSharp
{
    public static class UblNamespaces
    {
        public const string Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        public const string Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        public const string Ext = "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2";
    }

    public static class UblDocument
    {
        public static T Load<T>(TextReader reader) where T : UblBaseDocumentType
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }

    public abstract class UblBaseDocumentType
    {
        [XmlNamespaceDeclarations] public XmlSerializerNamespaces Xmlns { get; set; }

        [XmlArray(Namespace = UblNamespaces.Ext)]
        [XmlArrayItem("UBLExtension", Namespace = UblNamespaces.Ext)]
        public List<UBLExtensionType> UBLExtensions { get; set; }

        [XmlElement(Namespace = UblNamespaces.Cbc)] public IdentifierType UBLVersionID { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cbc)] public IdentifierType CustomizationID { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cbc)] public IdentifierType ProfileID { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cbc)] public IdentifierType ID { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cbc)] public IdentifierType UUID { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cbc)] public DateType IssueDate { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cbc)] public TimeType IssueTime { get; set; }

        public void Save(string path)
        {
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
            using (XmlWriter writer = XmlWriter.Create(path, settings))
            {
                new XmlSerializer(GetType()).Serialize(writer, this);
            }
        }
    }

    [XmlRoot("Invoice", Namespace = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2")]
    public class InvoiceType : UblBaseDocumentType
    {
    }

    [XmlRoot("DespatchAdvice", Namespace = "urn:oasis:names:specification:ubl:schema:xsd:DespatchAdvice-2")]
    public class DespatchAdviceType : UblBaseDocumentType
    {
        [XmlElement(Namespace = UblNamespaces.Cac)] public SupplierPartyType DespatchSupplierParty { get; set; }
    }

    [XmlRoot("ReceiptAdvice", Namespace = "urn:oasis:names:specification:ubl:schema:xsd:ReceiptAdvice-2")]
    public class ReceiptAdviceType : UblBaseDocumentType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public CodeType ReceiptAdviceTypeCode { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public List<OrderReferenceType> OrderReference { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public List<DocumentReferenceType> DespatchDocumentReference { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public CustomerPartyType DeliveryCustomerParty { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public SupplierPartyType DespatchSupplierParty { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public ShipmentType Shipment { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public List<ReceiptLineType> ReceiptLine { get; set; }
    }

    [XmlRoot("ApplicationResponse", Namespace = "urn:oasis:names:specification:ubl:schema:xsd:ApplicationResponse-2")]
    public class ApplicationResponseType : UblBaseDocumentType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public List<TextType> Note { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public PartyType SenderParty { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public PartyType ReceiverParty { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public List<DocumentResponseType> DocumentResponse { get; set; }
    }
}
