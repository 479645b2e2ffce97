/*
 * Sends JSON command files for despatch advices and checks the reports they produce. Each test
 * reuses the despatch advice that the fixture's PoslataOtpremnica has already sent: Item1 is its
 * eOtpId and Item2 its document number. The supplier 101010101 asks for status and starts
 * transport, and the customer 202020202 syncs incoming advices and creates the receipt advice.
 */
using System;
using System.IO;
using Xunit;

namespace EFaktureLinkRS.Tests
{
    [Collection("Radni")]
    public class EOtpremnicaUpitiTests
    {
        private readonly Radni radni;

        public EOtpremnicaUpitiTests(Radni radni)
        {
            this.radni = radni;
        }

        /// <summary>
        /// Builds the command by plain concatenation, with no escaping. For example,
        /// Komanda("101010101", "STATUS", "\"eOtpId\": \"X\"") gives { "PIB": "101010101",
        /// "VrstaZahteva": "STATUS", "eOtpId": "X" }.
        /// </summary>
        private static string Komanda(string pib, string vrsta, string polja)
        {
            return "{ \"PIB\": \"" + pib + "\", \"VrstaZahteva\": \"" + vrsta + "\", " + polja + " }";
        }

        [Fact]
        public void Status_reports_the_suppliers_despatch_advice()
        {
            string eOtpId = radni.PoslataOtpremnica().Item1;

            radni.Posalji("ino-status.ino", Komanda("101010101", "STATUS", "\"eOtpId\": \"" + eOtpId + "\""));

            string izvestaj = radni.CekajOut("ino-status", "STATUS OTP:");
            Assert.Contains("EOTP_ID: " + eOtpId, izvestaj);
            Assert.Contains("PORUKA: OK{\"EOtpId\":\"" + eOtpId + "\"}", izvestaj);
        }

        [Fact]
        public void Incoming_sync_saves_the_customers_despatch_advices()
        {
            string eOtpId = radni.PoslataOtpremnica().Item1;
            string danas = DateTime.Today.ToString("yyyy-MM-dd");

            // DateFrom and DateTo are both today, so the sync covers only the advice that the
            // fixture sent today.
            radni.Posalji("ino-sync.ino", Komanda("202020202", "OD_DO_ULAZNE_PRIJEMNICE", "\"DateFrom\": \"" + danas + "\", \"DateTo\": \"" + danas + "\""));

            Assert.Contains("STATUS: OK", radni.CekajOut("ino-sync", "POTPUNI ODGOVOR"));
            // The archived XML is named by eOtpId, while its cbc:ID holds the supplier's own
            // document number.
            Assert.Contains("<cbc:ID>" + radni.PoslataOtpremnica().Item2 + "</cbc:ID>", File.ReadAllText(radni.Putanja("arhiva", "ulazni", "202020202", "xml", "otp", eOtpId + ".xml")));
            Assert.True(File.Exists(radni.Putanja("arhiva", "ulazni", "202020202", "pdf", "otp", eOtpId + ".pdf")));
        }

        [Fact]
        public void Receipt_advice_is_created_sent_and_marks_the_despatch_advice_delivered()
        {
            string eOtpId = radni.PoslataOtpremnica().Item1;

            // The receipt is created under the customer's PIB. The status check that follows runs
            // under the supplier's PIB and must then show Delivered.
            radni.Posalji("ino-prijemnica.ino", Komanda("202020202", "KREIRAJ_PRIJEMNICU", "\"eOtpId\": \"" + eOtpId + "\""));
            string izvestaj = radni.CekajOut("ino-prijemnica", "SEND_SUCCESS:");

            Assert.Contains("STATUS: OK", izvestaj);
            Assert.Contains("RECEIPT_ADVICE_ID: PRI-T-", izvestaj);
            radni.Posalji("ino-isporuceno.ino", Komanda("101010101", "STATUS", "\"eOtpId\": \"" + eOtpId + "\""));
            Assert.Contains("STATUS OTP: Delivered", radni.CekajOut("ino-isporuceno", "STATUS OTP:"));
        }

        [Fact]
        public void Transport_start_with_a_signed_pdf_is_accepted()
        {
            string broj = radni.PoslataOtpremnica().Item2;

            // In C# the path text "..\\\\primeri" becomes ..\\primeri in the JSON, and that JSON
            // string decodes to ..\primeri.
            radni.Posalji("ino-transport.ino", Komanda("101010101", "POCETAK_TRANSPORTA", "\"BrojDocumenta\": \"" + broj + "\", \"Datum\": \""
                + DateTime.Today.ToString("yyyy-MM-dd") + "\", \"Komentar\": \"Vozilo krenulo\", \"pdf1\": \"..\\\\primeri\\\\prilog.pdf\""));

            // This report is waited for by the document number, not by the name of the command
            // file.
            Assert.Contains("ApplicationResponseSucceeded", radni.CekajOut(broj, "VRSTA ZAHTEVA: APPLICATION_RESPONSE"));
        }

        [Fact]
        public void Status_without_eOtpId_gives_an_error_report()
        {
            // The fields contain only an empty Komentar, so the required eOtpId is missing.
            radni.Posalji("ino-bez-id.ino", Komanda("101010101", "STATUS", "\"Komentar\": \"\""));

            Assert.Contains("Nedostaje polje eOtpId", radni.CekajOut("ino-bez-id", "STATUS: ERROR"));
        }
    }
}
