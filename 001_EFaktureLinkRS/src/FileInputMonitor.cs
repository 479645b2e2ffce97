/*
 * Watches one folder for newly created files and hands each one to a Class1 or ClassEOtpremnica
 * routine chosen by its file extension. The constructor switches the thread culture to '.' decimal
 * separators and keeps that culture. The Created handler runs on a thread-pool thread, so it
 * reapplies the culture before any processing. FileCreated makes a first pass on the text after
 * the last dot, then ProcessFile picks the routine from FileInfo.Extension. Only Created is
 * subscribed, so renaming a file inside the folder triggers nothing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;

namespace EFaktureLinkRS
{
    public class FileInputMonitor
    {
        FileSystemWatcher fileSystemWatcher;
        string IDlogovanja;
        NotifyIcon notifyIcon1;
        CultureInfo culture;

        public FileInputMonitor(string folderToWatchFor, string idLogovanja, NotifyIcon notifyIcon1)
        {

            // Cloned so the separators are changed on a private copy rather than on the thread's
            // existing culture object.
            culture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = ".";
            culture.NumberFormat.CurrencyDecimalSeparator = ".";
            culture.NumberFormat.PercentDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture = culture;

            IDlogovanja = idLogovanja;
            this.notifyIcon1 = notifyIcon1;
            // EnableRaisingEvents is set in the initializer, so watching starts as soon as the
            // watcher exists; no name filter is set, so files of any name are reported.
            fileSystemWatcher = new FileSystemWatcher(folderToWatchFor)
            {
                NotifyFilter = NotifyFilters.LastAccess
                | NotifyFilters.LastWrite
                | NotifyFilters.FileName
                | NotifyFilters.DirectoryName
                | NotifyFilters.Attributes
                | NotifyFilters.Size
                | NotifyFilters.CreationTime
                | NotifyFilters.Security,

                EnableRaisingEvents = true,
            };

            fileSystemWatcher.Created += new FileSystemEventHandler(FileCreated);
        }

        void FileCreated(object sender, FileSystemEventArgs e)
        {
            // Waits about half a second first, since the Created event can arrive while the writer
            // still has the file open.
            Thread.Sleep(501);
            Thread.CurrentThread.CurrentCulture = culture;
            string p = e.FullPath;
            // The last dot is searched in the full path. For a file without an extension inside a
            // folder whose name has a dot, the tested tail therefore runs from that folder part
            // onward.
            int loc = p.LastIndexOf(".");
            if (loc < 0)
            {
                Log.Upis_u_log("Fajl " + p + " nije TXT-IN-ZEP-PEP-EPP-OTP fajl i nije procesuiran!", "File Monitoring Sistem: ");
                return;
            }
            // Matching is by substring and only in all-lower or all-upper case, so a '.Txt' file
            // falls through to the log while '.txtbak' passes.
            if (p.Substring(loc).Contains("txt") || p.Substring(loc).Contains("TXT"))
            {
                ProcessFile(p, notifyIcon1);
            }
            else if (p.Substring(loc).Contains("ino") || p.Substring(loc).Contains("INO"))
            {
                ProcessFile(p, notifyIcon1);
            }
            else if (p.Substring(loc) == ".in" || p.Substring(loc) == ".IN")
            {
                ProcessFile(p, notifyIcon1);
            }
            else if (p.Substring(loc).Contains("pep") || p.Substring(loc).Contains("PEP"))
            {
                ProcessFile(p, notifyIcon1);
            }
            else if (p.Substring(loc).Contains("zep") || p.Substring(loc).Contains("ZEP"))
            {
                ProcessFile(p, notifyIcon1);
            }
            else if (p.Substring(loc).Contains("epp") || p.Substring(loc).Contains("EPP"))
            {
                ProcessFile(p, notifyIcon1);
            }
            else if (p.Substring(loc).Contains("otp") || p.Substring(loc).Contains("OTP"))
            {
                ProcessFile(p, notifyIcon1);
            }
            else {
                Log.Upis_u_log("Fajl " + p + " nije TXT-IN-ZEP-PEP-EPP-OTP fajl i nije procesuiran!", "File Monitoring Sistem: ");
            }
        }

        void ProcessFile(string fileName, NotifyIcon notifyIcon1)
        {
            FileInfo fileInfo = new FileInfo(fileName);
            
            if (fileInfo.Extension.Contains(".txt")||fileInfo.Extension.Contains(".TXT"))
            {
                Class1.KreiranjeXMLeFakturaFajlova(notifyIcon1, IDlogovanja, false, fileName);
            }
            else if(fileInfo.Extension.Contains(".PEP") || fileInfo.Extension.Contains(".pep"))
            {
                Class1.DirektnoPEP(notifyIcon1, IDlogovanja, false, fileName);
            }
            else if (fileInfo.Extension.Contains(".ZEP") || fileInfo.Extension.Contains(".zep"))
            {
                Class1.DirektnoZEP(notifyIcon1, IDlogovanja, false, fileName);
            }
            else if (fileInfo.Extension.Contains(".EPP") || fileInfo.Extension.Contains(".epp"))
            {
                Class1.DirektnoEPP(notifyIcon1, IDlogovanja, false, fileName);
            }
            else if (fileInfo.Extension.Contains(".OTP") || fileInfo.Extension.Contains(".otp"))
            {
                ClassEOtpremnica.KreiranjeXMLeOtpremnicaFajlova(notifyIcon1, IDlogovanja, false, fileName);
            }
            else if (fileInfo.Extension.Contains(".ino") || fileInfo.Extension.Contains(".INO"))
            {
                ClassEOtpremnica.UpitUSistemEOtpremnica(notifyIcon1, IDlogovanja, false, fileName);
            }
            else if (fileInfo.Extension.Contains(".in") || fileInfo.Extension.Contains(".IN"))
            {
                Class1.UpitUSistemEFaktura(notifyIcon1, IDlogovanja, false, fileName);
            }
            else
            {
                Log.Upis_u_log("Fajl " + fileName + " nije TXT-IN-PEP-ZEP-EPP-OTP-INO fajl i nije procesuiran!", "File Monitoring Sistem: ");
            }
        }
    }
}
