/*
 * Keeps a plain-text activity log and two encrypted files: a users file under the admin folder and
 * a copy of the log. Every method that touches an encrypted file builds the same 8-character key
 * from the first line of the key file, decrypts to a plain file next to it, works on that plain
 * file, then deletes it (after re-encrypting when it changed). Upis_u_log appends timestamped
 * lines to the plain log and rolls it over to a dated archive once a day. Koji_je_korisnik picks a
 * user name from the lines that Citanje_korisnika returns.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace EFaktureLinkRS
{

    internal class Log
    {
        /// <summary>
        /// Maps login IDs "1" to "5" to even indexes 0, 2, 4, 6, 8, so ID "3" returns lines[4]; any
        /// other ID returns an empty string, and an array too short for the chosen index throws.
        /// </summary>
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
        /// <summary>
        /// Replaces the users file content with tekst: decrypt, delete the plain copy, write tekst,
        /// encrypt again, delete the plain copy.
        /// </summary>
        public static void Zapisi_korisnike(string tekst, string korisnik)
        {
            string key = "";

            try
            {
                //Dekripcija dll-a sa korisnicima
                string encryptedFile =  "..\\admin\\glfmu32.dl_";
                string decryptedFile =  "..\\admin\\glfmu32.dll";
                // Only the first line of the key file is used; it must be at least 106 characters
                // long, because the highest offset taken is 105, or Substring throws and the catch
                // below runs.
                TextReader kljucReader = new StreamReader("..\\kljuc\\kljuc.key");
                string kljucLinija = kljucReader.ReadLine();
                kljucReader.Close();

                // The key is the characters at offsets 7, 34, 105, 21, 43, 69, 93 and 77,
                // concatenated in that order; the same offsets appear in every method here, so the
                // files stay readable only while all copies agree.
                string temString = "";
                temString = kljucLinija.Substring(7, 1);
                key = key + temString;
                temString = kljucLinija.Substring(34, 1);
                key = key + temString;
                temString = kljucLinija.Substring(105, 1);
                key = key + temString;
                temString = kljucLinija.Substring(21, 1);
                key = key + temString;
                temString = kljucLinija.Substring(43, 1);
                key = key + temString;
                temString = kljucLinija.Substring(69, 1);
                key = key + temString;
                temString = kljucLinija.Substring(93, 1);
                key = key + temString;
                temString = kljucLinija.Substring(77, 1);
                key = key + temString;

                using (StreamReader streamReader = new StreamReader(encryptedFile, true))
                {
                    if (streamReader != null)
                    {
                        Class1.DecryptFile(encryptedFile, decryptedFile, key);
                        Log.Upis_u_log("promena podataka za korisnike", korisnik);
                        kljucReader.Close();
                    }
                    streamReader.Close();
                }
            }
            catch
            {
                DateTime currDate = DateTime.Now;
                string izvString = currDate.ToString() + " " + korisnik + " fajl sa kljucem je ostecen ili obrisan";
                Log.Upis_u_log(izvString, korisnik);
                // A failure after the key was fully built, such as a missing encrypted file, still
                // lets the rewrite go ahead with that key.
                if (key.Length < 8)
                {
                    return; // without the whole key the users file is left as it is
                }

            }

            // Brise stari dll
            string oldUsersFile = "..\\admin\\glfmu32.dll";
            // When the first delete fails, the garbage collection and short pause give unreachable
            // streams a chance to release the file before one more attempt; a second failure is
            // ignored.
            try
            {
                File.Delete(oldUsersFile);
            }
            catch
            {
                GC.Collect();
                System.Threading.Thread.Sleep(300);
                try
                {
                    File.Delete(oldUsersFile);
                }
                catch (Exception)
                {

                }

            }
            // Append mode on a file that was just deleted creates it anew, so tekst becomes the
            // whole content; if both deletes failed, tekst is appended to the old plain text
            // instead.
            using (System.IO.StreamWriter outFile = new System.IO.StreamWriter("..\\admin\\glfmu32.dll", true))
            {
                string izvString = tekst;
                outFile.WriteLine(izvString);
            }


            //Enkripcija dll-a sa korisnicima

            string usersFile = "..\\admin\\glfmu32.dll";
            string encryptedUsersFile =  "..\\admin\\glfmu32.dl_";

            // After this the encrypted file holds the new content and the plain copy below is
            // removed, leaving only the encrypted form on disk.
            Class1.EncryptFile(usersFile, encryptedUsersFile, key);

            string plainUsersFile = "..\\admin\\glfmu32.dll";
            try
            {
                File.Delete(plainUsersFile);
            }
            catch
            {
                GC.Collect();
                System.Threading.Thread.Sleep(300);
                try
                {
                    File.Delete(plainUsersFile);
                }
                catch (Exception)
                {

                }
            }

        }

        /// <summary>
        /// Returns every line of the decrypted users file, which Koji_je_korisnik then indexes by
        /// login ID.
        /// </summary>
        public static string[] Citanje_korisnika(string korisnik)
        {

            string[] lines = null;
            string key = "";

            try
            {
                //Dekripcija dll-a sa korisnicima
                string encryptedFile =  "..\\admin\\glfmu32.dl_";
                string decryptedFile =  "..\\admin\\glfmu32.dll";
                TextReader kljucReader = new StreamReader("..\\kljuc\\kljuc.key");
                string kljucLinija = kljucReader.ReadLine();
                kljucReader.Close();

                string temString = "";
                temString = kljucLinija.Substring(7, 1);
                key = key + temString;
                temString = kljucLinija.Substring(34, 1);
                key = key + temString;
                temString = kljucLinija.Substring(105, 1);
                key = key + temString;
                temString = kljucLinija.Substring(21, 1);
                key = key + temString;
                temString = kljucLinija.Substring(43, 1);
                key = key + temString;
                temString = kljucLinija.Substring(69, 1);
                key = key + temString;
                temString = kljucLinija.Substring(93, 1);
                key = key + temString;
                temString = kljucLinija.Substring(77, 1);
                key = key + temString;

                using (StreamReader streamReader1 = new StreamReader(encryptedFile, true))
                {
                    if (streamReader1 != null)
                    {
                        Class1.DecryptFile(encryptedFile, decryptedFile, key);
                    }
                    streamReader1.Close();
                    kljucReader.Close();
                }
            }
            catch
            {
                // Writes straight to the log file rather than through Upis_u_log, so no daily
                // archiving happens on this path.
                using (System.IO.StreamWriter outFile = new System.IO.StreamWriter("..\\log\\efakture-link-rs.log", true))
                {
                    DateTime currDate = DateTime.Now;
                    string izvString = currDate.ToString() + " " + korisnik + " fajl sa kljucem je ostecen ili obrisan";
                    outFile.WriteLine(izvString);
                }
            }

            // If decryption failed and no plain file exists, this constructor throws and the
            // exception leaves the method.
            using (StreamReader streamReader = new StreamReader( "..\\admin\\glfmu32.dll", true))
            {
                lines = File.ReadAllLines( "..\\admin\\glfmu32.dll");
            }

            //Brise niz sa delom login-a
            string iFile = "..\\admin\\glfmu32.dll";
            // Removes the plain users file so that only the encrypted copy stays on disk once the
            // lines are in memory.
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

        /// <summary>
        /// Each entry is one line: the current time, the user name and the text, separated by
        /// spaces.
        /// </summary>
        public static void Upis_u_log(string tekst, string userName)
        {
            try
            {
                // The log up to yesterday is archived before today's first entry is written
                DateTime yesterday;
                yesterday = DateTime.Now;
                yesterday = yesterday.AddDays(-1);
                // The archive name uses yesterday's day, month and year without zero padding, even
                // when the last write to the log was several days earlier.
                string archivedLogFile = "..\\log\\efakture-link-rs" + "--" + yesterday.Day.ToString() + "-" + yesterday.Month.ToString() + "-" + yesterday.Year.ToString() + ".log";
                // Rolls over only when the log was last written before today and no archive for
                // yesterday exists yet, so at most one copy is made per day and an existing
                // archive is never overwritten.
                if (!File.Exists(archivedLogFile) && File.Exists("..\\log\\efakture-link-rs.log") && File.GetLastWriteTime("..\\log\\efakture-link-rs.log").Date < DateTime.Today)
                {
                    File.Copy( "..\\log\\efakture-link-rs.log", archivedLogFile);
                    File.Delete( "..\\log\\efakture-link-rs.log");
                }
                using (System.IO.StreamWriter outFile = new System.IO.StreamWriter("..\\log\\efakture-link-rs.log", true))
                {
                    DateTime currDate = DateTime.Now;
                    string izvString = currDate.ToString() + " " + userName + " " + tekst;
                    outFile.WriteLine(izvString);
                    outFile.Close();
                }
            }
            catch (Exception exc)
            {
                // The fallback entry is written under the name "Logovanje"; if that write fails
                // too, this check stops the recursion.
                if (userName != "Logovanje")
                {
                    Upis_u_log("LOGOVANJE: Nije uspeo upis u log fajl - " + exc.Message, "Logovanje");
                }
            }
        }

        /// <summary>
        /// Reports whether any line of the decrypted log contains both strings, and warns when more
        /// than one line does.
        /// </summary>
        public static bool Ima_ga_u_logu(string ime_i_prezime_za_stampu, string brkzs)
        {
            string key = "";
            bool kanc = false;
            int brojac = 0;
            //Dekripcija cryptosw.lo_
            try
            {
                string encryptedFile =  "..\\log\\cryptosw.lo_";
                // The decrypted log is written to the same path as the plain log that Upis_u_log
                // uses.
                string decryptedFile =  "..\\log\\efakture-link-rs.log";
                TextReader kljucReader = new StreamReader( "..\\kljuc\\kljuc.key");

                string kljucLinija = kljucReader.ReadLine();
                kljucReader.Close();
                string temp = "";

                temp = kljucLinija.Substring(7, 1);
                key = key + temp;
                temp = kljucLinija.Substring(34, 1);
                key = key + temp;
                temp = kljucLinija.Substring(105, 1);
                key = key + temp;
                temp = kljucLinija.Substring(21, 1);
                key = key + temp;
                temp = kljucLinija.Substring(43, 1);
                key = key + temp;
                temp = kljucLinija.Substring(69, 1);
                key = key + temp;
                temp = kljucLinija.Substring(93, 1);
                key = key + temp;
                temp = kljucLinija.Substring(77, 1);
                key = key + temp;


                Class1.DecryptFile(encryptedFile, decryptedFile, key);
                kljucReader.Close();
                // The encrypted log is removed once decrypted and is recreated from the plain log
                // further down.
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
                    // No user name is passed to this method, so the Windows user name from the
                    // environment labels the entry.
                    string userName = Environment.GetEnvironmentVariable("username");
                    string izvString = currDate.ToString() + " " + userName + " fajl sa kljucem je ostecen ili obrisan";
                    outFile.WriteLine(izvString);
                }
            }



            using (StreamReader fileLog = new StreamReader("..\\log\\efakture-link-rs.log", true))
            {
                string contLog = "";
                brojac = 0;
                while ((contLog = fileLog.ReadLine()) != null)
                {

                    // IndexOf with an empty string returns 0, so an empty name or number makes
                    // every line count as a match.
                    if (contLog.IndexOf(ime_i_prezime_za_stampu) >= 0 && contLog.IndexOf(brkzs) >= 0)
                    {
                        kanc = true;
                        brojac = brojac + 1;
                    }
                }
                // For example, three matching lines give brojac 3 and a warning showing 3; a
                // single match returns true without a warning.
                if (brojac > 1)
                {
                    MessageBox.Show(" UPOZORENJE! BROJ REPRINTA JE:" + brojac.ToString());
                }
            }

            //Enkripcija cryptosw.lo_
            string logFile =  "..\\log\\efakture-link-rs.log";
            string encryptedLogFile =  "..\\log\\cryptosw.lo_";

            // The scanned log, including any fallback line written above, becomes the new
            // encrypted copy before the plain file is deleted.
            Class1.EncryptFile(logFile, encryptedLogFile, key);

            string plainLogFile =  "..\\log\\efakture-link-rs.log";
            try
            {
                File.Delete(plainLogFile);
            }
            catch
            {
                GC.Collect();
                System.Threading.Thread.Sleep(300);
                try
                {
                    File.Delete(plainLogFile);

                }
                catch (Exception)
                {
                }

            }
            // This warning is written after the plain log was deleted, so it starts a new plain
            // log and does not go into the encrypted copy just made.
            if (brojac > 1)
            {
                Log.Upis_u_log("UPOZORENJE! Broj reprinta je " + brojac.ToString(), " ");
            }
            return kanc;
        }
    }
}
