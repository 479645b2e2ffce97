/*
 * Writes the plain-text ".out" status reports for three operations: a failed generation of an OTP
 * file from a TXT invoice, creating and sending a receipt advice, and syncing incoming receipt
 * advices over a date range. Each method takes the same steps. It derives the report name from the
 * input file name, makes sure ../slanje/out exists, renames any earlier report with a timestamp
 * suffix, picks DEMO or PRODUKCIJA by matching the PIB against Class1.ListaOtpParametara, and then
 * writes "KEY: value" lines in UTF-8. Every method catches all exceptions and only logs them, so
 * callers never learn that writing failed.
 */
using System;
using System.IO;
using System.Text;

namespace EFaktureLinkRS.Helpers
{
    /// <summary>
    /// Pomoćna klasa za pisanje OUT fajlova za sve operacije
    /// </summary>
    public static class OutFileWriter
    {
        /// <summary>
        /// Piše OUT fajl za grešku prilikom generisanja OTP fajla iz TXT fakture
        /// </summary>
        public static void WriteOtpGenerationErrorOutFile(string txtFileName, string pib, string errorMessage)
        {
            // Any exception thrown in this block, from file I/O or from a string call, ends in the
            // catch below, which only logs it; the method returns normally either way.
            try
            {
                // Kreiraj ime OUT fajla
                string outFileName = Path.GetFileNameWithoutExtension(txtFileName) + ".out";
                // The path is relative, so it resolves against the process's current working
                // directory; for "racun_17.txt" the report is ../slanje/out/racun_17.out, and any
                // folder part of txtFileName is dropped.
                string outFilePath = Path.Combine("..", "slanje", "out", outFileName);

                // Kreiraj folder ako ne postoji
                string directory = Path.GetDirectoryName(outFilePath);
                // Here the directory is "../slanje/out", so the empty check does not trigger;
                // CreateDirectory also creates any missing parent folders.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Rotacija starih fajlova
                if (File.Exists(outFilePath))
                {
                    // The timestamp fields are not zero-padded and are joined by hyphens, so the
                    // archived copy is named
                    // racun_17-<year>-<month>-<day>-<hour>-<minute>-<second>.out and stays in the
                    // same folder.
                    string datumVreme = DateTime.Now.ToString("yyyy-M-d-H-m-s");
                    string noviNaziv = outFileName.Replace(".out", "-" + datumVreme + ".out");
                    string arhivaPath = Path.Combine(directory, noviNaziv);
                    // Moving the old report first keeps earlier results; if the archive name is
                    // already taken, File.Move throws, control goes to the catch and no new report
                    // is written.
                    File.Move(outFilePath, arhivaPath);
                    Log.Upis_u_log("Postojeći .out fajl preimenovan u: " + noviNaziv, "OUT FILE: ");
                }

                // Određi okruženje
                string okruzenje = "DEMO";
                // This is the only method that skips the scan for a null or blank PIB, which
                // leaves the report at DEMO; the other two methods scan the list for any PIB.
                if (!string.IsNullOrWhiteSpace(pib))
                {
                    // The first entry with this exact PIB and Okruzenje "PRODUKCIJA" switches the
                    // report to PRODUKCIJA; the comparison is case-sensitive, and a PIB listed
                    // only under other environments stays DEMO.
                    foreach (Parametri p in Class1.ListaOtpParametara)
                    {
                        if (p.PIB == pib && p.Okruzenje == "PRODUKCIJA")
                        {
                            okruzenje = "PRODUKCIJA";
                            break;
                        }
                    }
                }

                // Piši OUT fajl
                using (StreamWriter outWriter = new StreamWriter(outFilePath, false, Encoding.UTF8))
                {
                    // STATUS is always ERROR here; this report has no success form.
                    outWriter.WriteLine($"STATUS: ERROR");
                    outWriter.WriteLine($"PORUKA: Greška pri generisanju OTP fajla iz TXT fakture");
                    outWriter.WriteLine($"OKRUZENJE: {okruzenje}");
                    outWriter.WriteLine($"VRSTA_ZAHTEVA: GENERISANJE_OTP_IZ_FAKTURE");
                    // A null PIB is shown as N/A, and the TXT file name is written without its
                    // folder.
                    outWriter.WriteLine($"PIB: {pib ?? "N/A"}");
                    outWriter.WriteLine($"TXT_FAJL: {Path.GetFileName(txtFileName)}");
                    outWriter.WriteLine($"DATUM_OBRADE: {DateTime.Now:yyyy-MM-dd}");
                    outWriter.WriteLine($"VREME_OBRADE: {DateTime.Now:HH:mm:ss}");
                    outWriter.WriteLine("");
                    outWriter.WriteLine("========== DETALJI GREŠKE ==========");
                    outWriter.WriteLine(errorMessage);
                    outWriter.WriteLine("====================================");
                    outWriter.WriteLine("");
                    outWriter.WriteLine("KAKO ISPRAVITI:");
                    
                    // The hints come from the first keyword found in errorMessage, checked in the
                    // order ADRESA_OTPREMANJA, POSILJAOC, PREVOZNIK, KUPAC. A message naming both
                    // POSILJAOC and KUPAC gets only the POSILJAOC hints, and a message with none
                    // of these leaves nothing under "KAKO ISPRAVITI:".
                    if (errorMessage.Contains("ADRESA_OTPREMANJA"))
                    {
                        outWriter.WriteLine("1. Otvorite fajl: parametri/podaci_za_transport.txt");
                        outWriter.WriteLine("2. Dodajte ili ispravite red:");
                        outWriter.WriteLine("   ADRESA_OTPREMANJA; ulica;;; grad; ptt; region; RS");
                        outWriter.WriteLine("3. Proverite da red ZAVRŠAVA sa 'RS' (kod države)");
                    }
                    else if (errorMessage.Contains("POSILJAOC"))
                    {
                        outWriter.WriteLine("1. Dodajte POSILJAOC red u TXT fakturu ili");
                        outWriter.WriteLine("2. Dodajte red u parametri/podaci_za_transport.txt:");
                        outWriter.WriteLine("   POSILJAOC; oznaka; naziv; ulica; ptt; grad; pib; maticni; SRB; Srbija; 381; RS; 9948; email; jbkjs");
                    }
                    else if (errorMessage.Contains("PREVOZNIK"))
                    {
                        // For a missing carrier the advice points either to the invoice's
                        // POSILJAOC line, which the text says serves as the carrier, or to a
                        // PREVOZNIK line in the transport parameters file.
                        outWriter.WriteLine("1. Dodajte POSILJAOC red u TXT fakturu (koristi se kao PREVOZNIK) ili");
                        outWriter.WriteLine("2. Dodajte red u parametri/podaci_za_transport.txt:");
                        outWriter.WriteLine("   PREVOZNIK; oznaka; naziv; ulica; ptt; grad; pib; maticni; SRB; Srbija; 381; RS; 9948; email; jbkjs");
                    }
                    else if (errorMessage.Contains("KUPAC"))
                    {
                        outWriter.WriteLine("1. TXT faktura MORA sadržati KUPAC red");
                        outWriter.WriteLine("2. Proverite format KUPAC reda u TXT fakturi");
                    }
                    
                    // Disposing the writer at the end of the using block also flushes; the log
                    // entry after the block runs only once the file is closed.
                    outWriter.Flush();
                }

                Log.Upis_u_log("OUT fajl za grešku generisanja OTP fajla napisan: " + outFilePath, "OUT FILE: ");
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. By this point an older report may already
                // have been moved to its archive name, leaving no current .out file.
                Log.Upis_u_log("Greška pri pisanju OUT fajla: " + ex.Message, "OUT FILE: ");
            }
        }

