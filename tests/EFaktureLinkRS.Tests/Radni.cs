using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace EFaktureLinkRS.Tests
{
    [CollectionDefinition("Radni")]
    public class RadniKolekcija : ICollectionFixture<Radni>
    {
    }

    /// <summary>
    /// A working folder in the temp directory, laid out like the repository's radni/ (parametri, primeri
    /// and bin as the working directory), started the way Program.Main starts it: GlavniMeni.Pokretanje,
    /// then the main window running its message loop on its own thread, whose FileInputMonitor watches
    /// ..\slanje. Tests drop input files there and read the .out reports, against the stand-in server
    /// that tests/run.sh starts.
    /// </summary>
    public class Radni : IDisposable
    {
        public string Koren { get; }
        internal GlavniMeni Meni { get; private set; }
        private Tuple<string, string> otpremnica;

        public Radni()
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(repo, "radni", "parametri")))
            {
                repo = Path.GetDirectoryName(repo);
            }
            Koren = Path.Combine(Path.GetTempPath(), "efakture-link-rs-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            foreach (string folder in new[] { "parametri", "primeri" })
            {
                Directory.CreateDirectory(Path.Combine(Koren, folder));
                foreach (string fajl in Directory.GetFiles(Path.Combine(repo, "radni", folder)))
                {
                    File.Copy(fajl, Path.Combine(Koren, folder, Path.GetFileName(fajl)));
                }
            }
            Directory.CreateDirectory(Path.Combine(Koren, "bin"));
            Directory.SetCurrentDirectory(Path.Combine(Koren, "bin"));
            GlavniMeni.Pokretanje();
            using (ManualResetEventSlim otvoren = new ManualResetEventSlim())
            {
                Thread ui = new Thread(() =>
                {
                    Meni = new GlavniMeni();
                    Meni.Shown += (s, e) => otvoren.Set();
                    Application.Run(Meni);
                }) { IsBackground = true };
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                otvoren.Wait();
            }
        }

        // Runs on the main window's thread, as the window's own event handlers do
        internal T NaEkranu<T>(Func<T> posao) => (T)Meni.Invoke(posao);

        public string Putanja(params string[] delovi) => Path.Combine(new[] { Koren }.Concat(delovi).ToArray());

        public string Primer(string ime) => File.ReadAllText(Putanja("primeri", ime));

        // Drops an input file into ..\slanje, as the ERP does
        public void Posalji(string ime, string sadrzaj) => File.WriteAllText(Putanja("slanje", ime), sadrzaj);

        // Waits for a report ..\slanje\out\<ime>.out (or one it was rotated to) that contains the text
        public string CekajOut(string ime, string sadrzi, int sekundi = 60)
        {
            DateTime kraj = DateTime.Now.AddSeconds(sekundi);
            while (DateTime.Now < kraj)
            {
                foreach (string fajl in Directory.GetFiles(Putanja("slanje", "out"), ime + "*.out"))
                {
                    try
                    {
                        string tekst = File.ReadAllText(fajl);
                        Thread.Sleep(200);
                        if (tekst.Contains(sadrzi) && tekst == File.ReadAllText(fajl))
                        {
                            return tekst;
                        }
                    }
                    catch (IOException)
                    {
                    }
                }
                Thread.Sleep(300);
            }
            string nadjeno = string.Join("\n", Directory.GetFiles(Putanja("slanje", "out"), ime + "*.out").Select(File.ReadAllText));
            throw new Xunit.Sdk.XunitException($"No report {ime}.out containing '{sadrzi}' in {sekundi} s. Found:\n{nadjeno}");
        }

        public static string Polje(string izvestaj, string kljuc)
        {
            string linija = izvestaj.Split('\n').First(l => l.StartsWith(kljuc + ":"));
            return linija.Substring(kljuc.Length + 1).Trim();
        }

        // A despatch advice from the DEMO seller to the DEMO buyer, sent once by the .otp job: (eOtpId, document number)
        public Tuple<string, string> PoslataOtpremnica()
        {
            if (otpremnica == null)
            {
                string broj = "OTP-T-" + Guid.NewGuid().ToString("N").Substring(0, 6);
                Posalji("lanac.otp", Primer("otpremnica.otp").Replace("OTP-2026-100", broj).Replace("2026-12-18", DateTime.Today.ToString("yyyy-MM-dd")));
                otpremnica = Tuple.Create(Polje(CekajOut("lanac", "EOTP_ID"), "EOTP_ID"), broj);
            }
            return otpremnica;
        }

        public void Dispose()
        {
            Meni.Invoke(new Action(Meni.Close));
        }
    }
}
