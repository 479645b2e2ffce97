using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace EFaktureLinkRS.XmlBuilders
{
    /// <summary>
    /// Gradi UBL 2.1 Invoice XML (cbc/cac prefiksi, uvuceni redovi) iz fakture procitane iz TXT fajla.
    /// </summary>
    internal static class InvoiceXmlBuilder
    {
        internal static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        internal static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        private static readonly XNamespace Inv = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";

        public static string Build(FakturaTXT f, bool barkod, bool katOznaka)
        {
            string valuta = string.IsNullOrEmpty(f.Valuta) ? "RSD" : f.Valuta;
            decimal osnovica = f.Artikli.Sum(a => Broj(a.VrednostArtiklaPoOdbitkuRabata));
            decimal porez = f.Porezi.Sum(p => Broj(p.PorezRacuna));
            decimal avansi = f.Avansi.Sum(a => Broj(a.BrutoIznos));

            XElement invoice = new XElement(Inv + "Invoice",
                new XAttribute(XNamespace.Xmlns + "cac", Cac),
                new XAttribute(XNamespace.Xmlns + "cbc", Cbc),
                new XElement(Cbc + "CustomizationID", "urn:cen.eu:en16931:2017#compliant#urn:mfin.gov.rs:srbdt:2022"),
                new XElement(Cbc + "ID", f.BrojDokumenta),
                new XElement(Cbc + "IssueDate", f.DatumIzdavanja),
                Opciono(Cbc + "DueDate", f.DatumDospeca),
                new XElement(Cbc + "InvoiceTypeCode", string.IsNullOrEmpty(f.VrstaDokumenta) ? "380" : f.VrstaDokumenta),
                Opciono(Cbc + "Note", f.Napomena),
                new XElement(Cbc + "DocumentCurrencyCode", valuta),
                string.IsNullOrEmpty(f.SifraDatumaPDV) ? null : new XElement(Cac + "InvoicePeriod", new XElement(Cbc + "DescriptionCode", f.SifraDatumaPDV)),
                f.Avansi.Select(a => new XElement(Cac + "BillingReference",
                    new XElement(Cac + "InvoiceDocumentReference",
                        new XElement(Cbc + "ID", a.DocumentID),
                        Opciono(Cbc + "IssueDate", a.Datum)))),
                string.IsNullOrEmpty(f.BrojUgovora) ? null : new XElement(Cac + "ContractDocumentReference", new XElement(Cbc + "ID", f.BrojUgovora)),
                Prilog(f.Pdf1Putanja, f.Pdf1Naziv),
                new XElement(Cac + "AccountingSupplierParty", Strana(f.FirmAPIB, f.FirmA, f.FirmAAddressLine, f.FirmACityName, f.FirmAPostalCode, f.FirmACountryCode, f.FirmAMB, f.FirmAEmail, null)),
                new XElement(Cac + "AccountingCustomerParty", Strana(f.FirmBPIB, f.FirmB, f.FirmBAddressLine, f.FirmBCityName, f.FirmBPostalCode, f.FirmBCountryCode, f.FirmBMB, f.FirmBEmail, f.FirmBJBKJS)),
                string.IsNullOrEmpty(f.DatumPrometa) ? null : new XElement(Cac + "Delivery", new XElement(Cbc + "ActualDeliveryDate", f.DatumPrometa)),
                new XElement(Cac + "PaymentMeans",
                    new XElement(Cbc + "PaymentMeansCode", "30"),
                    Opciono(Cbc + "PaymentID", f.PozivNaBroj),
                    string.IsNullOrEmpty(f.TekuciRacun) ? null : new XElement(Cac + "PayeeFinancialAccount", new XElement(Cbc + "ID", f.TekuciRacun))),
                new XElement(Cac + "TaxTotal",
                    Iznos("TaxAmount", porez, valuta),
                    f.Porezi.Select(p => new XElement(Cac + "TaxSubtotal",
                        Iznos("TaxableAmount", Broj(p.NetoRacuna), valuta),
                        Iznos("TaxAmount", Broj(p.PorezRacuna), valuta),
                        PoreskaKategorija("TaxCategory", p.Kategorija, p.Stopa, p.Osnov)))),
                new XElement(Cac + "LegalMonetaryTotal",
                    Iznos("LineExtensionAmount", osnovica, valuta),
                    Iznos("TaxExclusiveAmount", osnovica, valuta),
                    Iznos("TaxInclusiveAmount", osnovica + porez, valuta),
                    Iznos("PrepaidAmount", avansi, valuta),
                    Iznos("PayableAmount", osnovica + porez - avansi, valuta)),
                f.Artikli.Select(a => new XElement(Cac + "InvoiceLine",
                    new XElement(Cbc + "ID", a.Rbr),
                    new XElement(Cbc + "InvoicedQuantity", new XAttribute("unitCode", string.IsNullOrEmpty(a.OpisJediniceMereMedjunarodni) ? a.OpisJediniceMereDomaci ?? "H87" : a.OpisJediniceMereMedjunarodni), Tekst(Broj(a.Kolicina))),
                    Iznos("LineExtensionAmount", Broj(a.VrednostArtiklaPoOdbitkuRabata), valuta),
                    Broj(a.IznosRabata) == 0 ? null : new XElement(Cac + "AllowanceCharge",
                        new XElement(Cbc + "ChargeIndicator", "false"),
                        Iznos("Amount", Broj(a.IznosRabata), valuta)),
                    new XElement(Cac + "Item",
                        new XElement(Cbc + "Name", a.NazivArtikla),
                        string.IsNullOrEmpty(a.InternaSifraArtikla) ? null : new XElement(Cac + "SellersItemIdentification", new XElement(Cbc + "ID", a.InternaSifraArtikla)),
                        !barkod || string.IsNullOrEmpty(a.BarKod) ? null : new XElement(Cac + "StandardItemIdentification", new XElement(Cbc + "ID", new XAttribute("schemeID", "0160"), a.BarKod)),
                        !katOznaka || string.IsNullOrEmpty(a.KataloskaOznaka) ? null : new XElement(Cac + "CommodityClassification", new XElement(Cbc + "ItemClassificationCode", a.KataloskaOznaka)),
                        PoreskaKategorija("ClassifiedTaxCategory", a.PoreskeKategorije, a.PoreskaStopa, a.PoreskeKategorijeSifraOsnova)),
                    new XElement(Cac + "Price", Iznos("PriceAmount", Broj(a.CenaArtiklaPoOdbitkuRabataBezPDV), valuta)))));

            return Zapisi(new XDocument(new XDeclaration("1.0", "utf-8", null), invoice));
        }

        // Strana fakture: EndpointID 9948, naziv, adresa, PIB sa RS prefiksom, maticni broj, email i JBKJS
        internal static XElement Strana(string pib, string naziv, string ulica, string grad, string ptt, string drzava, string mb, string email, string jbkjs)
        {
            return new XElement(Cac + "Party",
                new XElement(Cbc + "EndpointID", new XAttribute("schemeID", "9948"), pib),
                string.IsNullOrEmpty(jbkjs) ? null : new XElement(Cac + "PartyIdentification", new XElement(Cbc + "ID", jbkjs.StartsWith("JBKJS:") ? jbkjs : "JBKJS:" + jbkjs)),
                new XElement(Cac + "PartyName", new XElement(Cbc + "Name", naziv)),
                new XElement(Cac + "PostalAddress",
                    new XElement(Cbc + "StreetName", ulica),
                    new XElement(Cbc + "CityName", grad),
                    new XElement(Cbc + "PostalZone", ptt),
                    new XElement(Cac + "Country", new XElement(Cbc + "IdentificationCode", string.IsNullOrEmpty(drzava) ? "RS" : drzava))),
                new XElement(Cac + "PartyTaxScheme",
                    new XElement(Cbc + "CompanyID", "RS" + pib),
                    new XElement(Cac + "TaxScheme", new XElement(Cbc + "ID", "VAT"))),
                new XElement(Cac + "PartyLegalEntity",
                    new XElement(Cbc + "RegistrationName", naziv),
                    new XElement(Cbc + "CompanyID", mb)),
                string.IsNullOrEmpty(email) ? null : new XElement(Cac + "Contact", new XElement(Cbc + "ElectronicMail", email)));
        }

        // PDF prilog kao AdditionalDocumentReference; base64 ostaje u redu samog elementa
        internal static XElement Prilog(string putanja, string naziv)
        {
            if (string.IsNullOrWhiteSpace(putanja))
            {
                return null;
            }
            string ime = string.IsNullOrWhiteSpace(naziv) ? Path.GetFileNameWithoutExtension(putanja) : naziv;
            return new XElement(Cac + "AdditionalDocumentReference",
                new XElement(Cbc + "ID", ime),
                new XElement(Cac + "Attachment",
                    new XElement(Cbc + "EmbeddedDocumentBinaryObject",
                        new XAttribute("mimeCode", "application/pdf"),
                        new XAttribute("filename", ime.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? ime : ime + ".pdf"),
                        Convert.ToBase64String(File.ReadAllBytes(putanja)))));
        }

        internal static XElement Opciono(XName ime, string vrednost)
        {
            return string.IsNullOrEmpty(vrednost) ? null : new XElement(ime, vrednost);
        }

        internal static string Zapisi(XDocument dokument)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, IndentChars = "  " };
            using (MemoryStream ms = new MemoryStream())
            {
                using (XmlWriter w = XmlWriter.Create(ms, settings))
                {
                    dokument.Save(w);
                }
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        private static XElement PoreskaKategorija(string element, string kategorija, string stopa, string osnov)
        {
            return new XElement(Cac + element,
                new XElement(Cbc + "ID", kategorija),
                new XElement(Cbc + "Percent", Tekst(Broj(stopa))),
                Opciono(Cbc + "TaxExemptionReasonCode", osnov),
                new XElement(Cac + "TaxScheme", new XElement(Cbc + "ID", "VAT")));
        }

        private static XElement Iznos(string element, decimal iznos, string valuta)
        {
            return new XElement(Cbc + element, new XAttribute("currencyID", valuta), iznos.ToString("0.00", CultureInfo.InvariantCulture));
        }

        private static decimal Broj(string s)
        {
            return string.IsNullOrWhiteSpace(s) ? 0 : decimal.Parse(s.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        private static string Tekst(decimal d)
        {
            return d.ToString("0.####", CultureInfo.InvariantCulture);
        }
    }
}
