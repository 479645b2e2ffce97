using System;
using System.IO;
using System.Windows.Forms;

namespace EFaktureLinkRS
{

    internal class Log
    {
        public static string Koji_je_korisnik(string loginID, string[] lines)
        {
            string username = "";

            if (loginID == "1")
            {
                username = lines[0];
            }
            if (loginID == "2")
            {
                username = lines[2];
            }
            if (loginID == "3")
            {
                username = lines[4];
            }
            if (loginID == "4")
            {
                username = lines[6];
            }
            if (loginID == "5")
            {
                username = lines[8];
            }

            return username;
        }
        public static void Zapisi_korisnike(string tekst, string korisnik)
        {
            string key12 = "";
            string manje1 = GlavniMeni.disk;

            try
            {
                //Dekripcija dll-a sa korisnicima
                string outFile1Write3 =  "..\\admin\\glfmu32.dl_";
                string inFile1Write3 =  "..\\admin\\glfmu32.dll";
                TextReader kljuc23AA3 = new StreamReader("..\\kljuc\\kljuc.key");
                string p23KAA23Keys3 = kljuc23AA3.ReadLine();
                kljuc23AA3.Close();

                string temString1 = "";
                temString1 = p23KAA23Keys3.Substring(7, 1);
                key12 = key12 + temString1;
                temString1 = p23KAA23Keys3.Substring(34, 1);
                key12 = key12 + temString1;
                temString1 = p23KAA23Keys3.Substring(105, 1);
                key12 = key12 + temString1;
                temString1 = p23KAA23Keys3.Substring(21, 1);
                key12 = key12 + temString1;
                temString1 = p23KAA23Keys3.Substring(43, 1);
                key12 = key12 + temString1;
                temString1 = p23KAA23Keys3.Substring(69, 1);
                key12 = key12 + temString1;
                temString1 = p23KAA23Keys3.Substring(93, 1);
                key12 = key12 + temString1;
                temString1 = p23KAA23Keys3.Substring(77, 1);
                key12 = key12 + temString1;

                using (StreamReader streamReader11 = new StreamReader(outFile1Write3, true))
                {
                    if (streamReader11 != null)
                    {
                        Class1.DecryptFile(outFile1Write3, inFile1Write3, key12);
                        Log.Upis_u_log("promena podataka za korisnike", korisnik);
                        kljuc23AA3.Close();
                    }
                    streamReader11.Close();
                }
            }
            catch
            {
                DateTime currDate = DateTime.Now;
                string dateStampss = string.Format("{0:yyyyMMddHHmmss}", currDate);
                string izvString = currDate.ToString() + " " + korisnik + " fajl sa kljucem je ostecen ili obrisan";
                Log.Upis_u_log(izvString, korisnik);
                if (key12.Length < 8)
                {
                    return; // without the whole key the users file is left as it is
                }

            }

            // Brise stari dll
            string iFile1Write3 = "..\\admin\\glfmu32.dll";
            try
            {
                File.Delete(iFile1Write3);
            }
            catch
            {
                GC.Collect();
                System.Threading.Thread.Sleep(300);
                try
                {
                    File.Delete(iFile1Write3);
                }
                catch (Exception)
                {

                }

            }
            using (System.IO.StreamWriter outFile1Wr = new System.IO.StreamWriter("..\\admin\\glfmu32.dll", true))
            {
                string izvString = tekst;
                outFile1Wr.WriteLine(izvString);
            }


            //Enkripcija dll-a sa korisnicima

            string infile17LL1Write3 = "..\\admin\\glfmu32.dll";
            string outfile17LL1Write3 =  "..\\admin\\glfmu32.dl_";

            Class1.EncryptFile(infile17LL1Write3, outfile17LL1Write3, key12);

            string iFile17LL1Write3 = "..\\admin\\glfmu32.dll";
            try
            {
                File.Delete(iFile17LL1Write3);
            }
            catch
            {
                GC.Collect();
                System.Threading.Thread.Sleep(300);
                try
                {
                    File.Delete(iFile17LL1Write3);
                }
                catch (Exception)
                {

                }
            }

        }

