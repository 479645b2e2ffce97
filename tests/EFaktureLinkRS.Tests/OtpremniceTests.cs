/*
 * Sends .otp delivery notes to eOtpremnica. The test checks the quantity, item and licence plate
 * written into the archived XML. It also checks that a note with an empty carrier gets the
 * validation messages, while a valid note sent just before it keeps its own clean status.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace EFaktureLinkRS.Tests
{
    [Collection("Radni")]
    public class OtpremniceTests
    {
        private readonly Radni radni;

        public OtpremniceTests(Radni radni)
        {
            this.radni = radni;
        }

        [Fact]
        public void Otp_file_is_sent_to_eOtpremnica_as_a_despatch_advice()
        {
            radni.Posalji("t-otpremnica.otp", radni.Primer("otpremnica.otp").Replace("OTP-2026-100", "OTP-T-1"));

            string izvestaj = radni.CekajOut("t-otpremnica", "EOTP_ID:");
            Assert.Contains("STATUS OTP: Sent", izvestaj);
            string xml = File.ReadAllText(radni.Putanja("arhiva", "izlazni", "101010101", "xml", "otp", "t-otpremnica.xml"));
            Assert.Contains("<cbc:DeliveredQuantity unitCode=\"KGM\">2.5</cbc:DeliveredQuantity>", xml);
            Assert.Contains("<cbc:Value>KAFA</cbc:Value>", xml);
            Assert.Contains("<cbc:LicensePlateID>BG1234AB</cbc:LicensePlateID>", xml);
        }

        [Fact]
        public void Otp_file_without_carrier_reports_the_business_message()
        {
            string otp = radni.Primer("otpremnica.otp").Replace("OTP-2026-100", "OTP-T-2");
            // Keeps everything before "PREVOZNIK; P1" and everything from "KONTAKT PREVOZNIKA" on,
            // putting an empty "PREVOZNIK;" line in between. This removes the carrier's details.
            otp = otp.Substring(0, otp.IndexOf("PREVOZNIK; P1")) + "PREVOZNIK;\n" + otp.Substring(otp.IndexOf("KONTAKT PREVOZNIKA"));
            // A good one sent just before: each report shows its own document's status, not the day's latest
            radni.Posalji("pre-neispravne.otp", radni.Primer("otpremnica.otp").Replace("OTP-2026-100", "OTP-T-3"));
            // Leaves 1.2 s between the two sends, so the valid note is clearly the earlier of the
            // two.
            Thread.Sleep(1200);
            radni.Posalji("bez-prevoznika.otp", otp);

            string izvestaj = radni.CekajOut("bez-prevoznika", "Validation Messages:");
            Assert.Contains("[Error] CarrierParty", izvestaj);
            Assert.Contains("DespatchAdviceFailed", izvestaj);
            string ispravna = radni.CekajOut("pre-neispravne", "STATUS OTP:");
            Assert.Contains("STATUS OTP: Sent", ispravna);
            // The faulty note's messages must not show up in the valid note's report.
            Assert.DoesNotContain("Validation Messages:", ispravna);
        }
    }
}
