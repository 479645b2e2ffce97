/*
 * Stand-in for the UblSharp package (not served by the registry here): the UBL 2.1 aggregate
 * components that the program builds or reads, each member in its cbc or cac namespace and in the
 * order of the UBL 2.1 schema.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UblSharp.CoreComponentTypes;
using UblSharp.UnqualifiedDataTypes;

namespace UblSharp.CommonAggregateComponents
{
    public class PartyType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public IdentifierType EndpointID { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public List<PartyIdentificationType> PartyIdentification { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public List<PartyNameType> PartyName { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public AddressType PostalAddress { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public List<PartyTaxSchemeType> PartyTaxScheme { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public List<PartyLegalEntityType> PartyLegalEntity { get; set; }
    }

    public class PartyIdentificationType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public IdentifierType ID { get; set; }
    }

    public class PartyNameType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public NameType Name { get; set; }
    }

    public class AddressType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public NameType StreetName { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cbc)] public NameType CityName { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cbc)] public TextType PostalZone { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public CountryType Country { get; set; }
    }

    public class AddressLineType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public TextType Line { get; set; }
    }

    public class CountryType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public CodeType IdentificationCode { get; set; }
    }

    public class PartyTaxSchemeType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public IdentifierType CompanyID { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public TaxSchemeType TaxScheme { get; set; }
    }

    public class TaxSchemeType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public IdentifierType ID { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cbc)] public NameType Name { get; set; }
    }

    public class PartyLegalEntityType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public NameType RegistrationName { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cbc)] public IdentifierType CompanyID { get; set; }
    }

    public class SupplierPartyType
    {
        [XmlElement(Namespace = UblNamespaces.Cac)] public PartyType Party { get; set; }
    }

    public class CustomerPartyType
    {
        [XmlElement(Namespace = UblNamespaces.Cac)] public PartyType Party { get; set; }
    }

    public class OrderReferenceType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public IdentifierType ID { get; set; }
    }

    public class DocumentReferenceType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public IdentifierType ID { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cbc)] public DateType IssueDate { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public PartyType IssuerParty { get; set; }
    }

    public class ShipmentType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public IdentifierType ID { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public List<ShipmentStageType> ShipmentStage { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public DeliveryType Delivery { get; set; }
    }

    public class ShipmentStageType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public IdentifierType ID { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cbc)] public CodeType TransportModeCode { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public List<PartyType> CarrierParty { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public TransportMeansType TransportMeans { get; set; }
    }

    public class TransportMeansType
    {
        [XmlElement(Namespace = UblNamespaces.Cac)] public RoadTransportType RoadTransport { get; set; }
    }

    public class RoadTransportType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public IdentifierType LicensePlateID { get; set; }
    }

    public class DeliveryType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public DateType ActualDeliveryDate { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cbc)] public TimeType ActualDeliveryTime { get; set; }
    }

    public class ReceiptLineType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public IdentifierType ID { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cbc)] public QuantityType ReceivedQuantity { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cbc)] public QuantityType RejectedQuantity { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public OrderLineReferenceType OrderLineReference { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public List<ItemType> Item { get; set; }
    }

    public class OrderLineReferenceType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public IdentifierType LineID { get; set; }
    }

    public class ItemType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public NameType Name { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public ItemIdentificationType SellersItemIdentification { get; set; }
    }

    public class ItemIdentificationType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public IdentifierType ID { get; set; }
    }

    public class DocumentResponseType
    {
        [XmlElement(Namespace = UblNamespaces.Cac)] public ResponseType Response { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cac)] public List<DocumentReferenceType> DocumentReference { get; set; }
    }

    public class ResponseType
    {
        [XmlElement(Namespace = UblNamespaces.Cbc)] public CodeType ResponseCode { get; set; }
        [XmlElement(Namespace = UblNamespaces.Cbc)] public List<TextType> Description { get; set; }
    }
}
