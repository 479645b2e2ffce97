/*
 * Sends despatch advices and answers despatch-advice commands. An .otp file is parsed line by line
 * into OtpremnicaTXT, checked against ListaOtpParametara and the licence, built into UBL
 * DespatchAdvice XML, archived and sent through EfakturaApiOtpremnica. An .ino command is routed
 * by VrstaZahteva to one of four actions: a status check, building a receipt advice from a
 * downloaded incoming despatch advice, a day-by-day download of incoming documents, or a
 * transport-start response. Parsing, company lookup, .out reports and balloons reuse Class1's
 * helpers, so Class1.UcitavanjeParametara must have filled the lists first. Here the production
 * licence check uses Licence.ImaLicencu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using EFaktureLinkRS.Helpers;
using EFaktureLinkRS.Models;
using EFaktureLinkRS.XmlBuilders;
using Newtonsoft.Json.Linq;
using UblSharp;
using UblSharp.CommonAggregateComponents;
using UblSharp.UnqualifiedDataTypes;

namespace EFaktureLinkRS
{
    class ClassEOtpremnica
    {
        #region Otpremnice
        // .otp fajl (format koji pise OtpFajlGenerator) -> UBL DespatchAdvice -> eOtpremnica
        public static void KreiranjeXMLeOtpremnicaFajlova(NotifyIcon notifyIcon1, string IDlogovanja, bool rucno, string fileName)
        {
            // The file can disappear between the watcher event and this call. That case is only
            // logged, and no .out report is written.
            if (!File.Exists(fileName))
            {
                Log.Upis_u_log("Fajl " + fileName + " vise ne postoji i nije procesuiran.", "OTPREMNICA: ");
                return;
            }
            Log.Upis_u_log("Obrada otpremnice: " + fileName, IDlogovanja);
            OtpremnicaTXT otp;
            try
            {
                otp = UcitajOtpremnicu(fileName);
            }
            catch (Exception ex)
            {
                Class1.UpisOutFajla(fileName, "ERROR", "Neispravan OTP fajl: " + ex.Message, "", "");
                Class1.Balon(notifyIcon1, "Otpremnica " + Path.GetFileName(fileName) + " nije procitana!", false);
                return;
            }
            Parametri firma = Class1.NadjiFirmu(Class1.ListaOtpParametara, otp.FirmAPIB);
            // No company gives one message. A production company whose licence fails gives
            // another. A null message means sending may go ahead.
            string greska = firma == null ? "PIB " + otp.FirmAPIB + " nije u parametri_otp.txt!"
                : (firma.Okruzenje.IndexOf("PRODUKCIJA") >= 0 && !Licence.ImaLicencu(firma) ? "Licenca je istekla (" + firma.LicencaDo + ")! Otpremnica nije poslata." : null);
            if (greska != null)
            {
                // firma can be null here, so the environment falls back to "".
                Class1.UpisOutFajla(fileName, "ERROR", greska, firma?.Okruzenje ?? "", otp.FirmAPIB, new[] { "BROJ OTPREMNICE: " + otp.DocumentNumber });
                Class1.Balon(notifyIcon1, "Otpremnica " + otp.DocumentNumber + " nije poslata!", false);
                return;
            }
            otp.FirmAAPIKey = firma.ApiKey;

            try
            {
                string xml = DespatchAdviceXmlBuilder.Build(otp);
                string folder = "..\\arhiva\\izlazni\\" + firma.PIB + "\\xml\\otp";
                // The archive name comes from the input file name, not from the document number.
                string imeXml = Path.GetFileNameWithoutExtension(fileName) + ".xml";
                Directory.CreateDirectory(folder);
                File.WriteAllText(folder + "\\" + imeXml, xml, new UTF8Encoding(false));

                // The internal ID read from INTERNI_ID goes to the client together with the key
                // and PIB. This method itself writes no .out on a successful send.
                HttpResponseMessage response = new EfakturaApiOtpremnica(firma.ApiKey, firma.PIB, otp.InternalId).PosaljiDokumentXML(xml, imeXml);
                Class1.Balon(notifyIcon1, "Otpremnica " + otp.DocumentNumber + (response.IsSuccessStatusCode ? " poslata." : " nije poslata: " + response.StatusCode), response.IsSuccessStatusCode);
            }
            catch (Exception ex)
            {
                Log.Upis_u_log("Greška pri slanju otpremnice: " + ex.Message, "OTPREMNICA: ");
                Class1.UpisOutFajla(fileName, "ERROR", ex.Message, firma.Okruzenje, firma.PIB, new[] { "BROJ OTPREMNICE: " + otp.DocumentNumber });
                Class1.Balon(notifyIcon1, "Otpremnica " + otp.DocumentNumber + " nije poslata!", false);
            }
        }

        // Cita OTP fajl; polja se broje od oznake linije (0), kako ih imenuju # linije fajla
        internal static OtpremnicaTXT UcitajOtpremnicu(string fileName)
        {
            // Each parse gets a new random Id. A single shipment stage with sequence 1 collects
            // the KURIR, PREVOZNIK, KONTAKT PREVOZNIKA and VOZILO lines.
            OtpremnicaTXT o = new OtpremnicaTXT
            {
                Id = Guid.NewGuid().ToString(),
                ShipmentStages = new List<ShipmentStage> { new ShipmentStage { SequenceNumber = 1 } },
                LineItems = new List<LineItem>()
            };
            ShipmentStage stage = o.ShipmentStages[0];
            foreach (string linija in File.ReadAllLines(fileName, Encoding.UTF8))
            {
                if (string.IsNullOrWhiteSpace(linija) || linija.TrimStart().StartsWith("#"))
                {
                    continue;
                }
                // Padded to 15 because the party lines read index 14.
                string[] p = Class1.Polja(linija, 15);
                switch (p[0])
                {
                    case "OTPREMNICA":
                        o.DocumentNumber = p[1]; o.IssueDateUtc = p[2];
                        break;
                    case "TIP OTPREMNICE":
                        o.DespatchAdviceTypeCode = p[1];
                        break;
                    case "INTERNI_ID":
                        o.InternalId = p[1];
                        break;
                    case "PARAMETRI OTPREMNICE":
                        o.OfflineDocumentNumber = p[1]; o.OfflineZinNumber = p[2]; o.ContractDocumentReference = p[3];
                        o.OrderReference = p[4]; o.ReferencaKupca = p[5]; o.IsReturnOfGoods = p[6] == "DA"; o.IsHazardousGoods = p[7] == "DA";
                        break;
                    case "ADRESA OTPREMANJA":
                        o.DespatchAddress = Adresa(p);
                        break;
                    case "ADRESA PRIJEMA":
                        o.DeliveryAddress = Adresa(p);
                        break;
                    case "INSTRUKCIJE ISPORUKE":
                        o.DeliveryInstructions = p[1];
                        break;
                    case "KURIR":
                        // A courier is made only when the first or last name is present. The
                        // identification type is filled only when a document number is given.
                        stage.DeliveryPerson = string.IsNullOrEmpty(p[1] + p[2]) ? null : new DeliveryPerson
                        {
                            FirstName = p[1], LastName = p[2], Phone = p[3], Email = p[4], IdentificationDocumentNumber = p[5],
                            IdentificationDocumentType = string.IsNullOrEmpty(p[5]) ? null : "VOZACKA DOZVOLA"
                        };
                        break;
                    case "NAPOMENA":
                        o.DespatchNote = p[1];
                        break;
                    case "REFERENCA NA OTPREMNICU TRECE STRANE":
                        o.ThirdPartyGoodsDespatchAdviceId = p[1];
                        break;
                    case "STVARNO VREME OTPREMANJA":
                        o.ActualDespatchDate = p[1]; o.ActualDespatchTime = p[2];
                        break;
                    case "PLANIRANO VREME OTPREMANJA":
                        o.EstimatedDespatchDate = p[1]; o.EstimatedDespatchTime = p[2];
                        break;
                    case "PLANIRANO VREME PRIJEMA":
                        o.EstimatedDeliveryDate = p[1]; o.EstimatedDeliveryTime = p[2];
                        break;
                    case "BRUTO TEZINA POSILJKE":
                        // Here field 1 is the unit and field 2 the value, while ARTIKAL has the
                        // value in field 3 and the unit in field 4.
                        o.ShipmentGrossWeight = new Quantity { UnitCode = p[1], Value = p[2] };
                        break;
                    case "BRUTO ZAPREMINA POSILJKE":
                        o.ShipmentGrossVolume = new Quantity { UnitCode = p[1], Value = p[2] };
                        break;
                    case "BROJ PAKETA":
                        o.TotalTransportHandlingUnitQuantity = p[1];
                        break;
                    case "POSILJAOC":
                        o.DespatchSupplier = Strana(p);
                        o.FirmA = p[2]; o.FirmAAddressLine = p[3]; o.FirmAPostalCode = p[4]; o.FirmACityName = p[5]; o.FirmAPIB = p[6]; o.FirmAMB = p[7]; o.FirmAJBKJS = p[14];
                        break;
                    case "PRIMALAC":
                        o.DeliveryCustomer = Strana(p);
                        // The recipient PIB is also stored as the customer company ID.
                        o.DeliveryCustomerCompanyId = p[6];
                        o.FirmB = p[2]; o.FirmBAddressLine = p[3]; o.FirmBPostalCode = p[4]; o.FirmBCityName = p[5]; o.FirmBPIB = p[6]; o.FirmBMB = p[7]; o.FirmBJBKJS = p[14];
                        break;
                    case "PREVOZNIK":
                        stage.Carrier = Strana(p);
                        break;
                    case "KONTAKT POSILJAOCA":
                        // A KONTAKT line must come after its party line. Before it, the party is
                        // null and Kontakt ignores the line. A later party line replaces the
                        // object and drops the contact.
                        Kontakt(o.DespatchSupplier, p);
                        break;
                    case "KONTAKT PRIMAOCA":
                        Kontakt(o.DeliveryCustomer, p);
                        break;
                    case "KONTAKT PREVOZNIKA":
                        Kontakt(stage.Carrier, p);
                        break;
                    case "NACIN PREVOZA":
                        o.ShipmentMethod = p[1];
                        break;
                    case "VOZILO":
                        stage.VehicleLicensePlateNumber = p[1]; stage.LoadingPortLocation = p[2]; stage.UnloadingPortLocation = p[3];
                        break;
                    case "ARTIKAL":
                        o.LineItems.Add(new LineItem
                        {
                            LineNumber = p[1], SellersItemIdentification = p[2],
                            DeliveredQuantity = new Quantity { Value = p[3], UnitCode = p[4] },
                            Name = p[5], ExciseCategory = p[6], PackagingType = p[7], TobaccoProductCode = p[8], StandardItemIdentification = p[9],
                            AdditionalItemProperties = string.IsNullOrEmpty(p[10]) ? null : new List<object> { p[10] }
                        });
                        break;
                    case "PDF1":
                        // Path and name become a two-item array, and an empty path clears the
                        // attachments. The last PDF1 line wins.
                        o.Attachments = string.IsNullOrEmpty(p[1]) ? null : new[] { p[1], p[2] };
                        break;
                }
            }
            // Strana returns null when both name and PIB are empty, so such a POSILJAOC line also
            // fails this check.
            if (string.IsNullOrEmpty(o.DocumentNumber) || o.DespatchSupplier == null)
            {
                throw new Exception("Nedostaje OTPREMNICA ili POSILJAOC linija.");
            }
            return o;
        }

        // POSILJAOC, PRIMALAC i PREVOZNIK: 1 interna oznaka; 2 naziv; 3 ulica; 4 ptt; 5 grad; 6 pib; 7 maticni broj; 11 dva slova drzave; 14 JBKJS
        private static Party Strana(string[] p)
        {
            // With no name and no PIB the party is left out, for example a PREVOZNIK line with
            // both empty gives no carrier. Fields 8–10, 12 and 13 are not read.
            if (string.IsNullOrEmpty(p[2]) && string.IsNullOrEmpty(p[6]))
            {
                return null;
            }
            return new Party
            {
                LegalRegistrationName = p[2], LegalRegistrationIdentifier = p[7], VatIdentifier = p[6], Jbkjs = p[14],
                Address = new Address { StreetName = p[3], PostalCode = p[4], CityName = p[5], CountryCode = p[11] }
            };
        }

        // ADRESA; 1 ulica; 2 dodatni naziv ulice; 3 broj; 4 grad; 5 postanski broj; 6 region; 7 drzava
        private static Address Adresa(string[] p)
        {
            // The street number (field 3) becomes an AddressLine only when it is present.
            return new Address
            {
                StreetName = p[1], AdditionalStreetName = p[2], CityName = p[4], PostalCode = p[5], CountrySubentity = p[6], CountryCode = p[7],
                AddressLine = string.IsNullOrEmpty(p[3]) ? null : new AddressLineType { Line = new TextType { Value = p[3] } }
            };
        }

        // KONTAKT; 1 ime i prezime; 2 email; 3 telefon
        private static void Kontakt(Party strana, string[] p)
        {
            // A contact for a party that was never read is ignored without an error.
            if (strana != null)
            {
                strana.Contact = new Contact { Name = p[1], ElectronicMail = p[2], Telephone = p[3] };
            }
        }
        #endregion

        #region Upiti
        // .ino komanda: STATUS, KREIRAJ_PRIJEMNICU, OD_DO_ULAZNE_PRIJEMNICE, POCETAK_TRANSPORTA
        public static void UpitUSistemEOtpremnica(NotifyIcon notifyIcon1, string IDlogovanja, bool rucno, string fileName)
        {
            // Every failure, including an unknown company, an expired licence or a missing field,
            // is thrown into the one catch, which writes the ERROR .out. The success branch writes
            // no .out of its own. KREIRAJ_PRIJEMNICU and OD_DO_ULAZNE_PRIJEMNICE write theirs
            // through OutFileWriter.
            Log.Upis_u_log("Obrada eOtpremnica upita: " + fileName, IDlogovanja);
            Komanda komanda = Class1.UcitajKomandu(notifyIcon1, fileName);
            if (komanda == null)
            {
                return;
            }
            string pib = komanda.PIB ?? "";
            string vrsta = (komanda.VrstaZahteva ?? "").ToUpperInvariant();
            string ime = Path.GetFileNameWithoutExtension(fileName);
            Parametri firma = Class1.NadjiFirmu(Class1.ListaOtpParametara, pib);
            // The environment comes from the eOtpremnica list, not from Class1.Okruzenje. An
            // unknown PIB gives "".
            string okruzenje = firma?.Okruzenje ?? "";
            string apiKey = string.IsNullOrWhiteSpace(komanda.ApiKey) ? firma?.ApiKey : komanda.ApiKey;
            List<string> linije = new List<string> { "VRSTA ZAHTEVA: " + vrsta };

            try
            {
                if (apiKey == null)
                {
                    throw new Exception("PIB " + pib + " nije u parametri_otp.txt!");
                }
                // This licence check applies only to known production companies.
                if (firma != null && firma.Okruzenje.IndexOf("PRODUKCIJA") >= 0 && !Licence.ImaLicencu(firma))
                {
                    throw new Exception("Licenca je istekla (" + firma.LicencaDo + ")! Upit nije poslat.");
                }
                // The input file's base name is passed to the client along with key and PIB.
                EfakturaApiOtpremnica api = new EfakturaApiOtpremnica(apiKey, pib, ime);
                if (vrsta == "STATUS")
                {
                    ObaveznoPolje(komanda.eOtpId, "eOtpId");
                    HttpResponseMessage response = api.PosaljiEotpIdZaStatus(pib, apiKey, komanda.eOtpId, null, "STATUS", ime);
                    // A 404 is taken as a finished check, not as an error.
                    if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.NotFound)
                    {
                        throw new Exception("Status nije proveren: " + response.StatusCode + " " + response.Content.ReadAsStringAsync().Result);
                    }
                }
                else if (vrsta == "KREIRAJ_PRIJEMNICU")
                {
                    ObaveznoPolje(komanda.eOtpId, "eOtpId");
                    KreirajPrijemnicu(api, komanda.eOtpId, pib, apiKey, fileName);
                }
                else if (vrsta == "OD_DO_ULAZNE_PRIJEMNICE")
                {
                    SinhronizujUlazneOtpremnice(api, Komanda.ParseCommandDate(komanda.DateFrom), Komanda.ParseCommandDate(komanda.DateTo), pib, fileName);
                }
                else if (vrsta == "POCETAK_TRANSPORTA")
                {
                    ObaveznoPolje(komanda.BrojDocumenta, "BrojDocumenta");
                    string datum = Komanda.ParseCommandDate(komanda.Datum).ToString("yyyy-MM-dd");
                    // The PDF is read from the path in the command and base64-encoded. A missing
                    // file throws into the catch.
                    string pdf = string.IsNullOrWhiteSpace(komanda.pdf1) ? null : Convert.ToBase64String(File.ReadAllBytes(komanda.pdf1));
                    HttpResponseMessage response = ApplicationResponseBuilder.BuildAndSend(pib, apiKey, komanda.BrojDocumenta, "7", komanda.Komentar, null, null, pdf, komanda.ReceiverJbkjs, datum);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception("Pocetak transporta nije poslat: " + response.StatusCode + " " + response.Content.ReadAsStringAsync().Result);
                    }
                }
                else
                {
                    throw new Exception("Nepoznata vrsta zahteva '" + komanda.VrstaZahteva + "'. Podrzani zahtevi: STATUS, KREIRAJ_PRIJEMNICU, OD_DO_ULAZNE_PRIJEMNICE, POCETAK_TRANSPORTA.");
                }
                Class1.Balon(notifyIcon1, "eOtpremnica upit " + vrsta + " za PIB " + pib + " obradjen.", true);
            }
            catch (Exception ex)
            {
                Log.Upis_u_log("Greška eOtpremnica upita: " + ex.Message, "EOTPREMNICA UPIT: ");
                Class1.UpisOutFajla(fileName, "ERROR", ex.Message, okruzenje, pib, linije);
                Class1.Balon(notifyIcon1, "eOtpremnica upit " + Path.GetFileName(fileName) + " nije obradjen!", false);
            }
        }

        /// <summary>
        /// Whitespace counts as missing. The exception reaches the caller's catch, so the error
        /// goes into the .out report.
        /// </summary>
        private static void ObaveznoPolje(string vrednost, string ime)
        {
            if (string.IsNullOrWhiteSpace(vrednost))
            {
                throw new Exception("Nedostaje polje " + ime + " koje ovaj zahtev trazi.");
            }
        }

        // Preuzima ulaznu otpremnicu, gradi prijemnicu (posiljalac = ovaj PIB, primalac = dobavljac) i salje je
        private static void KreirajPrijemnicu(EfakturaApiOtpremnica api, string eOtpId, string pib, string apiKey, string fileName)
        {
            // The three flags record how far the work got. One report is always written at the end
            // with them, even after an exception, and nothing is rethrown to the caller.
            bool downloadSuccess = false, buildSuccess = false, sendSuccess = false;
            string sefUuid = null, receiptAdviceId = null, greska = null;
            try
            {
                string xml = api.DownloadCustomerDespatchAdviceXml(eOtpId);
                if (xml == null)
                {
                    throw new Exception("Otpremnica " + eOtpId + " nije preuzeta.");
                }
                downloadSuccess = true;
                // The UUID is read from the root's cbc:UUID child and is null when that child is
                // absent.
                sefUuid = XDocument.Parse(xml).Root.Element(InvoiceXmlBuilder.Cbc + "UUID")?.Value;
                string folder = "..\\arhiva\\ulazni\\" + pib + "\\xml\\otp";
                Directory.CreateDirectory(folder);
                string putanja = folder + "\\" + eOtpId + ".xml";
                // The downloaded XML is saved first, because the receipt advice is built from this
                // saved path.
                File.WriteAllText(putanja, xml, new UTF8Encoding(false));

                // This company is the sender. The supplier PIB is taken from the downloaded XML.
                ReceiptAdviceType prijemnica = ReceivingAdviceBuilder.BuildReceivingAdviceFromDespatchAdvice(putanja, pib, EfakturaApiOtpremnica.ExtractSupplierPibFromXml(xml));
                receiptAdviceId = prijemnica.ID.Value;
                buildSuccess = true;
                HttpResponseMessage response = ReceivingAdviceBuilder.BuildAndSend(prijemnica, pib, apiKey);
                sendSuccess = response != null && response.IsSuccessStatusCode;
                if (!sendSuccess)
                {
                    // With a null response, both status and body are empty in the message.
                    greska = "Prijemnica nije poslata: " + response?.StatusCode + " " + response?.Content.ReadAsStringAsync().Result;
                }
            }
            catch (Exception ex)
            {
                greska = ex.Message;
            }
            OutFileWriter.WriteReceiptAdviceOutFile(fileName, pib, sefUuid, eOtpId, receiptAdviceId, downloadSuccess, buildSuccess, sendSuccess, greska);
        }

        // Za svaki dan perioda preuzima PDF i XML ulaznih otpremnica u arhiva\ulazni\<PIB>\pdf\otp i ...\xml\otp
        private static void SinhronizujUlazneOtpremnice(EfakturaApiOtpremnica api, DateTime od, DateTime doDatuma, string pib, string fileName)
        {
            // Both ends of the period are included. If od is later than doDatuma the loop does not
            // run, and the report has all zeros.
            int stavke = 0, greske = 0, pdfCount = 0, xmlCount = 0, pdfErrors = 0, xmlErrors = 0;
            string pdfFolder = "..\\arhiva\\ulazni\\" + pib + "\\pdf\\otp";
            string xmlFolder = "..\\arhiva\\ulazni\\" + pib + "\\xml\\otp";
            Directory.CreateDirectory(pdfFolder);
            Directory.CreateDirectory(xmlFolder);
            StringBuilder odgovori = new StringBuilder();
            for (DateTime dan = od; dan <= doDatuma; dan = dan.AddDays(1))
            {
                string json = api.GetCustomerChanges(dan.ToString("yyyy-MM-dd"));
                odgovori.AppendLine(json);
                // An empty reply, or one without "items", counts as one error for that day.
                // Invalid JSON makes JObject.Parse throw, and the exception leaves this method
                // before the sync report is written.
                JToken items = string.IsNullOrWhiteSpace(json) ? null : JObject.Parse(json)["items"];
                if (items == null)
                {
                    greske++;
                    continue;
                }
                // IDs are de-duplicated within one day only. An ID that appears again on another
                // day is downloaded again and overwrites its files.
                foreach (string id in items.Select(i => i["data"]?["documentId"]?.ToString()).Where(i => !string.IsNullOrEmpty(i)).Distinct())
                {
                    stavke++;
                    byte[] pdf = api.DownloadCustomerDespatchAdvicePdf(id);
                    if (pdf != null)
                    {
                        File.WriteAllBytes(pdfFolder + "\\" + id + ".pdf", pdf);
                        pdfCount++;
                    }
                    else
                    {
                        pdfErrors++;
                    }
                    string xml = api.DownloadCustomerDespatchAdviceXml(id);
                    if (xml != null)
                    {
                        File.WriteAllText(xmlFolder + "\\" + id + ".xml", xml, new UTF8Encoding(false));
                        xmlCount++;
                    }
                    else
                    {
                        xmlErrors++;
                        // greske counts days without items plus XML failures. PDF failures are
                        // counted only in pdfErrors.
                        greske++;
                    }
                }
            }
            // The raw replies for all days are joined into the report.
            OutFileWriter.WriteSyncReceiptAdviceOutFile(fileName, pib, od.ToString("yyyy-MM-dd"), doDatuma.ToString("yyyy-MM-dd"),
                stavke, greske, pdfCount, xmlCount, pdfErrors, xmlErrors, odgovori.ToString().Trim());
        }
        #endregion
    }
}
