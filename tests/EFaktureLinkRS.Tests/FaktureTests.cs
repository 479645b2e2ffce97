/*
 * Sends text-format invoices made from the sample invoice by string replacement, then checks the
 * report and the archived XML. The tests cover an advance with an attached PDF, which is also
 * followed by an automatically generated delivery note, the mapping of local units to unit codes,
 * and a missing buyer, which makes both the invoice and the delivery-note steps fail.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace EFaktureLinkRS.Tests
{
    [Collection("Radni")]
    public class FaktureTests
    {
        private readonly Radni radni;

        public FaktureTests(Radni radni)
        {
            this.radni = radni;
        }

        [Fact]
        public void Txt_invoice_with_advance_and_pdf_is_sent_to_SEF_and_gets_a_delivery_note()
        {
            // In the AVANS line, 1000.00 is the base, 20 the rate and 200.00 the tax, so 1000.00 +
            // 200.00 gives the 1200.00 expected as PrepaidAmount. The PDF1 line's third field,
            // "racun", becomes filename "racun.pdf".
            string faktura = radni.Primer("faktura.txt").Replace("F-2026-001", "F-T-1")
                .Replace("PDF1; ;", "AVANS; AV-7; 2026-12-01; 1200.00; 20; 200.00; 1000.00; S; \nPDF1; ..\\primeri\\prilog.pdf; racun");
            radni.Posalji("t-faktura.txt", faktura);

            string izvestaj = radni.CekajOut("t-faktura", "BROJ FAKTURE: F-T-1");
            Assert.Contains("STATUS: OK", izvestaj);
            Assert.Matches("SALES INVOICE ID: [1-9]", izvestaj);
            string xml = File.ReadAllText(radni.Putanja("arhiva", "izlazni", "101010101", "xml", "F-T-1.xml"));
            Assert.Contains("<cbc:PrepaidAmount currencyID=\"RSD\">1200.00</cbc:PrepaidAmount>", xml);
            Assert.Contains("<cbc:PayableAmount currencyID=\"RSD\">1750.00</cbc:PayableAmount>", xml);
            Assert.Contains("mimeCode=\"application/pdf\" filename=\"racun.pdf\">JVBER", xml);
            // The delivery note built from the invoice reports under the same name, so this second
            // wait picks up its status.
            Assert.Contains("EOTP_ID:", radni.CekajOut("t-faktura", "STATUS OTP: Sent"));
        }

        [Fact]
        public void Txt_invoice_units_without_a_code_are_taken_from_the_local_unit()
        {
            // "M" is the month (MTR is "m"); a unit no pattern names, such as an international code, stays as given
            string faktura = radni.Primer("faktura.txt").Replace("F-2026-001", "F-T-3")
                .Replace("10; kom; H87;", "10; M; ;").Replace("5; kom; H87;", "5; XBX; ;");
            radni.Posalji("jedinice.txt", faktura);

            Assert.Contains("STATUS: OK", radni.CekajOut("jedinice", "BROJ FAKTURE: F-T-3"));
            string xml = File.ReadAllText(radni.Putanja("arhiva", "izlazni", "101010101", "xml", "F-T-3.xml"));
            // The local unit "M" is turned into the code MON, while XBX, which no pattern matches,
            // passes through unchanged.
            Assert.Contains("<cbc:InvoicedQuantity unitCode=\"MON\">10</cbc:InvoicedQuantity>", xml);
            Assert.Contains("<cbc:InvoicedQuantity unitCode=\"XBX\">5</cbc:InvoicedQuantity>", xml);
        }

        [Fact]
        public void Txt_invoice_without_buyer_reports_the_SEF_error_and_the_delivery_note_error()
        {
            // Drops every line that starts with "KUPAC;", which leaves the invoice with no buyer.
            string faktura = string.Join("\n", radni.Primer("faktura.txt").Split('\n').Where(l => !l.StartsWith("KUPAC;"))).Replace("F-2026-001", "F-T-2");
            radni.Posalji("bez-kupca.txt", faktura);

            Assert.Contains("AccountingCustomerParty", radni.CekajOut("bez-kupca", "STATUS: BadRequest"));
            Assert.Contains("KUPAC", radni.CekajOut("bez-kupca", "VRSTA_ZAHTEVA: GENERISANJE_OTP_IZ_FAKTURE"));
            // Since generating the delivery note failed, no .otp file for this invoice may be left
            // in the send folder.
            Assert.False(File.Exists(radni.Putanja("slanje", "bez-kupca.otp")));
        }
    }
}