        /// <summary>
        /// Piše OUT fajl za kreiranje prijemnice
        /// </summary>
        public static void WriteReceiptAdviceOutFile(string fileName, string pib, string sefUuid, string internalEotpId, 
            string receiptAdviceId, bool downloadSuccess, bool buildSuccess, bool sendSuccess, string errorMessage)
        {
            // Uses the same path, folder, rotation and environment steps as the OTP error report;
            // only the report body differs.
            try
            {
                string outFileName = Path.GetFileNameWithoutExtension(fileName) + ".out";
                string outFilePath = Path.Combine("..", "slanje", "out", outFileName);

                // Kreiraj folder ako ne postoji
                string directory = Path.GetDirectoryName(outFilePath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Rotacija starih fajlova
                if (File.Exists(outFilePath))
                {
                    string datumVreme = DateTime.Now.ToString("yyyy-M-d-H-m-s");
                    string noviNaziv = outFileName.Replace(".out", "-" + datumVreme + ".out");
                    string arhivaPath = Path.Combine(directory, noviNaziv);
                    File.Move(outFilePath, arhivaPath);
                    Log.Upis_u_log("Postojeći .out fajl preimenovan u: " + noviNaziv, "OUT FILE: ");
                }

                // Određi okruženje
                string okruzenje = "DEMO";
                // Unlike the OTP error report, no blank-PIB check comes before this scan.
                foreach (Parametri p in Class1.ListaOtpParametara)
                {
                    if (p.PIB == pib && p.Okruzenje == "PRODUKCIJA")
                    {
                        okruzenje = "PRODUKCIJA";
                        break;
                    }
                }

                // Piši OUT fajl
                using (StreamWriter outWriter = new StreamWriter(outFilePath, false, Encoding.UTF8))
                {
                    // STATUS follows only sendSuccess. With downloadSuccess and buildSuccess false
                    // but sendSuccess true, the report still says OK; the three flags are written
                    // separately below.
                    string status = sendSuccess ? "OK" : "ERROR";
                    outWriter.WriteLine($"STATUS: {status}");
                    // On success the message carries receiptAdviceId; on failure it carries
                    // errorMessage, or "Nepoznata greška" when that is null.
                    outWriter.WriteLine($"PORUKA: {(sendSuccess ? "Prijemnica uspešno kreirana i poslata: " + receiptAdviceId : (errorMessage ?? "Nepoznata greška"))}");
                    outWriter.WriteLine($"OKRUZENJE: {okruzenje}");
                    outWriter.WriteLine($"VRSTA_ZAHTEVA: KREIRAJ_PRIJEMNICU");
                    // The PIB is written as given, so a null PIB gives an empty value rather than
                    // the N/A used for the id fields below.
                    outWriter.WriteLine($"PIB: {pib}");
                    outWriter.WriteLine($"SEF_UUID: {sefUuid ?? "N/A"}");
                    outWriter.WriteLine($"INTERNI_EOTP_ID: {internalEotpId ?? "N/A"}");
                    outWriter.WriteLine($"RECEIPT_ADVICE_ID: {receiptAdviceId ?? "N/A"}");
                    // Booleans are interpolated through ToString, so these lines read True or
                    // False.
                    outWriter.WriteLine($"DOWNLOAD_SUCCESS: {downloadSuccess}");
                    outWriter.WriteLine($"BUILD_SUCCESS: {buildSuccess}");
                    outWriter.WriteLine($"SEND_SUCCESS: {sendSuccess}");
                    outWriter.WriteLine($"DATUM_OBRADE: {DateTime.Now:yyyy-MM-dd}");
                    outWriter.WriteLine($"VREME_OBRADE: {DateTime.Now:HH:mm:ss}");
                    outWriter.Flush();
                }

                Log.Upis_u_log("OUT fajl napisan: " + outFilePath, "OUT FILE: ");
            }
            catch (Exception ex)
            {
                Log.Upis_u_log("Greška pri pisanju OUT fajla: " + ex.Message, "OUT FILE: ");
            }
        }

        /// <summary>
        /// Piše OUT fajl za sync-receipt-advice
        /// </summary>
        public static void WriteSyncReceiptAdviceOutFile(string commandFileName, string pib, string dateFrom, string dateTo,
            int downloadedCount, int errorCount, int pdfCount, int xmlCount, int pdfErrors, int xmlErrors, string fullJsonResponse = null)
        {
            // Uses the same path, folder, rotation and environment steps as the other reports,
            // keyed by the command file's base name.
            try
            {
                string outFileName = Path.GetFileNameWithoutExtension(commandFileName) + ".out";
                string outFilePath = Path.Combine("..", "slanje", "out", outFileName);

                // Kreiraj folder ako ne postoji
                string directory = Path.GetDirectoryName(outFilePath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Rotacija starih fajlova
                if (File.Exists(outFilePath))
                {
                    string datumVreme = DateTime.Now.ToString("yyyy-M-d-H-m-s");
                    string noviNaziv = outFileName.Replace(".out", "-" + datumVreme + ".out");
                    string arhivaPath = Path.Combine(directory, noviNaziv);
                    File.Move(outFilePath, arhivaPath);
                    Log.Upis_u_log("Postojeći .out fajl preimenovan u: " + noviNaziv, "OUT FILE: ");
                }

                // Određi okruženje
                string okruzenje = "DEMO";
                foreach (Parametri p in Class1.ListaOtpParametara)
                {
                    if (p.PIB == pib && p.Okruzenje == "PRODUKCIJA")
                    {
                        okruzenje = "PRODUKCIJA";
                        break;
                    }
                }

                // Piši OUT fajl
                using (StreamWriter outWriter = new StreamWriter(outFilePath, false, Encoding.UTF8))
                {
                    // STATUS depends only on errorCount; with errorCount 0 and pdfErrors 2 the
                    // report still says OK.
                    string status = errorCount == 0 ? "OK" : "ERROR";
                    outWriter.WriteLine($"STATUS: {status}");
                    outWriter.WriteLine($"PORUKA: Sinhronizovano {pdfCount} PDF i {xmlCount} XML fajlova");
                    outWriter.WriteLine($"OKRUZENJE: {okruzenje}");
                    // Some keys in this report contain spaces (VRSTA ZAHTEVA, BROJ STAVKI, GRESKE
                    // PDF) where the other reports use underscores, so anything reading these
                    // files must match them exactly as written.
                    outWriter.WriteLine($"VRSTA ZAHTEVA: OD_DO_ULAZNE_PRIJEMNICE");
                    outWriter.WriteLine($"PIB: {pib}");
                    // INTERNI_ID is the command file's base name, the same stem used for the
                    // report file name.
                    outWriter.WriteLine($"INTERNI_ID: {Path.GetFileNameWithoutExtension(commandFileName)}");
                    outWriter.WriteLine($"DATUM_OD: {dateFrom}");
                    outWriter.WriteLine($"DATUM_DO: {dateTo}");
                    outWriter.WriteLine($"BROJ STAVKI: {downloadedCount}");
                    outWriter.WriteLine($"BROJ PDF: {pdfCount}");
                    outWriter.WriteLine($"BROJ XML: {xmlCount}");
                    outWriter.WriteLine($"GRESKE PO STAVKAMA: {errorCount}");
                    outWriter.WriteLine($"GRESKE PDF: {pdfErrors}");
                    outWriter.WriteLine($"GRESKE XML: {xmlErrors}");
                    
                    // Dodaj potpuni JSON odgovor ako je prosleđen
                    if (!string.IsNullOrWhiteSpace(fullJsonResponse))
                    {
                        // The raw JSON is appended only when it is non-blank. It follows a blank
                        // line and a header, has no closing separator, may span many lines and
                        // ends the file.
                        outWriter.WriteLine("");
                        outWriter.WriteLine("========== POTPUNI ODGOVOR ==========");
                        outWriter.WriteLine(fullJsonResponse);
                    }
                    
                    outWriter.Flush();
                }

                Log.Upis_u_log("OUT fajl za sinhronizaciju prijemnica napisan: " + outFilePath, "OUT FILE: ");
            }
            catch (Exception ex)
            {
                // As in the other methods, the failure is logged and not rethrown, so the caller
                // carries on without a report.
                Log.Upis_u_log("Greška pri pisanju OUT fajla: " + ex.Message, "OUT FILE: ");
            }
        }
    }
}
