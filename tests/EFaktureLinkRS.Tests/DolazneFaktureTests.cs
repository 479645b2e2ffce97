/*
 * Covers the incoming-invoice screen from start to finish. The test first has the supplier send
 * two invoices, then drives the window through the shared Radni fixture, taking every control read
 * or write onto the window thread with NaEkranu. It cancels the period and PIB dialog once to show
 * that this leaves the screen unchanged, then confirms the dialog for today and the buyer's PIB.
 * It waits for the grid rows and the closing message, and finally checks the buyer's XML and PDF
 * archive and the monthly query file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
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
        public void Sync_from_the_screen_archives_the_buyers_invoices_and_their_pdf_and_lists_them_in_the_grid()
        {
            radni.Posalji("df-1.txt", radni.Primer("faktura.txt").Replace("F-2026-001", "DF-1"));
            // Replacing the empty "PDF1; ;" line attaches the sample PDF under the name "prilog"
            // to DF-2 only, which is why only DF-2 is expected to have a "DF-2___prilog-0" PDF in
            // the buyer's archive.
            radni.Posalji("df-2.txt", radni.Primer("faktura.txt").Replace("F-2026-001", "DF-2").Replace("PDF1; ;", "PDF1; ..\\primeri\\prilog.pdf; prilog"));
            // Both supplier reports must exist before the screen opens, so that the buyer's sync
            // has the two invoices to find.
            radni.CekajOut("df-1", "BROJ FAKTURE: DF-1");
            radni.CekajOut("df-2", "BROJ FAKTURE: DF-2");

            // The main window's "Dolazne fakture" button opens the screen; the screen's own button asks for the period and PIB
            radni.NaEkranu(() => { ((Button)radni.Meni.Controls.Cast<Control>().First(c => c.Text == "Dolazne fakture")).PerformClick(); return true; });
            // Cekaj retries the lookup, because the click above only queues the form's opening.
            DolazneFakture ekran = Cekaj(() => Application.OpenForms.OfType<DolazneFakture>().FirstOrDefault(), "the incoming-invoice screen");
            Button dugme = (Button)ekran.Controls["DolFaktButton"];
            string pocetnaPoruka = radni.NaEkranu(() => ekran.Controls["label1"].Text);
            // Cancel in the period dialog starts no sync
            ekran.BeginInvoke(new Action(dugme.PerformClick));
            SinhronizacijaOdDo odustao = Cekaj(() => Application.OpenForms.OfType<SinhronizacijaOdDo>().FirstOrDefault(f => f.Visible), "the period and PIB dialog");
            // Setting DialogResult on a modal form closes it, just as the Cancel button would.
            radni.NaEkranu(() => odustao.DialogResult = DialogResult.Cancel);
            // The label keeps its opening text and the button stays enabled, which shows that
            // cancelling started no sync.
            Assert.Equal(pocetnaPoruka, radni.NaEkranu(() => ekran.Controls["label1"].Text));
            Assert.True(radni.NaEkranu(() => dugme.Enabled));

            ekran.BeginInvoke(new Action(dugme.PerformClick));
            SinhronizacijaOdDo dijalog = Cekaj(() => Application.OpenForms.OfType<SinhronizacijaOdDo>().FirstOrDefault(f => f.Visible), "the period and PIB dialog");
            radni.NaEkranu(() =>
            {
                dijalog.startDate.Value = DateTime.Today;
                dijalog.endDate.Value = DateTime.Today;
                // SelectedItem is given the string itself, so it must match an item of the combo.
                // 202020202 is the buyer on both sample invoices.
                dijalog.comboPIB.SelectedItem = "202020202";
                dijalog.DialogResult = DialogResult.OK;
                return true;
            });

            DataGridView grid = (DataGridView)ekran.Controls["dataGridView1"];
            Cekaj(() =>
            {
                // Column 1 holds each document's display name, for example "DF-1 (101010101 ->
                // 202020202)", made of the number, the seller and the buyer.
                string[] imena = grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value as string).ToArray();
                // The lambda returns null until both rows are present, so Cekaj keeps polling
                // while the grid is still filling.
                return imena.Any(i => i == "DF-1 (101010101 -> 202020202)") && imena.Any(i => i == "DF-2 (101010101 -> 202020202)") ? imena : null;
            }, "the grid listing DF-1 and DF-2");
            // Only text that starts with "Sinhronizacija z" counts, so the progress messages shown
            // during the sync are skipped; the full final text is then compared exactly.
            Assert.Equal("Sinhronizacija završena. Monitoring...", Cekaj(() => ekran.Controls["label1"].Text.StartsWith("Sinhronizacija z") ? ekran.Controls["label1"].Text : null, "the end of the sync"));
            radni.NaEkranu(() => { ekran.Close(); return true; });

            string ulazni = radni.Putanja("arhiva", "ulazni", "202020202");
            string[] xml = Directory.GetFiles(Path.Combine(ulazni, "xml"), "*.xml").Select(Path.GetFileName).ToArray();
            Assert.Contains(xml, f => f.StartsWith("DF-1___"));
            Assert.Contains(xml, f => f.StartsWith("DF-2___"));
            Assert.Contains(Directory.GetFiles(Path.Combine(ulazni, "pdf"), "*.pdf"), f => Path.GetFileName(f).Contains("DF-2___prilog-0"));
            // The month is not zero-padded, so in March 2026 the expected file is
            // "infoOPristiglimFakturama-upit-2026-3.txt".
            Assert.Contains("STATUS: OK", File.ReadAllText(radni.Putanja("prihvat", "infoOPristiglimFakturama-upit-" + DateTime.Now.Year + "-" + DateTime.Now.Month + ".txt")));
        }

        // Polls on the window thread until the value is there; else closes the open boxes (an error box among them) and fails with their text
        private T Cekaj<T>(Func<T> vrednost, string opis) where T : class
        {
            // The deadline is 90 s with a 300 ms pause between tries, which allows about 300 polls
            // at most, fewer when each call takes time.
            DateTime kraj = DateTime.Now.AddSeconds(90);
            while (DateTime.Now < kraj)
            {
                T nadjeno = radni.NaEkranu(vrednost);
                if (nadjeno != null)
                {
                    return nadjeno;
                }
                Thread.Sleep(300);
            }
            // Every form except the main window is collected, so that an error box left open by
            // the program ends up in the failure message.
            Form[] otvoreni = radni.NaEkranu(() => Application.OpenForms.Cast<Form>().Where(f => f != radni.Meni).ToArray());
            string tekst = string.Join(" | ", otvoreni.Select(f => f.Text + ": " + string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text))));
            foreach (Form f in otvoreni)
            {
                // Each form is closed with BeginInvoke, so that a form running modally cannot
                // block the test thread before the exception is thrown.
                f.BeginInvoke(new Action(f.Close));
            }
            throw new Xunit.Sdk.XunitException($"Waited 90 s for {opis}. Open windows: {tekst}");
        }
    }
}