        public static string[] Citanje_korisnika(string korisnik)
        {

            string[] lines = null;
            string key12 = "";
            string manje1 = GlavniMeni.disk;

            try
            {
                //Dekripcija dll-a sa korisnicima
                string outFile1 =  "..\\admin\\glfmu32.dl_";
                string inFile1 =  "..\\admin\\glfmu32.dll";
                TextReader kljuc23 = new StreamReader("..\\kljuc\\kljuc.key");
                string p23KAA23Keys = kljuc23.ReadLine();
                kljuc23.Close();

                string temString = "";
                temString = p23KAA23Keys.Substring(7, 1);
                key12 = key12 + temString;
                temString = p23KAA23Keys.Substring(34, 1);
                key12 = key12 + temString;
                temString = p23KAA23Keys.Substring(105, 1);
                key12 = key12 + temString;
                temString = p23KAA23Keys.Substring(21, 1);
                key12 = key12 + temString;
                temString = p23KAA23Keys.Substring(43, 1);
                key12 = key12 + temString;
                temString = p23KAA23Keys.Substring(69, 1);
                key12 = key12 + temString;
                temString = p23KAA23Keys.Substring(93, 1);
                key12 = key12 + temString;
                temString = p23KAA23Keys.Substring(77, 1);
                key12 = key12 + temString;

                using (StreamReader streamReader1 = new StreamReader(outFile1, true))
                {
                    if (streamReader1 != null)
                    {
                        Class1.DecryptFile(outFile1, inFile1, key12);
                    }
                    streamReader1.Close();
                    kljuc23.Close();
                }
            }
            catch
            {
                using (System.IO.StreamWriter outFile = new System.IO.StreamWriter("..\\log\\efakture-link-rs.log", true))
                {
                    DateTime currDate = DateTime.Now;
                    string dateStamp = string.Format("{0:yyyyMMddHHmmss}", currDate);
                    string izvString = currDate.ToString() + " " + korisnik + " fajl sa kljucem je ostecen ili obrisan";
                    outFile.WriteLine(izvString);
                }
            }

            using (StreamReader streamReader = new StreamReader( "..\\admin\\glfmu32.dll", true))
            {
                DateTime currDate = DateTime.Now;
                string dateStamp = string.Format("{0:yyyyMMddHHmmss}", currDate);
                lines = File.ReadAllLines( "..\\admin\\glfmu32.dll");
            }

            //Brise niz sa delom login-a
            string iFile = "..\\admin\\glfmu32.dll";
            try
            {
                File.Delete(iFile);
            }
            catch
            {
                GC.Collect();
                System.Threading.Thread.Sleep(300);
                try
                {
                    File.Delete(iFile);

                }
                catch (Exception)
                {
                }

            }
            return lines;
        }

        public static void Upis_u_log(string tekst, string userName)
        {
            string manje = GlavniMeni.disk;
            try
            {
                // The log up to yesterday is archived before today's first entry is written
                DateTime today;
                today = DateTime.Now;
                today = today.AddDays(-1);
                string waterFile = ("..\\log\\efakture-link-rs" + "--" + today.Day.ToString() + "-" + today.Month.ToString() + "-" + today.Year.ToString() + ".log");
                if (!File.Exists(waterFile) && File.Exists("..\\log\\efakture-link-rs.log") && File.GetLastWriteTime("..\\log\\efakture-link-rs.log").Date < DateTime.Today)
                {
                    File.Copy( "..\\log\\efakture-link-rs.log", waterFile);
                    File.Delete( "..\\log\\efakture-link-rs.log");
                }
                using (System.IO.StreamWriter outFile = new System.IO.StreamWriter("..\\log\\efakture-link-rs.log", true))
                {
                    DateTime currDate = DateTime.Now;
                    string dateStamp = string.Format("{0:yyyyMMddHHmmss}", currDate);
                    string izvString = currDate.ToString() + " " + userName + " " + tekst;
                    outFile.WriteLine(izvString);
                    outFile.Close();
                }
            }
            catch (Exception exc)
            {
                if (userName != "Logovanje")
                {
                    Upis_u_log("LOGOVANJE: Nije uspeo upis u log fajl - " + exc.Message, "Logovanje");
                }
            }
        }

