/*
 * Resolves a licence expiry for each parameter entry by querying a licence web service with the
 * entry's PIB, and checks an entry against the stored dates. GetDates reads the record, creates it
 * through a second endpoint when the service reports it missing, and writes the result to
 * LicencaDo as a yyyy-MM-dd string. With licence flag "1" it keeps the later of datum_licence and
 * datum_licence_sync. With flag "0" it derives a date from datum_licence. ImaLicencu parses
 * LicencaDo from Class1.ListaOtpParametara with ParseExact, so those values must already hold that
 * format when it runs.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Globalization;

namespace EFaktureLinkRS
{
    class Licence
    {
        /// <summary>
        /// Mutates the entries in listaParametara in place. The fallback check at the end reads
        /// LicencaDo.Length, so each entry's LicencaDo must be non-null by then, whether preset or
        /// set by a branch.
        /// </summary>
        public static void GetDates(List<Parametri> listaParametara, string key, string kontrolni_datum_string)
        {
            // This starting value is overwritten before every read, so it never reaches LicencaDo.
            DateTime licence_datum_do = DateTime.Now;
            DateTime licence_trial_do = DateTime.Now;
            for (int i = 0; i < listaParametara.Count; i++)
            {
                // Reset for each entry, so a record from the previous PIB cannot leak into this
                // one.
                Klijenti rez = new Klijenti();

                // IGNORISANJE SERTIFIKATA:
                // Dodajemo kod koji omogućava neproveren pristup SSL/TLS sertifikatima.
                System.Net.ServicePointManager.ServerCertificateValidationCallback += delegate { return true; };
                // Sets the process-wide protocol list on every iteration. It affects every later
                // connection made through ServicePointManager in the process, not just these
                // requests.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                // OVDE POCINJE ZAHTEV ZA LICENCU:
                var client = new RestClient("https://licence-server.example/klijenti-efakture-link/api/single_read.php?pib=" + listaParametara[i].PIB);

                client.Timeout = -1;
                var request = new RestRequest(Method.GET);
                IRestResponse response = null;

                // Dodajemo do 100 ponavljanja za svaki slučaj.
                // Ako je API zauzet, onda ponavljamo do 100 puta.
                int counter = 0;
                // Repeats with no pause until the status is 200 or 404, for at most 100 attempts.
                // After 100 failures with another status, control falls through to the WebClient
                // branch below.
                do
                {
                    response = client.Execute(request);
                    counter++;
                } while ((response.StatusCode != HttpStatusCode.OK) && response.StatusCode != HttpStatusCode.NotFound && (counter < 100));

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        rez = JsonConvert.DeserializeObject<Klijenti>(response.Content); // Blokira se sve dok se ne zavrsi.

                        // Flag "1": GetLatestDate returns true only when both dates parse and the
                        // sync date is strictly later. Equal dates, or a missing or unparsable
                        // date, keep datum_licence.
                        if (rez.licenca.CompareTo("1") == 0)
                        {

                            DateTime? datumLicence = ParseDate(rez.datum_licence);
                            DateTime? datumLicenceSync = ParseDate(rez.datum_licence_sync);

                            bool? useLicenceSync = GetLatestDate(datumLicence, datumLicenceSync);

                            listaParametara[i].LicencaDo = useLicenceSync == false ? rez.datum_licence : rez.datum_licence_sync;
                        }
                        else if (rez.licenca.CompareTo("0") == 0)
                        {

                            // ParseExact throws on anything but yyyy-MM-dd. The catch below then
                            // logs it, and LicencaDo keeps whatever it held before.
                            licence_datum_do = DateTime.ParseExact(rez.datum_licence, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                            // If today is strictly after the fixed cutoff, the licence runs 30
                            // days past datum_licence; otherwise it runs to the cutoff itself. On
                            // the cutoff day itself, CompareTo returns 0, so the cutoff is used.
                            licence_datum_do = DateTime.Now.Date.CompareTo(DateTime.ParseExact("2023-02-01", "yyyy-MM-dd", CultureInfo.InvariantCulture)) > 0 ? licence_datum_do.AddDays(30) : DateTime.ParseExact("2023-02-01", "yyyy-MM-dd", CultureInfo.InvariantCulture);

                            // Month and day are zero-padded so the string matches the yyyy-MM-dd
                            // pattern that ImaLicencu parses. The year is not padded, which
                            // matches only for four-digit years.
                            kontrolni_datum_string = licence_datum_do.Year.ToString() + "-" + licence_datum_do.Month.ToString("00") + "-" + licence_datum_do.Day.ToString("00");

                            listaParametara[i].LicencaDo = kontrolni_datum_string;
                        }

                    }
                    catch (Exception ex) { Log.Upis_u_log(" vld red 356 " + ex.Message, "LICENCE:"); }
                }
                else if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    try
                    {
                        // A 404 on the read means no record exists for this PIB, so this branch
                        // asks the create endpoint for one and then reads the same fields from its
                        // reply.
                        client = new RestClient("https://licence-server.example/klijenti-efakture-link/api/create_with_pib.php?pib=" + listaParametara[i].PIB);

                        client.Timeout = -1;
                        request = new RestRequest(Method.GET);
                        response = null;

                        // Dodajemo do 100 ponavljanja za svaki slučaj.
                        // Ako je API zauzet, onda ponavljamo do 100 puta.
                        counter = 0;
                        // Unlike the read loop, this one stops only on 200 or after 100 attempts.
                        // The last response body is deserialized whatever its status, and any
                        // resulting exception lands in the catch.
                        do
                        {
                            response = client.Execute(request);
                            counter++;
                        } while (response.StatusCode != HttpStatusCode.OK && counter < 100);

                        rez = JsonConvert.DeserializeObject<Klijenti>(response.Content);

                        // Dodata provera licenci:
                        if (rez.licenca.CompareTo("1") == 0)
                        {

                            DateTime? datumLicence = ParseDate(rez.datum_licence);
                            DateTime? datumLicenceSync = ParseDate(rez.datum_licence_sync);

                            bool? useLicenceSync = GetLatestDate(datumLicence, datumLicenceSync);

                            // Written as == true with the arms swapped, this picks the same value
                            // as the == false form above, because GetLatestDate never returns
                            // null.
                            listaParametara[i].LicencaDo = useLicenceSync == true ? rez.datum_licence_sync : rez.datum_licence;
                        }
                        else if (rez.licenca.CompareTo("0") == 0)
                        {

                            licence_datum_do = DateTime.ParseExact(rez.datum_licence, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                            licence_datum_do = DateTime.Now.Date.CompareTo(DateTime.ParseExact("2023-02-01", "yyyy-MM-dd", CultureInfo.InvariantCulture)) > 0 ? licence_datum_do.AddDays(30) : DateTime.ParseExact("2023-02-01", "yyyy-MM-dd", CultureInfo.InvariantCulture);

                            kontrolni_datum_string = licence_datum_do.Year.ToString() + "-" + licence_datum_do.Month.ToString("00") + "-" + licence_datum_do.Day.ToString("00");

                            listaParametara[i].LicencaDo = kontrolni_datum_string;
                        }

                    }
                    catch (Exception ex) { Log.Upis_u_log(" vld red 392 " + ex.Message, "LICENCE:"); ; }
                }
                else
                {
                    try
                    {
                        // Any other final status from RestSharp is retried here with WebClient.
                        // Its errors arrive as exceptions rather than status codes.
                        rez = new Klijenti();
                        counter = 0; // Dodajemo brojač, ako je API/server zauzet onda ce probati do 100 puta.
                        string odgovor = "";
                        // Continues while the reply text is shorter than two characters. Copying a
                        // Not Found exception message into odgovor ends the loop and lets the
                        // check below recognise a missing record.
                        do
                        {
                            // A new WebClient is built for each attempt. The Timeout entry is
                            // added to the request headers and sent as an HTTP header, not applied
                            // as a client timeout.
                            WebClient files_api7 = new WebClient();
                            files_api7.Headers.Add("Timeout", "-1");
                            try
                            {
                                // ASCII decoding turns any non-ASCII byte into '?' before JSON
                                // parsing.
                                odgovor = System.Text.Encoding.ASCII.GetString(files_api7.DownloadData("https://licence-server.example/klijenti-efakture-link/api/single_read.php?pib=" + listaParametara[i].PIB));
                                rez = JsonConvert.DeserializeObject<Klijenti>(odgovor);
                            }
                            catch (Exception ex2)
                            {
                                Log.Upis_u_log(" api7: " + ex2.Message, "LICENCA:");
                                if (ex2.Message.IndexOf("Not Found") >= 0)
                                {
                                    odgovor = ex2.Message;
                                }
                            }
                            counter++;
                        } while (odgovor.Length < 2 && counter < 100);

                        // The record is accepted only if its pib contains the requested PIB.
                        // Otherwise the code falls through to the create path, which runs only if
                        // the last error was Not Found.
                        if (rez.pib.IndexOf(listaParametara[i].PIB) >= 0)
                        {
                            // Dodata provera licenci: datum_licence i datum_licence_sync
                            if (rez.licenca.CompareTo("1") == 0)
                            {
                                DateTime? datumLicence = ParseDate(rez.datum_licence);
                                DateTime? datumLicenceSync = ParseDate(rez.datum_licence_sync);

                                bool? useLicenceSync = GetLatestDate(datumLicence, datumLicenceSync);

                                listaParametara[i].LicencaDo = useLicenceSync == true ? rez.datum_licence_sync : rez.datum_licence;
                            }
                            else if (rez.licenca.CompareTo("0") == 0)
                            {

                                licence_datum_do = DateTime.ParseExact(rez.datum_licence, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                                licence_datum_do = DateTime.Now.Date.CompareTo(DateTime.ParseExact("2023-02-01", "yyyy-MM-dd", CultureInfo.InvariantCulture)) > 0 ? licence_datum_do.AddDays(30) : DateTime.ParseExact("2023-02-01", "yyyy-MM-dd", CultureInfo.InvariantCulture);

                                kontrolni_datum_string = licence_datum_do.Year.ToString() + "-" + licence_datum_do.Month.ToString("00") + "-" + licence_datum_do.Day.ToString("00");

                                listaParametara[i].LicencaDo = kontrolni_datum_string;
                            }
                        }
                        else
                        {


                            if (odgovor.IndexOf("Not Found") >= 0)
                            {
                                WebClient files_api7 = new WebClient();
                                files_api7.Headers.Add("Timeout", "-1");
                                // counter is not reset, so this loop shares the 100-attempt budget
                                // with the read loop above. It stops once the returned pib is nine
                                // characters after trimming.
                                do
                                {
                                    try
                                    {
                                        odgovor = System.Text.Encoding.ASCII.GetString(files_api7.DownloadData("https://licence-server.example/klijenti-efakture-link/api/create_with_pib.php?pib=" + listaParametara[i].PIB));
                                        rez = JsonConvert.DeserializeObject<Klijenti>(odgovor);
                                    }
                                    catch (Exception ex2)
                                    {
                                        Log.Upis_u_log(" api7: " + ex2.Message, "LICENCA:");
                                        if (ex2.Message.IndexOf("Not Found") >= 0)
                                        {
                                            odgovor = ex2.Message;
                                        }
                                    }
                                    counter++;
                                } while (rez.pib.Trim().Length != 9 && counter < 100);

                                // Dodata provera licenci: datum_licence i datum_licence_sync
                                if (rez.licenca.CompareTo("1") == 0)
                                {

                                    DateTime? datumLicence = ParseDate(rez.datum_licence);
                                    DateTime? datumLicenceSync = ParseDate(rez.datum_licence_sync);

                                    bool? useLicenceSync = GetLatestDate(datumLicence, datumLicenceSync);

                                    listaParametara[i].LicencaDo = useLicenceSync == true ? rez.datum_licence_sync : rez.datum_licence;
                                }
                                else if (rez.licenca.CompareTo("0") == 0)
                                {

                                    licence_datum_do = DateTime.ParseExact(rez.datum_licence, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                                    licence_datum_do = DateTime.Now.Date.CompareTo(DateTime.ParseExact("2023-02-01", "yyyy-MM-dd", CultureInfo.InvariantCulture)) > 0 ? licence_datum_do.AddDays(30) : DateTime.ParseExact("2023-02-01", "yyyy-MM-dd", CultureInfo.InvariantCulture);

                                    kontrolni_datum_string = licence_datum_do.Year.ToString() + "-" + licence_datum_do.Month.ToString("00") + "-" + licence_datum_do.Day.ToString("00");

                                    listaParametara[i].LicencaDo = kontrolni_datum_string;
                                }
                            }
                        }

                    }
                    catch (Exception ex) { Log.Upis_u_log(" vld red 482 " + ex.Message, "LICENCE:"); ; }
                }

                // Ovde setujemo LicencaDo na datum 1.2.2023, jer nije pribavljen od servera
                if (listaParametara[i].LicencaDo.Length < 5)
                {
                    // Any entry whose LicencaDo is still shorter than five characters, such as an
                    // empty string after every request failed, gets the fixed cutoff string.
                    listaParametara[i].LicencaDo = "2023-02-01";
                }
            }
        }

        /// <summary>
        /// Provera da li u listi parametara postoji element za proveru licence.
        /// </summary>
        /// <param name="p">Tekuci element u petlji.</param>
        internal static bool ImaLicencu(Parametri p)
        {
            // An entry matches when p.PIB, trimmed, starts with the entry's trimmed PIB (IndexOf
            // == 0) and p.Okruzenje contains PRODUKCIJA. Any other environment always yields
            // false. A later match can set the flag to true but never back to false.
            bool licence_check = false;
            for (int i = 0; i < Class1.ListaOtpParametara.Count; i++)
            {
                if (p.PIB.Trim().IndexOf(Class1.ListaOtpParametara[i].PIB.Trim()) == 0 && p.Okruzenje.IndexOf("PRODUKCIJA") >= 0)
                {
                    // ParseExact gives midnight at the start of that day. For example, if
                    // LicencaDo equals today's date, Now is already past midnight, Compare returns
                    // a positive value, and the check fails for that entry.
                    DateTime licence_datum_do_pib = DateTime.ParseExact(Class1.ListaOtpParametara[i].LicencaDo, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                    if (DateTime.Compare(DateTime.Now, licence_datum_do_pib) <= 0)
                    {
                        licence_check = true;
                    }
                }
            }
            return licence_check;
        }

        /// <summary>
        /// Returns true only when both dates are present and syncDate is strictly later. Every
        /// other case returns false, so it never returns null despite the nullable return type.
        /// </summary>
        private static bool? GetLatestDate(DateTime? licenceDate, DateTime? syncDate)
        {
            if (licenceDate != null && syncDate != null)
            {
                return syncDate > licenceDate;
            }
            return false;
        }

        /// <summary>
        /// Returns null for null, empty or whitespace input, or for text not exactly in yyyy-MM-dd.
        /// With DateTimeStyles.None, leading or trailing spaces also fail.
        /// </summary>
        private static DateTime? ParseDate(string dateStr)
        {
            if (string.IsNullOrWhiteSpace(dateStr))
            {
                return null;
            }

            if (DateTime.TryParseExact(dateStr, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
            {
                return result;
            }
            return null;
        }

    }
}
