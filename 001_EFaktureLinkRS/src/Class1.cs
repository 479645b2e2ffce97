/*
 * Loads per-company settings from two semicolon-separated text files into static lists, then
 * handles dropped input files. TXT invoices are parsed, turned into UBL XML, archived and POSTed.
 * PEP, ZEP and EPP files carry a PIB line followed by JSON. .in commands ask for an invoice status
 * or for the purchase-invoice changes on one day. Each send path finds the company by PIB, checks
 * the licence of production companies, calls PosaljiSef, and reports through UpisOutFajla (a .out
 * file beside the input) and Balon (a tray balloon). UcitavanjeParametara must run before any
 * processing, because every lookup reads the static lists it fills.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using EFaktureLinkRS.Helpers;
using EFaktureLinkRS.XmlBuilders;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace EFaktureLinkRS
{
    class Class1
    {
        /// <summary>
        /// Companies from parametri.txt, read by the invoice, VAT-record and .in paths.
        /// UcitavanjeParametara assigns a new list here rather than changing this one, so a reload
        /// swaps the reference.
        /// </summary>
        public static List<Parametri> ListaParametara = new List<Parametri>();
        /// <summary>
        /// Companies from parametri_otp.txt. A PIB found here also makes invoice processing produce
        /// an .otp file for that company.
        /// </summary>
        public static List<Parametri> ListaOtpParametara = new List<Parametri>();

        #region Parametri
        // Ucitava parametri.txt (eFaktura firme) i parametri_otp.txt (eOtpremnica firme)
        public static void UcitavanjeParametara()
        {
            // Relative paths resolve against the process's current directory, so the program must
            // run from a folder that sits beside the parametri folder.
            ListaParametara = UcitajParametre("..\\parametri\\parametri.txt");
            ListaOtpParametara = UcitajParametre("..\\parametri\\parametri_otp.txt");
            Log.Upis_u_log("Ucitano firmi: " + ListaParametara.Count + " (eFaktura), " + ListaOtpParametara.Count + " (eOtpremnica)", "PARAMETRI: ");
        }

        /// <summary>
        /// A missing file gives an empty list and a log line, not an exception. Each line that is
        /// not blank and not a # comment becomes one Parametri. Field 4 is upper-cased. Fields 5,
        /// 7, 8 and 10 are true only for exactly "DA". Field 3 is passed as "".
        /// </summary>
        private static List<Parametri> UcitajParametre(string fajl)
        {
            List<Parametri> lista = new List<Parametri>();
            if (!File.Exists(fajl))
            {
                Log.Upis_u_log("Fajl " + fajl + " ne postoji!", "PARAMETRI: ");
                return lista;
            }
            foreach (string linija in File.ReadAllLines(fajl, Encoding.UTF8))
            {
                if (string.IsNullOrWhiteSpace(linija) || linija.TrimStart().StartsWith("#"))
                {
                    continue;
                }
                // Padding to 12 fields means a short line does not cause an index error. Missing
                // trailing fields become "", so they read as false or 0.
                string[] p = Polja(linija, 12);
                // LICENCA_DO se ne cita iz fajla: popunjava ga Licence.GetDates sa servera licenci
                int duzinaNaziva;
                // An empty or non-numeric field leaves duzinaNaziva at 0, because TryParse sets
                // its out value to 0 on failure.
                int.TryParse(p[11], out duzinaNaziva);
                lista.Add(new Parametri(p[0], p[1], p[2], "", p[4].ToUpperInvariant(), p[5] == "DA", p[6], p[7] == "DA", p[8] == "DA", p[9], p[10] == "DA", duzinaNaziva));
            }
            return lista;
        }

        /// <summary>
        /// Searches only the eFaktura list, and the first matching PIB wins. An unknown PIB returns
        /// "", which SefAdresa maps to the demo host.
        /// </summary>
        public static string Okruzenje(string pib)
        {
            foreach (Parametri p in ListaParametara)
            {
                if (p.PIB == pib)
                {
                    return p.Okruzenje;
                }
            }
            return "";
        }
        #endregion

        #region Enkripcija
        // Fajl korisnika i sifrovani log su DES sifrovani kljucem od 8 znakova koji gradi Log
        public static void EncryptFile(string inputFile, string outputFile, string skey)
        {
            // The key is the ASCII bytes of skey. DES needs exactly 8 bytes, or CreateEncryptor
            // throws. The same bytes serve as key and IV, so DecryptFile must get the identical
            // string.
            byte[] kljuc = Encoding.ASCII.GetBytes(skey);
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (FileStream izlaz = new FileStream(outputFile, FileMode.Create))
            using (CryptoStream cs = new CryptoStream(izlaz, des.CreateEncryptor(kljuc, kljuc), CryptoStreamMode.Write))
            using (FileStream ulaz = new FileStream(inputFile, FileMode.Open, FileAccess.Read))
            {
                // Disposal of the usings runs in reverse order, so the CryptoStream is disposed
                // before izlaz. That writes the final padded block while the output file is still
                // open.
                ulaz.CopyTo(cs);
            }
        }

        public static void DecryptFile(string inputFile, string outputFile, string skey)
        {
            byte[] kljuc = Encoding.ASCII.GetBytes(skey);
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (FileStream ulaz = new FileStream(inputFile, FileMode.Open, FileAccess.Read))
            using (CryptoStream cs = new CryptoStream(ulaz, des.CreateDecryptor(kljuc, kljuc), CryptoStreamMode.Read))
            using (FileStream izlaz = new FileStream(outputFile, FileMode.Create))
            {
                // A wrong key or a damaged file usually shows up as a CryptographicException when
                // the final padding block is read.
                cs.CopyTo(izlaz);
            }
        }
        #endregion

        #region Zajednicko
        // Polja linije razdvojena sa ';', ocisceni, dopunjeni praznim do zadatog broja
        internal static string[] Polja(string linija, int broj)
        {
            // Example: "ARTIKAL; 1 ;X" with broj 5 gives ["ARTIKAL","1","X","",""]. A line with
            // more fields than broj keeps all of them, because the length is the larger of the
            // two. A value cannot contain ';'.
            string[] delovi = linija.Split(';');
            string[] polja = new string[Math.Max(broj, delovi.Length)];
            for (int i = 0; i < polja.Length; i++)
            {
                polja[i] = i < delovi.Length ? delovi[i].Trim() : "";
            }
            return polja;
        }

        /// <summary>
        /// Exact, case-sensitive PIB match, and the first entry wins. Returns null when the PIB is
        /// absent, so callers must check for null.
        /// </summary>
        internal static Parametri NadjiFirmu(List<Parametri> lista, string pib)
        {
            foreach (Parametri p in lista)
            {
                if (p.PIB == pib)
                {
                    return p;
                }
            }
            return null;
        }

        // Firma u PRODUKCIJI salje samo dok joj licenca (LicencaDo) traje; DEMO firme salju bez licence
        internal static bool ImaLicencuZaSlanje(Parametri p)
        {
            // Any environment text that contains "PRODUKCIJA" counts as production. All other
            // companies skip the licence check.
            if (p.Okruzenje.IndexOf("PRODUKCIJA") < 0)
            {
                return true;
            }
            DateTime licencaDo;
            // LicencaDo must be exactly yyyy-MM-dd. An empty or unparsable value gives false, so a
            // production company without a licence date cannot send. The comparison is inclusive,
            // so a licence that ends today still allows sending.
            return DateTime.TryParseExact(p.LicencaDo, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out licencaDo)
                && licencaDo.Date >= DateTime.Now.Date;
        }

        internal static string SefAdresa(string okruzenje)
        {
            // Contains is case-sensitive. Any other value, including "", selects the demo host.
            return okruzenje.Contains("PRODUKCIJA") ? "https://efaktura.mfin.gov.rs" : "https://demoefaktura.mfin.gov.rs";
        }

        // Pise ..\slanje\out\<ime>.out; postojeci izvestaj se preimenuje po svom DATUM I VREME
        internal static void UpisOutFajla(string ulazniFajl, string status, string poruka, string okruzenje, string pib, IEnumerable<string> dodatneLinije = null)
        {
            string imeLog = "OUT FILE: ";
            try
            {
                if (!Directory.Exists("..\\slanje\\out"))
                {
                    Directory.CreateDirectory("..\\slanje\\out");
                }
                // The .out name comes from the input name without its extension, so a.txt and
                // a.pep share a.out and the older report gets renamed.
                string ime = Path.GetFileNameWithoutExtension(ulazniFajl);
                string filenameOUT = "..\\slanje\\out\\" + ime + ".out";
                if (File.Exists(filenameOUT))
                {
                    // This stamp is kept only when the previous report has no DATUM I VREME line.
                    string datetimeOUT = DateTime.Now.ToString("yyyy-M-d-H-m-s");
                    foreach (string l in File.ReadAllLines(filenameOUT))
                    {
                        if (l.IndexOf("DATUM I VREME") == 0)
                        {
                            // Substring(14) drops the 14-character "DATUM I VREME:" prefix.
                            // Example: "1.2.2030 4:5:6:7" becomes "1-2-2030-4-5-6-7". If several
                            // lines match, the last one wins.
                            datetimeOUT = l.Substring(14).Replace(":", "-").Replace(".", "-").Replace(" ", "-");
                        }
                    }
                    // File.Move throws if a file with that stamped name already exists. The catch
                    // below then only logs, and no new report is written.
                    File.Move(filenameOUT, "..\\slanje\\out\\" + ime + "-" + datetimeOUT + ".out");
                }

                // Replies longer than 1003 characters are cut to their first 1000.
                if (poruka.Length > 1003)
                {
                    poruka = poruka.Substring(0, 1000);
                }
                List<string> linije = new List<string> { "STATUS: " + status, "PORUKA: " + poruka, "OKRUZENJE: " + okruzenje, "PIB: " + pib };
                if (dodatneLinije != null)
                {
                    linije.AddRange(dodatneLinije);
                }
                DateTime Vreme = DateTime.Now;
                // The parts are not zero-padded (day.month.year hour:minute:second:millisecond).
                // This is the line that step 156 reads back when the next report with the same
                // name arrives.
                linije.Add("DATUM I VREME:" + Vreme.Day + "." + Vreme.Month + "." + Vreme.Year + " " + Vreme.Hour + ":" + Vreme.Minute + ":" + Vreme.Second + ":" + Vreme.Millisecond);
                linije.Add("--------------------------");
                linije.Add(" ");
                // Overwrites the file as UTF-8 without a BOM, and copies each line into the log as
                // well.
                using (StreamWriter outputFile = new StreamWriter(filenameOUT, false, new UTF8Encoding(false)))
                {
                    foreach (string l in linije)
                    {
                        outputFile.WriteLine(l);
                        Log.Upis_u_log(l, imeLog);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every error is caught here, so a failed report never stops the processing that
                // called this method.
                Log.Upis_u_log("Greška pri pisanju OUT fajla: " + ex.Message, imeLog);
            }
        }

        // Balon poruka se prikazuje na niti glavnog prozora; obrade fajlova teku na nitima FileSystemWatcher-a
        internal static void Balon(NotifyIcon notifyIcon1, string poruka, bool uspeh)
        {
            try
            {
                // The first open form serves as the UI-thread target. If there is no form, or its
                // handle is not created yet, no balloon is shown.
                Form glavni = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
                if (notifyIcon1 != null && glavni != null && glavni.IsHandleCreated)
                {
                    // BeginInvoke does not wait, so the worker thread goes on at once. The balloon
                    // stays up for 5000 ms.
                    glavni.BeginInvoke(new Action(() => notifyIcon1.ShowBalloonTip(5000, "eFakture Link RS", poruka, uspeh ? ToolTipIcon.Info : ToolTipIcon.Error)));
                }
            }
            catch (Exception ex)
            {
                Log.Upis_u_log("Balon poruka nije prikazana: " + ex.Message, "INFO");
            }
        }

        internal static IRestResponse PosaljiSef(string okruzenje, string putanja, Method metod, string apiKey, string sadrzaj = null, string contentType = "application/json")
        {
            // Sets the process-wide ServicePointManager protocols on every call, which affects all
            // later connections in the process.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            var client = new RestClient(SefAdresa(okruzenje) + putanja);
            // A timeout of -1 means no timeout in RestSharp, so a server that does not answer
            // blocks this thread.
            client.Timeout = -1;
            var request = new RestRequest(metod);
            request.AddHeader("ApiKey", apiKey);
            request.AddHeader("Accept", "application/json");
            if (sadrzaj != null)
            {
                // GET queries pass no content, so they send no body.
                request.AddParameter(contentType, sadrzaj, ParameterType.RequestBody);
            }
            // RestSharp's Execute reports transport failures through StatusCode 0 and ErrorMessage
            // rather than throwing. PorukaOdgovora relies on this.
            IRestResponse response = client.Execute(request);
            Log.Upis_u_log(metod + " " + putanja + " - " + response.StatusCode + " " + response.ErrorMessage, "API POZIV: ");
            return response;
        }

        // Poruka odgovora SEF-a; bez odgovora servera poruka greske veze
        internal static string PorukaOdgovora(IRestResponse response)
        {
            // StatusCode 0 means no HTTP response arrived at all. In that case the connection
            // error replaces the empty body.
            return response.StatusCode == 0 ? "Bez konekcije ka sistemu E Faktura: " + response.ErrorMessage : response.Content;
        }
        #endregion

        #region Fakture
        /// <summary>
        /// Steps in order: parse the TXT, find the company, check the licence, build and archive
        /// the XML, send it, then report. Each early failure writes an ERROR .out and a balloon,
        /// then returns. The .otp step at the end runs after the send whatever its outcome.
        /// </summary>
        public static void KreiranjeXMLeFakturaFajlova(NotifyIcon notifyIcon1, string IDlogovanja, bool rucno, string fileName)
        {
            Log.Upis_u_log("Obrada fakture: " + fileName, IDlogovanja);
            FakturaTXT faktura;
            try
            {
                faktura = UcitajFakturu(fileName);
            }
            catch (Exception ex)
            {
                // Parsing failed before any PIB was known, so environment and PIB are left empty
                // in the report.
                UpisOutFajla(fileName, "ERROR", "Neispravan TXT fajl fakture: " + ex.Message, "", "");
                Balon(notifyIcon1, "Faktura " + Path.GetFileName(fileName) + " nije procitana!", false);
                return;
            }
            Parametri firma = NadjiFirmu(ListaParametara, faktura.FirmAPIB);
            if (firma == null)
            {
                UpisOutFajla(fileName, "ERROR", "PIB " + faktura.FirmAPIB + " nije u parametri.txt!", "", faktura.FirmAPIB, new[] { "BROJ FAKTURE: " + faktura.BrojDokumenta });
                Balon(notifyIcon1, "PIB " + faktura.FirmAPIB + " nije u parametrima!", false);
                return;
            }
            if (!ImaLicencuZaSlanje(firma))
            {
                UpisOutFajla(fileName, "ERROR", "Licenca je istekla (" + firma.LicencaDo + ")! Faktura nije poslata.", firma.Okruzenje, firma.PIB, new[] { "BROJ FAKTURE: " + faktura.BrojDokumenta });
                Balon(notifyIcon1, "Licenca je istekla za PIB " + firma.PIB + "!", false);
                return;
            }
            faktura.ApiKey = firma.ApiKey;

            try
            {
                // The barcode and category settings come from the company entry, not from the TXT
                // file.
                string xml = InvoiceXmlBuilder.Build(faktura, firma.Barkod, firma.KatOznaka);
                string folder = "..\\arhiva\\izlazni\\" + firma.PIB + "\\xml";
                Directory.CreateDirectory(folder);
                // The archive name is the document number with '/' and '\' turned into '-', so
                // "7/A" is saved as 7-A.xml. Resending the same number overwrites that file.
                File.WriteAllText(folder + "\\" + faktura.BrojDokumenta.Replace("/", "-").Replace("\\", "-") + ".xml", xml, new UTF8Encoding(false));

                // A new Guid requestId is made on every call, so resending the same file is a new
                // request.
                IRestResponse response = PosaljiSef(firma.Okruzenje, "/api/publicApi/sales-invoice/ubl?requestId=" + Guid.NewGuid(), Method.POST, faktura.ApiKey, xml, "application/xml");
                List<string> linije = new List<string> { "BROJ FAKTURE: " + faktura.BrojDokumenta };
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The reply body is read for IDs only on 200.
                    InvoiceID id = JsonConvert.DeserializeObject<InvoiceID>(response.Content);
                    linije.Add("INVOICE ID: " + id.InvoiceId);
                    linije.Add("PURCHASE INVOICE ID: " + id.PurchaseInvoiceId);
                    linije.Add("SALES INVOICE ID: " + id.SalesInvoiceId);
                }
                // The status written is the HttpStatusCode name, such as "OK", or "0" when no
                // connection was made.
                UpisOutFajla(fileName, response.StatusCode.ToString(), PorukaOdgovora(response), firma.Okruzenje, firma.PIB, linije);
                Balon(notifyIcon1, "Faktura " + faktura.BrojDokumenta + (response.StatusCode == HttpStatusCode.OK ? " poslata." : " nije poslata: " + response.StatusCode), response.StatusCode == HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                Log.Upis_u_log("Greška pri slanju fakture: " + ex.Message, "FAKTURA: ");
                UpisOutFajla(fileName, "ERROR", ex.Message, firma.Okruzenje, firma.PIB, new[] { "BROJ FAKTURE: " + faktura.BrojDokumenta });
                Balon(notifyIcon1, "Faktura " + faktura.BrojDokumenta + " nije poslata!", false);
            }

            if (NadjiFirmu(ListaOtpParametara, firma.PIB) != null)
            {
                // The .otp file is written into ..\slanje under the invoice's base name.
                string otpFajl = "..\\slanje\\" + Path.GetFileNameWithoutExtension(fileName) + ".otp";
                try
                {
                    OtpFajlGenerator.KreirajOTPFajl(fileName, otpFajl);
                }
                catch (Exception ex)
                {
                    // Nedovrsen OTP fajl ne sme ostati u folderu za slanje
                    File.Delete(otpFajl);
                    // File.Delete does not throw when the file was never created, so this cleanup
                    // also works when generation failed early.
                    OutFileWriter.WriteOtpGenerationErrorOutFile(fileName, firma.PIB, ex.Message);
                }
            }
        }

        // Cita TXT fakturu; polja se broje od oznake linije (0)
        internal static FakturaTXT UcitajFakturu(string fileName)
        {
            // Two passes over the lines. The first only takes the sender PIB from POSILJAOC lines,
            // with the last one winning, so the company's item-name length is known before any
            // ARTIKAL is built. The first pass does not skip # lines.
            string[] linije = File.ReadAllLines(fileName, Encoding.UTF8);
            FakturaTXT f = new FakturaTXT();
            foreach (string linija in linije)
            {
                string[] p = Polja(linija, 15);
                if (p[0] == "POSILJAOC")
                {
                    f.FirmAPIB = p[6];
                }
            }
            Parametri firma = NadjiFirmu(ListaParametara, f.FirmAPIB);
            // With an unknown company, 0 is passed to every Artikal.
            int duzinaNaziva = firma == null ? 0 : firma.DuzinaNazivaArtikla;

            foreach (string linija in linije)
            {
                if (string.IsNullOrWhiteSpace(linija) || linija.TrimStart().StartsWith("#"))
                {
                    continue;
                }
                // Padded to 19 because ARTIKAL reads up to index 18.
                string[] p = Polja(linija, 19);
                switch (p[0])
                {
                    case "DOKUMENT":
                        f.VrstaDokumenta = p[1]; f.BrojDokumenta = p[2]; f.DatumIzdavanja = p[3]; f.DatumPrometa = p[4];
                        f.DatumDospeca = p[5]; f.Valuta = p[6]; f.PozivNaBroj = p[7]; f.TekuciRacun = p[8]; f.SifraDatumaPDV = p[9];
                        break;
                    case "OPERATER":
                        f.Operater = p[1]; f.OperaterId = p[2];
                        break;
                    case "UGOVOR":
                        f.BrojUgovora = p[1];
                        break;
                    case "NAPOMENA":
                        f.Napomena = p[1];
                        break;
                    case "POSILJAOC":
                        f.FirmA = p[2]; f.FirmAAddressLine = p[3]; f.FirmAPostalCode = p[4]; f.FirmACityName = p[5]; f.FirmAPIB = p[6];
                        f.FirmAMB = p[7]; f.FirmACountryCode = p[11]; f.FirmAEmail = p[13]; f.FirmAJBKJS = p[14];
                        break;
                    case "KUPAC":
                        f.FirmB = p[2]; f.FirmBAddressLine = p[3]; f.FirmBPostalCode = p[4]; f.FirmBCityName = p[5]; f.FirmBPIB = p[6];
                        f.FirmBMB = p[7]; f.FirmBCountryCode = p[11]; f.FirmBEmail = p[13]; f.FirmBJBKJS = p[14];
                        break;
                    case "ARTIKAL":
                        // Fields 6 and 7 are passed before field 5, so the Artikal parameter order
                        // differs from the file's column order.
                        f.Artikli.Add(new Artikal(p[1], p[2], p[3], p[4], p[6], p[7], p[5], p[8], p[9], p[10], p[11], p[12], p[13], p[14], p[15], p[16], p[17], p[18], duzinaNaziva));
                        break;
                    case "POREZ":
                        f.Porezi.Add(new Porez(p[1], p[2], p[3], p[4], p[5], p[6], p[7], p[8], p[9], p[10], p[11], p[12], p[13]));
                        break;
                    case "AVANS":
                        f.Avansi.Add(new Avans(p[1], p[2], p[3], p[4], p[5], p[6], p[7], p[8]));
                        break;
                    case "PDF1":
                        f.Pdf1Putanja = p[1]; f.Pdf1Naziv = p[2];
                        break;
                }
            }
            // Only the document number is required. Without a POSILJAOC line FirmAPIB stays unset,
            // and the caller's company lookup then fails.
            if (string.IsNullOrEmpty(f.BrojDokumenta))
            {
                throw new Exception("Nedostaje DOKUMENT linija sa brojem fakture.");
            }
            return f;
        }
        #endregion

        #region Evidencije PDV
        /// <summary>
        /// The three wrappers differ only in model type, archive folder name, endpoint and the
        /// reply field reported as the record ID.
        /// </summary>
        public static void DirektnoPEP(NotifyIcon notifyIcon1, string IDlogovanja, bool rucno, string fileName)
        {
            PosaljiEvidencijuPDV<Pep>(notifyIcon1, IDlogovanja, fileName, "pep", "/api/publicApi/vat-recording/individual", "IndividualVatId");
        }

        public static void DirektnoZEP(NotifyIcon notifyIcon1, string IDlogovanja, bool rucno, string fileName)
        {
            PosaljiEvidencijuPDV<Zep>(notifyIcon1, IDlogovanja, fileName, "zep", "/api/publicApi/vat-recording/group", "GroupVatId");
        }

        public static void DirektnoEPP(NotifyIcon notifyIcon1, string IDlogovanja, bool rucno, string fileName)
        {
            PosaljiEvidencijuPDV<EvidencijaPrethodnogPDV>(notifyIcon1, IDlogovanja, fileName, "epp", "/api/publicApi/vat-deduction-record", "Id");
        }

        // Prva linija "PIB; <pib>", ostatak jedan JSON objekat koji se salje kako je procitan
        private static void PosaljiEvidencijuPDV<T>(NotifyIcon notifyIcon1, string IDlogovanja, string fileName, string vrsta, string putanja, string idPolje)
        {
            Log.Upis_u_log("Obrada " + vrsta.ToUpperInvariant() + " fajla: " + fileName, IDlogovanja);
            string pib = "";
            string json;
            try
            {
                string[] linije = File.ReadAllLines(fileName, Encoding.UTF8);
                // An empty file is treated as a blank first line, so it fails the PIB check below.
                string[] prva = Polja(linije.Length > 0 ? linije[0] : "", 2);
                if (prva[0] != "PIB" || prva[1].Length == 0)
                {
                    throw new Exception("Prva linija mora biti 'PIB; <pib>'.");
                }
                pib = prva[1];
                // The body after the first line is deserialized into T and serialized again. What
                // gets sent is T's serialization, and invalid JSON throws into the catch.
                json = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<T>(string.Join("\n", linije, 1, linije.Length - 1)));
            }
            catch (Exception ex)
            {
                // pib may still be "" here, and Okruzenje then returns "".
                UpisOutFajla(fileName, "ERROR", "Neispravan " + vrsta.ToUpperInvariant() + " fajl: " + ex.Message, Okruzenje(pib), pib);
                Balon(notifyIcon1, vrsta.ToUpperInvariant() + " fajl " + Path.GetFileName(fileName) + " nije ispravan!", false);
                return;
            }
            Parametri firma = NadjiFirmu(ListaParametara, pib);
            if (firma == null || !ImaLicencuZaSlanje(firma))
            {
                UpisOutFajla(fileName, "ERROR", firma == null ? "PIB " + pib + " nije u parametri.txt!" : "Licenca je istekla (" + firma.LicencaDo + ")! Evidencija nije poslata.", Okruzenje(pib), pib);
                Balon(notifyIcon1, vrsta.ToUpperInvariant() + " nije poslat za PIB " + pib + "!", false);
                return;
            }

            string arhiva = "..\\arhiva\\izlazni\\" + pib + "\\" + vrsta;
            string ime = Path.GetFileNameWithoutExtension(fileName);
            Directory.CreateDirectory(arhiva);
            // The request is archived before sending and the reply after, as <name>-odgovor.json.
            // A null reply body is saved as "".
            File.WriteAllText(arhiva + "\\" + ime + ".json", json, new UTF8Encoding(false));
            // This part has no try, so an exception from archiving or sending goes up to the
            // caller without a .out report.
            IRestResponse response = PosaljiSef(firma.Okruzenje, putanja, Method.POST, firma.ApiKey, json);
            File.WriteAllText(arhiva + "\\" + ime + "-odgovor.json", response.Content ?? "", new UTF8Encoding(false));

            List<string> linijeOut = new List<string> { "VRSTA ZAHTEVA: " + vrsta.ToUpperInvariant() };
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // A reply without the ID field gives a null token, which is written as an empty
                // value.
                linijeOut.Add("ID EVIDENCIJE: " + JObject.Parse(response.Content)[idPolje]);
            }
            // Only individual (PEP) replies are also read for document number and status.
            if (response.StatusCode == HttpStatusCode.OK && typeof(T) == typeof(Pep))
            {
                KomandaPepOdgovorPrijem odgovor = JsonConvert.DeserializeObject<KomandaPepOdgovorPrijem>(response.Content);
                linijeOut.Add("BROJ DOKUMENTA: " + odgovor.DocumentNumber);
                linijeOut.Add("STATUS EVIDENCIJE: " + odgovor.VatRecordingStatus);
            }
            UpisOutFajla(fileName, response.StatusCode.ToString(), PorukaOdgovora(response), firma.Okruzenje, pib, linijeOut);
            Balon(notifyIcon1, vrsta.ToUpperInvariant() + " " + ime + (response.StatusCode == HttpStatusCode.OK ? " poslat." : " nije poslat: " + response.StatusCode), response.StatusCode == HttpStatusCode.OK);
        }
        #endregion

        #region Upiti
        // .in i .ino komanda je jedan JSON objekat oblika Komanda; neispravan fajl dobija izvestaj o gresci
        internal static Komanda UcitajKomandu(NotifyIcon notifyIcon1, string fileName)
        {
            try
            {
                // An empty file or the literal null deserializes to null. It is turned into an
                // exception so that it is reported the same way as bad JSON.
                return JsonConvert.DeserializeObject<Komanda>(File.ReadAllText(fileName, Encoding.UTF8)) ?? throw new Exception("Fajl je prazan.");
            }
            catch (Exception ex)
            {
                // The report names the file type from its extension, for example ".ino" gives
                // "INO". Returning null tells the caller the error is already reported.
                UpisOutFajla(fileName, "ERROR", "Neispravan " + Path.GetExtension(fileName).TrimStart('.').ToUpperInvariant() + " fajl: " + ex.Message, "", "");
                Balon(notifyIcon1, "Upit " + Path.GetFileName(fileName) + " nije ispravan!", false);
                return null;
            }
        }

        // .in komanda: STATUS izlazne fakture ili PROMENE ulaznih faktura na dan
        public static void UpitUSistemEFaktura(NotifyIcon notifyIcon1, string IDlogovanja, bool rucno, string fileName)
        {
            Log.Upis_u_log("Obrada upita: " + fileName, IDlogovanja);
            Komanda komanda = UcitajKomandu(notifyIcon1, fileName);
            if (komanda == null)
            {
                return;
            }
            string pib = komanda.PIB ?? "";
            string vrsta = (komanda.VrstaZahteva ?? "").ToUpperInvariant();
            Parametri firma = NadjiFirmu(ListaParametara, pib);
            string okruzenje = Okruzenje(pib);
            // A key given in the command overrides the company's key. An unknown PIB with its own
            // key still goes ahead, and its empty environment selects the demo host.
            string apiKey = string.IsNullOrWhiteSpace(komanda.ApiKey) ? firma?.ApiKey : komanda.ApiKey;
            List<string> linije = new List<string> { "VRSTA ZAHTEVA: " + vrsta };
            // The licence is checked only when the company is known. A null key means neither the
            // command nor the parameters supplied one.
            if (apiKey == null || (firma != null && !ImaLicencuZaSlanje(firma)))
            {
                UpisOutFajla(fileName, "ERROR", apiKey == null ? "PIB " + pib + " nije u parametri.txt!" : "Licenca je istekla (" + firma.LicencaDo + ")! Upit nije poslat.", okruzenje, pib, linije);
                Balon(notifyIcon1, "Upit za PIB " + pib + " nije poslat!", false);
                return;
            }

            try
            {
                IRestResponse response;
                if (vrsta == "STATUS")
                {
                    // The document number is escaped and sent as the invoiceId query parameter. A
                    // missing number becomes an empty value.
                    response = PosaljiSef(okruzenje, "/api/publicApi/sales-invoice?invoiceId=" + Uri.EscapeDataString(komanda.BrojDocumenta ?? ""), Method.GET, apiKey);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Invoice invoice = JsonConvert.DeserializeObject<Invoice>(response.Content);
                        linije.Add("BROJ FAKTURE: " + invoice.InvoiceNumber);
                        linije.Add("STATUS FAKTURE: " + invoice.Status);
                    }
                }
                else if (vrsta == "PROMENE")
                {
                    string datum = Komanda.ParseCommandDate(komanda.Datum).ToString("yyyy-MM-dd");
                    linije.Add("DATUM: " + datum);
                    // The day is passed in the query, and the POST has no body.
                    response = PosaljiSef(okruzenje, "/api/publicApi/purchase-invoice/changes?date=" + datum, Method.POST, apiKey);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        PurchaseInvoices[] promene = new PurchaseInvoices(0).AddPurchaseInvoice(response.Content);
                        linije.Add("BROJ PROMENA: " + promene.Length);
                        foreach (PurchaseInvoices promena in promene)
                        {
                            linije.Add("FAKTURA: " + promena.PurchaseInvoiceId + "; STATUS: " + promena.NewInvoiceStatus + "; DATUM: " + promena.Date + "; KOMENTAR: " + promena.Comment);
                        }
                    }
                }
                else
                {
                    // Unknown request kinds are reported without any API call.
                    UpisOutFajla(fileName, "ERROR", "Nepoznata vrsta zahteva '" + komanda.VrstaZahteva + "'. Podrzani zahtevi: STATUS, PROMENE.", okruzenje, pib, linije);
                    Balon(notifyIcon1, "Upit " + Path.GetFileName(fileName) + " nije poslat!", false);
                    return;
                }
                UpisOutFajla(fileName, response.StatusCode.ToString(), PorukaOdgovora(response), okruzenje, pib, linije);
                Balon(notifyIcon1, "Upit " + vrsta + " za PIB " + pib + ": " + response.StatusCode, response.StatusCode == HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                UpisOutFajla(fileName, "ERROR", ex.Message, okruzenje, pib, linije);
                Balon(notifyIcon1, "Upit " + Path.GetFileName(fileName) + " nije poslat!", false);
            }
        }
        #endregion
    }
}
