/*
 * Turns one OtpremnicaTXT despatch note into a UBL 2.1 DespatchAdvice XML string. Build creates
 * the full tree in one nested LINQ to XML expression. It calls InvoiceXmlBuilder for the
 * namespaces, Opciono, the basic party block, the attachment and the final serialization. The
 * private helpers here cover parties with contacts, addresses, document references, measures,
 * locations, periods, item properties and time strings. The element helpers return null when their
 * key value is missing, so absent data drops the element instead of writing an empty one. The
 * class keeps no state beyond its three namespace values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using EFaktureLinkRS.Models;

namespace EFaktureLinkRS.XmlBuilders
{
    /// <summary>
    /// Gradi UBL 2.1 DespatchAdvice XML (cbc/cac prefiksi) iz otpremnice procitane iz OTP fajla.
    /// </summary>
    internal static class DespatchAdviceXmlBuilder
    {
        /// <summary>
        /// Taken from InvoiceXmlBuilder so that elements built here and by its helpers share the
        /// same cbc and cac namespaces. Only the root uses the DespatchAdvice namespace below.
        /// </summary>
        private static readonly XNamespace Cbc = InvoiceXmlBuilder.Cbc;
        private static readonly XNamespace Cac = InvoiceXmlBuilder.Cac;
        private static readonly XNamespace Da = "urn:oasis:names:specification:ubl:schema:xsd:DespatchAdvice-2";

        /// <summary>
        /// Null children are skipped by LINQ to XML, and sequences from Select are flattened into
        /// their parent. o.LineItems must not be null, because Select throws on a null source.
        /// ShipmentStages, AdditionalItemProperties and AdditionalHazardousProperties may be null.
        /// </summary>
        public static string Build(OtpremnicaTXT o)
        {
            // Only the first shipment stage is written. A null or empty list gives null, and the
            // ShipmentStage element is left out.
            ShipmentStage stage = o.ShipmentStages?.FirstOrDefault();
            // Attachments is used only when it is a string array. Elements 0 and 1 go to
            // InvoiceXmlBuilder.Prilog, so such an array needs at least two entries or the
            // indexing throws.
            string[] prilog = o.Attachments as string[];

            // The order reference ID is OrderReference, or InternalId when that is empty. Each
            // line's LineID is its OrderLineReference, or its LineNumber when that is empty.
            // IsReturnOfGoods adds the fixed text "Povracaj robe". IsHazardousGoods and
            // AdditionalHazardousProperties belong to the whole document, yet they are repeated in
            // every line's Item. CarrierParty takes only the children of the party built by
            // Strana, while supplier and customer keep the whole party element. DeliveredQuantity
            // always writes unitCode, and XAttribute throws on a null value.
            XElement despatchAdvice = new XElement(Da + "DespatchAdvice",
                new XAttribute(XNamespace.Xmlns + "cac", Cac),
                new XAttribute(XNamespace.Xmlns + "cbc", Cbc),
                new XElement(Cbc + "UBLVersionID", "2.1"),
                new XElement(Cbc + "CustomizationID", "urn:fdc:mfin.gov.rs:logistics:trns:despatch_advice:1:2025.12"),
                new XElement(Cbc + "ProfileID", "urn:fdc:peppol.eu:logistics:bis:despatch_advice_only:1"),
                new XElement(Cbc + "ID", o.DocumentNumber),
                new XElement(Cbc + "UUID", o.Id),
                new XElement(Cbc + "IssueDate", o.IssueDateUtc),
                InvoiceXmlBuilder.Opciono(Cbc + "DespatchAdviceTypeCode", o.DespatchAdviceTypeCode),
                InvoiceXmlBuilder.Opciono(Cbc + "Note", o.DespatchNote),
                new XElement(Cac + "OrderReference",
                    new XElement(Cbc + "ID", string.IsNullOrEmpty(o.OrderReference) ? o.InternalId : o.OrderReference),
                    InvoiceXmlBuilder.Opciono(Cbc + "CustomerReference", o.ReferencaKupca)),
                Referenca("OfflineDocumentNumber", o.OfflineDocumentNumber),
                Referenca("OfflineZinNumber", o.OfflineZinNumber),
                Referenca("ContractDocumentReference", o.ContractDocumentReference),
                Referenca("ThirdPartyGoodsDespatchAdviceId", o.ThirdPartyGoodsDespatchAdviceId),
                prilog == null ? null : InvoiceXmlBuilder.Prilog(prilog[0], prilog[1]),
                new XElement(Cac + "DespatchSupplierParty", Strana(o.DespatchSupplier)),
                new XElement(Cac + "DeliveryCustomerParty", Strana(o.DeliveryCustomer)),
                new XElement(Cac + "Shipment",
                    new XElement(Cbc + "ID", o.InternalId),
                    Mera("GrossWeightMeasure", o.ShipmentGrossWeight),
                    Mera("GrossVolumeMeasure", o.ShipmentGrossVolume),
                    InvoiceXmlBuilder.Opciono(Cbc + "TotalTransportHandlingUnitQuantity", o.TotalTransportHandlingUnitQuantity),
                    InvoiceXmlBuilder.Opciono(Cbc + "DeliveryInstructions", o.DeliveryInstructions),
                    o.IsReturnOfGoods ? new XElement(Cbc + "SpecialInstructions", "Povracaj robe") : null,
                    stage == null ? null : new XElement(Cac + "ShipmentStage",
                        new XElement(Cbc + "ID", stage.SequenceNumber),
                        InvoiceXmlBuilder.Opciono(Cbc + "TransportModeCode", o.ShipmentMethod),
                        stage.Carrier == null ? null : new XElement(Cac + "CarrierParty", Strana(stage.Carrier).Elements()),
                        string.IsNullOrEmpty(stage.VehicleLicensePlateNumber) ? null : new XElement(Cac + "TransportMeans",
                            new XElement(Cac + "RoadTransport", new XElement(Cbc + "LicensePlateID", stage.VehicleLicensePlateNumber))),
                        Lokacija("LoadingPortLocation", stage.LoadingPortLocation),
                        Lokacija("UnloadingPortLocation", stage.UnloadingPortLocation),
                        stage.DeliveryPerson == null ? null : new XElement(Cac + "DriverPerson",
                            new XElement(Cbc + "FirstName", stage.DeliveryPerson.FirstName),
                            new XElement(Cbc + "FamilyName", stage.DeliveryPerson.LastName),
                            new XElement(Cac + "Contact",
                                InvoiceXmlBuilder.Opciono(Cbc + "Telephone", stage.DeliveryPerson.Phone),
                                InvoiceXmlBuilder.Opciono(Cbc + "ElectronicMail", stage.DeliveryPerson.Email)),
                            string.IsNullOrEmpty(stage.DeliveryPerson.IdentificationDocumentNumber) ? null : new XElement(Cac + "IdentityDocumentReference",
                                new XElement(Cbc + "ID", stage.DeliveryPerson.IdentificationDocumentNumber),
                                InvoiceXmlBuilder.Opciono(Cbc + "DocumentType", stage.DeliveryPerson.IdentificationDocumentType)))),
                    new XElement(Cac + "Delivery",
                        Adresa("DeliveryAddress", o.DeliveryAddress),
                        Period("EstimatedDeliveryPeriod", o.EstimatedDeliveryDate, o.EstimatedDeliveryTime),
                        new XElement(Cac + "Despatch",
                            InvoiceXmlBuilder.Opciono(Cbc + "EstimatedDespatchDate", o.EstimatedDespatchDate),
                            InvoiceXmlBuilder.Opciono(Cbc + "EstimatedDespatchTime", Vreme(o.EstimatedDespatchTime)),
                            InvoiceXmlBuilder.Opciono(Cbc + "ActualDespatchDate", o.ActualDespatchDate),
                            InvoiceXmlBuilder.Opciono(Cbc + "ActualDespatchTime", Vreme(o.ActualDespatchTime)),
                            Adresa("DespatchAddress", o.DespatchAddress)))),
                o.LineItems.Select(l => new XElement(Cac + "DespatchLine",
                    new XElement(Cbc + "ID", l.LineNumber),
                    new XElement(Cbc + "DeliveredQuantity", new XAttribute("unitCode", l.DeliveredQuantity.UnitCode), l.DeliveredQuantity.Value),
                    new XElement(Cac + "OrderLineReference", new XElement(Cbc + "LineID", string.IsNullOrEmpty(l.OrderLineReference) ? l.LineNumber : l.OrderLineReference)),
                    new XElement(Cac + "Item",
                        new XElement(Cbc + "Name", l.Name),
                        o.IsHazardousGoods ? new XElement(Cbc + "HazardousRiskIndicator", "true") : null,
                        new XElement(Cac + "SellersItemIdentification", new XElement(Cbc + "ID", l.SellersItemIdentification)),
                        string.IsNullOrEmpty(l.StandardItemIdentification) ? null : new XElement(Cac + "StandardItemIdentification",
                            new XElement(Cbc + "ID", new XAttribute("schemeID", "0160"), l.StandardItemIdentification)),
                        Svojstvo("KATEGORIJA_AKCIZE", l.ExciseCategory),
                        Svojstvo("TIP_PAKOVANJA", l.PackagingType),
                        Svojstvo("SIFRA_BRANDA", l.TobaccoProductCode),
                        l.AdditionalItemProperties?.Select(p => Svojstvo("DODATNO", p?.ToString())),
                        o.AdditionalHazardousProperties?.Select(h => new XElement(Cac + "AdditionalItemProperty",
                            new XElement(Cbc + "Name", h.Name), new XElement(Cbc + "Value", h.Value), InvoiceXmlBuilder.Opciono(Cbc + "ValueQualifier", h.Comment)))))));

            // The tree gets a UTF-8 XML declaration, and InvoiceXmlBuilder.Zapisi turns it into
            // the returned string.
            return InvoiceXmlBuilder.Zapisi(new XDocument(new XDeclaration("1.0", "utf-8", null), despatchAdvice));
        }

        /// <summary>
        /// A null party yields null. For supplier and customer, the wrapper element is then written
        /// with no content.
        /// </summary>
        private static XElement Strana(Party p)
        {
            if (p == null)
            {
                return null;
            }
            // Address parts are read with ?., so a party without an address passes nulls instead
            // of throwing.
            XElement party = InvoiceXmlBuilder.Strana(p.VatIdentifier, p.LegalRegistrationName, p.Address?.StreetName, p.Address?.CityName,
                p.Address?.PostalCode, p.Address?.CountryCode, p.LegalRegistrationIdentifier, null, p.Jbkjs);
            // Joining the three values turns nulls into empty text, so Contact is added only when
            // at least one has content. For example, all three null gives "" and no contact.
            if (p.Contact != null && !string.IsNullOrEmpty(p.Contact.Name + p.Contact.Telephone + p.Contact.ElectronicMail))
            {
                party.Add(new XElement(Cac + "Contact",
                    InvoiceXmlBuilder.Opciono(Cbc + "Name", p.Contact.Name),
                    InvoiceXmlBuilder.Opciono(Cbc + "Telephone", p.Contact.Telephone),
                    InvoiceXmlBuilder.Opciono(Cbc + "ElectronicMail", p.Contact.ElectronicMail)));
            }
            return party;
        }

        /// <summary>
        /// BuildingNumber comes from AddressLine.Line.Value, and a null anywhere on that path gives
        /// null. Country is always written, with RS when CountryCode is empty.
        /// </summary>
        private static XElement Adresa(string element, Address a)
        {
            return a == null ? null : new XElement(Cac + element,
                InvoiceXmlBuilder.Opciono(Cbc + "StreetName", a.StreetName),
                InvoiceXmlBuilder.Opciono(Cbc + "AdditionalStreetName", a.AdditionalStreetName),
                InvoiceXmlBuilder.Opciono(Cbc + "BuildingNumber", a.AddressLine?.Line?.Value),
                InvoiceXmlBuilder.Opciono(Cbc + "CityName", a.CityName),
                InvoiceXmlBuilder.Opciono(Cbc + "PostalZone", a.PostalCode),
                InvoiceXmlBuilder.Opciono(Cbc + "CountrySubentity", a.CountrySubentity),
                new XElement(Cac + "Country", new XElement(Cbc + "IdentificationCode", string.IsNullOrEmpty(a.CountryCode) ? "RS" : a.CountryCode)));
        }

        /// <summary>
        /// Each non-empty identifier becomes an AdditionalDocumentReference whose DocumentType is
        /// the fixed name passed in. For example, ("OfflineZinNumber", "123") gives ID 123 with
        /// that type.
        /// </summary>
        private static XElement Referenca(string tip, string id)
        {
            return string.IsNullOrEmpty(id) ? null : new XElement(Cac + "AdditionalDocumentReference",
                new XElement(Cbc + "ID", id), new XElement(Cbc + "DocumentType", tip));
        }

        /// <summary>
        /// Left out when the quantity or its Value is missing. When it is present, UnitCode must
        /// not be null, because XAttribute rejects null.
        /// </summary>
        private static XElement Mera(string element, Quantity q)
        {
            return q == null || string.IsNullOrEmpty(q.Value) ? null : new XElement(Cbc + element, new XAttribute("unitCode", q.UnitCode), q.Value);
        }

        private static XElement Lokacija(string element, string id)
        {
            return string.IsNullOrEmpty(id) ? null : new XElement(Cac + element, new XElement(Cbc + "ID", id));
        }

        /// <summary>
        /// Only a start date and time are written. Without a date the whole period is dropped, even
        /// if a time is given, and the time passes through Vreme.
        /// </summary>
        private static XElement Period(string element, string datum, string vreme)
        {
            return string.IsNullOrEmpty(datum) ? null : new XElement(Cac + element,
                new XElement(Cbc + "StartDate", datum), InvoiceXmlBuilder.Opciono(Cbc + "StartTime", Vreme(vreme)));
        }

        /// <summary>
        /// Name and value pair for an item, dropped when the value is empty. Additional properties
        /// that are null, or whose ToString is empty, therefore add nothing.
        /// </summary>
        private static XElement Svojstvo(string ime, string vrednost)
        {
            return string.IsNullOrEmpty(vrednost) ? null : new XElement(Cac + "AdditionalItemProperty",
                new XElement(Cbc + "Name", ime), new XElement(Cbc + "Value", vrednost));
        }

        // OTP fajl drzi vreme kao SS:MM, UBL trazi hh:mm:ss
        private static string Vreme(string vreme)
        {
            // Seconds are appended only to five-character values: "08:30" becomes "08:30:00".
            // Null, empty, "8:30" and "08:30:15" are returned as they are.
            return string.IsNullOrEmpty(vreme) || vreme.Length != 5 ? vreme : vreme + ":00";
        }
    }
}
