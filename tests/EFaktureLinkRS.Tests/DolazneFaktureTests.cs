using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace EFaktureLinkRS.Tests
{
    [Collection("Radni")]
    public class DolazneFaktureTests
    {
        private readonly Radni radni;

        public DolazneFaktureTests(Radni radni)
        {
            this.radni = radni;
        }

        [Fact]
        public void Sync_of_a_date_range_archives_the_buyers_invoices_and_their_pdf()
        {
            radni.Posalji("df-1.txt", radni.Primer("faktura.txt").Replace("F-2026-001", "DF-1"));
            radni.Posalji("df-2.txt", radni.Primer("faktura.txt").Replace("F-2026-001", "DF-2").Replace("PDF1; ;", "PDF1; ..\\primeri\\prilog.pdf; prilog"));
            radni.CekajOut("df-1", "BROJ FAKTURE: DF-1");
            radni.CekajOut("df-2", "BROJ FAKTURE: DF-2");

            // The screen is made on the window thread; the sync runs beside it, as in the screen's BackgroundWorker.
            DolazneFakture ekran = radni.NaEkranu(() => new DolazneFakture());
            typeof(DolazneFakture).GetMethod("ProveraParallelDolazneFakture", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(ekran, new object[] { DateTime.Today.AddDays(-1), DateTime.Today, "202020202" });
            radni.NaEkranu(() => { ekran.Dispose(); return true; });

            string ulazni = radni.Putanja("arhiva", "ulazni", "202020202");
            string[] xml = Directory.GetFiles(Path.Combine(ulazni, "xml"), "*.xml").Select(Path.GetFileName).ToArray();
            Assert.Contains(xml, f => f.StartsWith("DF-1___"));
            Assert.Contains(xml, f => f.StartsWith("DF-2___"));
            Assert.Contains(Directory.GetFiles(Path.Combine(ulazni, "pdf"), "*.pdf"), f => Path.GetFileName(f).Contains("DF-2___prilog-0"));
            Assert.Contains("STATUS: OK", File.ReadAllText(radni.Putanja("prihvat", "infoOPristiglimFakturama-upit-" + DateTime.Now.Year + "-" + DateTime.Now.Month + ".txt")));
        }
    }
}