        public static bool Ima_ga_u_logu(string ime_i_prezime_za_stampu, string brkzs)
        {
            string key12 = "";
            bool kanc = false;
            int brojac = 0;
            string manje = GlavniMeni.disk;
            //Dekripcija cryptosw.lo_
            try
            {
                string outFile1W =  "..\\log\\cryptosw.lo_";
                string inFile1 =  "..\\log\\efakture-link-rs.log";
                TextReader kljuc22 = new StreamReader( "..\\kljuc\\kljuc.key");

                string p = kljuc22.ReadLine();
                kljuc22.Close();
                string temp = "";

                temp = p.Substring(7, 1);
                key12 = key12 + temp;
                temp = p.Substring(34, 1);
                key12 = key12 + temp;
                temp = p.Substring(105, 1);
                key12 = key12 + temp;
                temp = p.Substring(21, 1);
                key12 = key12 + temp;
                temp = p.Substring(43, 1);
                key12 = key12 + temp;
                temp = p.Substring(69, 1);
                key12 = key12 + temp;
                temp = p.Substring(93, 1);
                key12 = key12 + temp;
                temp = p.Substring(77, 1);
                key12 = key12 + temp;


                Class1.DecryptFile(outFile1W, inFile1, key12);
                kljuc22.Close();
                string iFile = "..\\log\\cryptosw.lo_";
                try
                {
                    File.Delete(iFile);
                }
                catch
                {
                    GC.Collect();
                    System.Threading.Thread.Sleep(300);
                    try
                    {
                        File.Delete(iFile);

                    }
                    catch (Exception)
                    {
                    }

                }
            }
            catch
            {
                using (System.IO.StreamWriter outFile = new System.IO.StreamWriter("..\\log\\efakture-link-rs.log", true))
                {
                    DateTime currDate = DateTime.Now;
                    string dateStamp = string.Format("{0:yyyyMMddHHmmss}", currDate);
                    string userName = Environment.GetEnvironmentVariable("username");
                    string izvString = currDate.ToString() + " " + userName + " fajl sa kljucem je ostecen ili obrisan";
                    outFile.WriteLine(izvString);
                }
            }



            using (StreamReader fileLog = new StreamReader("..\\log\\efakture-link-rs.log", true))
            {
                DateTime currDate = DateTime.Now;
                string dateStamp = string.Format("{0:yyyyMMddHHmmss}", currDate);
                string contLog = "";
                brojac = 0;
                while ((contLog = fileLog.ReadLine()) != null)
                {

                    if (contLog.IndexOf(ime_i_prezime_za_stampu) >= 0 && contLog.IndexOf(brkzs) >= 0)
                    {
                        kanc = true;
                        brojac = brojac + 1;
                    }
                }
                if (brojac > 1)
                {
                    MessageBox.Show(" UPOZORENJE! BROJ REPRINTA JE:" + brojac.ToString());
                }
            }

            //Enkripcija cryptosw.lo_
            string infile17LL1Write3 =  "..\\log\\efakture-link-rs.log";
            string outfile17LL1Write3 =  "..\\log\\cryptosw.lo_";

            Class1.EncryptFile(infile17LL1Write3, outfile17LL1Write3, key12);

            string iFile17LL1Write3 =  "..\\log\\efakture-link-rs.log";
            try
            {
                File.Delete(iFile17LL1Write3);
            }
            catch
            {
                GC.Collect();
                System.Threading.Thread.Sleep(300);
                try
                {
                    File.Delete(iFile17LL1Write3);

                }
                catch (Exception)
                {
                }

            }
            if (brojac > 1)
            {
                Log.Upis_u_log("UPOZORENJE! Broj reprinta je " + brojac.ToString(), " ");
            }
            return kanc;
        }
    }
}
