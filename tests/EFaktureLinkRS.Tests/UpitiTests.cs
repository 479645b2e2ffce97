/*
 * Sends a sales invoice through the shared working folder, reads its SALES INVOICE ID from the
 * report, then asks by .in query files for that invoice's status and for today's changes, and
 * checks that a badly formatted date comes back as an ERROR report.
 */
using System;
using Xunit;

namespace EFaktureLinkRS.Tests
{
    /// <summary>
    /// Shares the single Radni fixture, one window and one folder, with the other tests of this
    /// collection.
    /// </summary>
    [Collection("Radni")]
    public class UpitiTests
    {
        private readonly Radni radni;

        public UpitiTests(Radni radni)
        {
            this.radni = radni;
        }

        [Fact]
        public void In_queries_report_the_sales_invoice_status_and_the_buyers_changes()
        {
            radni.Posalji("upit-faktura.txt", radni.Primer("faktura.txt").Replace("F-2026-001", "F-T-3"));
            // The status query below needs this id, so it must wait for this report first.
            string sefId = Radni.Polje(radni.CekajOut("upit-faktura", "BROJ FAKTURE: F-T-3"), "SALES INVOICE ID");

            radni.Posalji("status.in", "{ \"PIB\": \"101010101\", \"VrstaZahteva\": \"STATUS\", \"BrojDocumenta\": \"" + sefId + "\" }");
            Assert.Contains("STATUS FAKTURE: Sent", radni.CekajOut("status", "BROJ FAKTURE: F-T-3"));

            // Uses today's date, the day the invoice above was sent.
            radni.Posalji("promene.in", "{ \"PIB\": \"202020202\", \"VrstaZahteva\": \"PROMENE\", \"Datum\": \"" + DateTime.Today.ToString("yyyy-MM-dd") + "\" }");
            Assert.Contains("STATUS: New", radni.CekajOut("promene", "Invoice F-T-3 received"));
        }

        [Fact]
        public void In_query_with_a_wrong_date_format_reports_it()
        {
            // Dotted day-first date instead of the yyyy-MM-dd used above.
            radni.Posalji("los-datum.in", "{ \"PIB\": \"202020202\", \"VrstaZahteva\": \"PROMENE\", \"Datum\": \"18.12.2026\" }");

            Assert.Contains("Nepravilni format datuma: '18.12.2026'", radni.CekajOut("los-datum", "STATUS: ERROR"));
        }
    }
}
