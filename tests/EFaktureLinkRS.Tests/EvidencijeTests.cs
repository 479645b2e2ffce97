/*
 * Sends three kinds of VAT record files and one broken PEP file. A record file has to be posted
 * and archived, and the broken file has to yield an error report that names the problem.
 */
using System.IO;
using Xunit;

namespace EFaktureLinkRS.Tests
{
    [Collection("Radni")]
    public class EvidencijeTests
    {
        private readonly Radni radni;

        public EvidencijeTests(Radni radni)
        {
            this.radni = radni;
        }

        /// <summary>
        /// Each row gives the sample file, the archive subfolder named after its extension, and a
        /// piece of text expected in the report.
        /// </summary>
        [Theory]
        [InlineData("evidencija.pep", "pep", "STATUS EVIDENCIJE: Recorded")]
        [InlineData("zbirna.zep", "zep", "\"BaseAmount20\":5000.00")]
        [InlineData("prethodni.epp", "epp", "\"TaxId\":\"101010101\"")]
        public void Vat_record_is_posted_to_SEF_and_archived(string primer, string vrsta, string odgovor)
        {
            radni.Posalji("t-" + primer, radni.Primer(primer));

            // The report is looked up without the extension: "t-evidencija.pep" is reported as
            // "t-evidencija".
            string izvestaj = radni.CekajOut("t-" + Path.GetFileNameWithoutExtension(primer), "STATUS:");
            Assert.Contains("STATUS: OK", izvestaj);
            Assert.Contains(odgovor, izvestaj);
            // The pattern requires the ID to start with a digit from 1 to 9, so an ID of 0 fails.
            Assert.Matches("ID EVIDENCIJE: [1-9]", izvestaj);
            Assert.True(File.Exists(radni.Putanja("arhiva", "izlazni", "101010101", vrsta, "t-" + Path.GetFileNameWithoutExtension(primer) + "-odgovor.json")));
        }

        [Fact]
        public void Pep_with_broken_json_gives_an_error_report()
        {
            // The JSON stops after "VatPeriod":, so it cannot be parsed.
            radni.Posalji("pokvaren.pep", "PIB; 101010101\n{ \"Year\": 2026, \"VatPeriod\": ");

            Assert.Contains("Neispravan PEP fajl", radni.CekajOut("pokvaren", "STATUS: ERROR"));
        }
    }
}
