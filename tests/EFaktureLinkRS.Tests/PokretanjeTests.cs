/*
 * Checks the program's start-up and its shared helpers. It checks that settings load per PIB, that
 * a refused licence blocks both invoices and delivery notes for the production firm, that the
 * users file is encrypted with the key file and read back, and that the zip helpers work.
 * GlavniMeni.Pokretanje is run again after the parameters file is edited, so the reload uses the
 * edited text.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EFakture_Link_RS;
using Xunit;

namespace EFaktureLinkRS.Tests
{
    [Collection("Radni")]
    public class PokretanjeTests
    {
        private readonly Radni radni;

        public PokretanjeTests(Radni radni)
        {
            this.radni = radni;
        }

        [Fact]
        public void Start_loads_settings_and_routes_a_dropped_file()
        {
            // The PIBs must come out in exactly this order.
            Assert.Equal(new[] { "101010101", "202020202", "303030303" }, Class1.ListaParametara.Select(p => p.PIB));
            Assert.Equal("PRODUKCIJA", Class1.Okruzenje("303030303"));
            Assert.Equal(3, Class1.ListaOtpParametara.Count);
            Assert.True(Directory.Exists(radni.Putanja("slanje", "out")) && Directory.Exists(radni.Putanja("arhiva", "ulazni")));

            radni.Posalji("start.pep", radni.Primer("evidencija.pep"));
            Assert.Contains("VRSTA ZAHTEVA: PEP", radni.CekajOut("start", "STATUS:"));
        }

        [Fact]
        public void Production_firm_is_refused_after_the_licence_server_refuses()
        {
            // A date written into LICENCA_DO must not make a licence valid: the start takes it from the server.
            string parametri = radni.Putanja("parametri", "parametri.txt");
            // Writes a far-off date into the LICENCA_DO field of the 303030303 line, then starts
            // the program again.
            File.WriteAllText(parametri, File.ReadAllText(parametri).Replace("; ; PRODUKCIJA", "; 2099-12-31; PRODUKCIJA"));
            GlavniMeni.Pokretanje();
            // The loaded licence date is 2023-02-01 rather than 2099-12-31, which shows that
            // start-up replaced the file's date.
            Assert.Equal("2023-02-01", Class1.ListaParametara.Single(p => p.PIB == "303030303").LicencaDo);

            radni.Posalji("licenca.txt", radni.Primer("faktura.txt").Replace("101010101", "303030303").Replace("F-2026-001", "F-LIC-1"));
            Assert.Contains("Licenca je istekla", radni.CekajOut("licenca", "STATUS: ERROR"));
            radni.Posalji("licenca-otp.otp", radni.Primer("otpremnica.otp").Replace("101010101", "303030303").Replace("OTP-2026-100", "OTP-LIC-1"));
            Assert.Contains("Licenca je istekla", radni.CekajOut("licenca-otp", "STATUS: ERROR"));
            // Neither refused document may create an output archive for 303030303.
            Assert.False(Directory.Exists(radni.Putanja("arhiva", "izlazni", "303030303")));
        }

        [Fact]
        public void Users_file_is_written_encrypted_and_read_back()
        {
            // Writes a 120-character key in which character i is 'A' + (i * 7 % 26). For example,
            // i = 1 gives 'H' and i = 4 gives 28 % 26 = 2, which is 'C'.
            File.WriteAllText(radni.Putanja("kljuc", "kljuc.key"), string.Concat(Enumerable.Range(0, 120).Select(i => (char)('A' + i * 7 % 26))) + "\n");

            Log.Zapisi_korisnike("marko\nlozinka1\njelena\nlozinka2", "test");

            // No readable glfmu32.dll may be left behind; only the .dl_ file is kept, and a user
            // name must not appear in it as plain text.
            Assert.False(File.Exists(radni.Putanja("admin", "glfmu32.dll")));
            Assert.DoesNotContain("jelena", File.ReadAllText(radni.Putanja("admin", "glfmu32.dl_")));
            string[] linije = Log.Citanje_korisnika("test");
            // Users and passwords alternate line by line, so user "2" is jelena, the second name
            // in the list.
            Assert.Equal("jelena", Log.Koji_je_korisnik("2", linije));
            Assert.False(File.Exists(radni.Putanja("admin", "glfmu32.dll")));

            // A damaged key file leaves the users file as it is
            byte[] sifrovano = File.ReadAllBytes(radni.Putanja("admin", "glfmu32.dl_"));
            // A 6-character key replaces the 120-character one. After a write with this key, the
            // encrypted file must still have exactly the same bytes as before.
            File.WriteAllText(radni.Putanja("kljuc", "kljuc.key"), "KRATAK\n");
            Log.Zapisi_korisnike("novi\nlozinka3", "test");
            Assert.Equal(sifrovano, File.ReadAllBytes(radni.Putanja("admin", "glfmu32.dl_")));
            Assert.False(File.Exists(radni.Putanja("admin", "glfmu32.dll")));
        }

        [Fact]
        public async Task Zip_helpers_zip_and_unzip_a_folder()
        {
            string izvor = radni.Putanja("zip", "izvor");
            Directory.CreateDirectory(Path.Combine(izvor, "pod"));
            File.WriteAllText(Path.Combine(izvor, "pod", "a.txt"), "sadrzaj");
            string zip = radni.Putanja("zip", "arhiva.zip");

            // Both helpers return a result with success and error, and the asserts below print
            // error's message when a step fails.
            var zipovano = await ZipHelpers.CreateEntryFromAnyAsync(izvor, zip);
            var raspakovano = ZipHelpers.Unzip(zip, radni.Putanja("zip", "cilj"));
            // Again into the target that holds the files; a folder of the working directory named like the zip stays
            Directory.CreateDirectory("arhiva");
            // Unzipping again into a target that already holds the files must still succeed.
            var ponovo = ZipHelpers.Unzip(zip, radni.Putanja("zip", "cilj"));

            Assert.True(zipovano.success, zipovano.error?.Message);
            Assert.True(raspakovano.success, raspakovano.error?.Message);
            Assert.True(ponovo.success, ponovo.error?.Message);
            Assert.True(Directory.Exists("arhiva"));
            Assert.Equal("sadrzaj", File.ReadAllText(radni.Putanja("zip", "cilj", "pod", "a.txt")));
        }
    }
}
