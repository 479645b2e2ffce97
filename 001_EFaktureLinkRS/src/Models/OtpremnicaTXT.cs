/*
 * Holds the data of a delivery note as plain settable properties with no logic: identifiers and
 * status, supplier and customer parties with addresses, shipment times and measures, transport
 * stages, delivered lines and hazardous-goods details. Parties, addresses, stages, people and
 * lines use the small classes declared here. The address line reuses UblSharp's AddressLineType,
 * and the extra hazardous list reuses HazardousProperty. Dates, times, quantities and counts are
 * all kept as strings, so formatting and parsing are left to whoever fills or reads the object.
 */
using System.Collections.Generic;
using UblSharp.CommonAggregateComponents;

namespace EFaktureLinkRS.Models
{
    /// <summary>
    /// No property is initialised, so every list and nested object stays null until assigned, and
    /// the two flags stay false.
    /// </summary>
    public class OtpremnicaTXT
    {
        public string Id { get; set; }
        public string InternalId { get; set; }
        public string IssueDateUtc { get; set; }
        public string CreatedDateUtc { get; set; }
        public string DocumentNumber { get; set; }
        public string DespatchAdviceTypeCode { get; set; }
        public string Status { get; set; }
        public string StatusDateUtc { get; set; }

        public Party DespatchSupplier { get; set; }
        public Party DeliveryCustomer { get; set; }
        /// <summary>
        /// Kept as its own string, separate from the DeliveryCustomer party, so it can be set even
        /// when no party object is built.
        /// </summary>
        public string DeliveryCustomerCompanyId { get; set; }
        public Address DespatchAddress { get; set; }
        public Address DeliveryAddress { get; set; }

        public string OfflineDocumentNumber { get; set; }
        public string OfflineZinNumber { get; set; }
        public string ContractDocumentReference { get; set; }
        public string OrderReference { get; set; }
        public string OriginatorDocumentReference { get; set; }
        public string DeliveryInstructions { get; set; }
        public string DespatchNote { get; set; }
        public bool IsReturnOfGoods { get; set; }
        public bool IsHazardousGoods { get; set; }

        // Dodatna lista svojstava za opasne robe
        public List<EFaktureLinkRS.XmlBuilders.HazardousProperty> AdditionalHazardousProperties { get; set; }

        public string ThirdPartyGoodsDespatchAdviceId { get; set; }
        public string EstimatedDespatchDate { get; set; }
        public string EstimatedDespatchTime { get; set; }
        public string EstimatedDeliveryDate { get; set; }
        public string EstimatedDeliveryTime { get; set; }
        public string ActualDespatchDate { get; set; }
        public string ActualDespatchTime { get; set; }
        /// <summary>
        /// Weight and volume each pair a unit code with a value in text form, so no numeric check
        /// happens at this point.
        /// </summary>
        public Quantity ShipmentGrossWeight { get; set; }
        public Quantity ShipmentGrossVolume { get; set; }
        public string TotalTransportHandlingUnitQuantity { get; set; }
        public string ShipmentMethod { get; set; }

        public List<ShipmentStage> ShipmentStages { get; set; }
        public List<LineItem> LineItems { get; set; }
        /// <summary>
        /// These are typed as object, so any shape can be stored here, and readers have to check
        /// the runtime type before using the value.
        /// </summary>
        public object HazardousGoodsProperties { get; set; }
        public object Attachments { get; set; }

        /// <summary>
        /// The FirmA group has an API key property and the FirmB group has none. Otherwise both
        /// groups carry the same flat name, address and identifier strings next to the structured
        /// parties above.
        /// </summary>
        public string FirmA { get; set; } 
        public string FirmAAPIKey { get; set; }
        public string FirmACityName { get; set; }
        public string FirmAPostalCode { get; set; }
        public string FirmAAddressLine { get; set; }
        public string FirmAPIB { get; set; }
        public string FirmAMB { get; set; }
        public string FirmAJBKJS { get; set; }

        public string FirmB { get; set; }
        public string FirmBCityName { get; set; }
        public string FirmBPostalCode { get; set; }
        public string FirmBAddressLine { get; set; }
        public string FirmBPIB { get; set; }
        public string FirmBMB { get; set; }
        public string FirmBJBKJS { get; set; }

        public string ReferencaKupca { get; set; }
    }

    /// <summary>
    /// Supplier, customer and carrier all use this one shape: legal name, registration identifier,
    /// VAT identifier and Jbkjs as text, plus a contact and an address.
    /// </summary>
    public class Party
    {
        public string LegalRegistrationName { get; set; }
        public string LegalRegistrationIdentifier { get; set; }
        public string VatIdentifier { get; set; }
        public string Jbkjs { get; set; }
        public Contact Contact { get; set; }
        public Address Address { get; set; }
    }

    /// <summary>
    /// Only AddressLine uses a UblSharp type. All other parts, including the country code, are
    /// plain strings with no validation.
    /// </summary>
    public class Address
    {
        public string StreetName { get; set; }
        public string AdditionalStreetName { get; set; }
        public AddressLineType AddressLine { get; set; }
        public string CityName { get; set; }
        public string PostalCode { get; set; }
        public string CountrySubentity { get; set; }
        public string CountryCode { get; set; }
    }

    public class Quantity
    {
        public string UnitCode { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// SequenceNumber is an int that defaults to 0 when unset, so stage order depends on the values
    /// the filling code assigns.
    /// </summary>
    public class ShipmentStage
    {
        public int SequenceNumber { get; set; }
        public Party Carrier { get; set; }
        public DeliveryPerson DeliveryPerson { get; set; }
        public MasterPerson MasterPerson { get; set; }
        public string VehicleLicensePlateNumber { get; set; }
        public string LoadingPortLocation { get; set; }
        public string UnloadingPortLocation { get; set; }
    }

    public class DeliveryPerson
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string ExternalId { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string IdentificationDocumentNumber { get; set; }
        public string IdentificationDocumentType { get; set; }
    }

    /// <summary>
    /// Compared with DeliveryPerson, this has no contact data or external id, and it uses
    /// FamilyName where DeliveryPerson uses LastName.
    /// </summary>
    public class MasterPerson
    {
        public string FirstName { get; set; }
        public string FamilyName { get; set; }
        public string IdentificationDocumentNumber { get; set; }
        public string IdentificationDocumentType { get; set; }
    }

    /// <summary>
    /// LineNumber is text, not a number, and AdditionalItemProperties takes objects of any type.
    /// </summary>
    public class LineItem
    {
        public string LineNumber { get; set; }
        public string SellersItemIdentification { get; set; }
        public Quantity DeliveredQuantity { get; set; }
        public string Name { get; set; }
        public string OrderLineReference { get; set; }
        public string ExciseCategory { get; set; }
        public string PackagingType { get; set; }
        public string TobaccoProductCode { get; set; }
        public string StandardItemIdentification { get; set; }
        public List<object> AdditionalItemProperties { get; set; }
    }
}
