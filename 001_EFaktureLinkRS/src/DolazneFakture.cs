/*
 * Downloads invoices from the e-invoice public API one day at a time and archives their XML and
 * embedded PDF attachments under ..\arhiva folders. A click asks for a date range and PIB, then a
 * BackgroundWorker runs two per-day passes in a fixed order. The first lists all purchase-invoice
 * ids per day and files each invoice by status and supplier. The second queries each status
 * separately and sums the per-status counts into a summary. Both passes share a static busy flag,
 * take the API key and the demo or production host from Class1 data, sleep after each request, and
 * append query results to logs under ..\prihvat.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Net.Mime;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using UblSharp;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;

namespace EFaktureLinkRS
{
    /// <summary>
    /// Form whose single button starts the sync. The grid shows rows from the separate JSON fetch
    /// at the end of the click handler, not the invoices that the sync downloads.
    /// </summary>
    public class DolazneFakture : Form
    {
        /// <summary>
        /// Backing table for dataGridView1. Only the JSON fetch fills it, and it is never cleared,
        /// so each successful click adds its rows after those of earlier clicks.
        /// </summary>
        private DataTable dolazneFaktureTable;
        /// <summary>
        /// Static busy flag shared by every instance of this form. Each Provera method sets it on
        /// entry and clears it when done, and a call that finds it already true returns without
        /// syncing. It is a plain bool read and written without a lock.
        /// </summary>
        private static bool ukljucenaSinhronizacija = false;
        /// <summary>
        /// Designer controls must exist before the table is built. The table is bound to the grid
        /// only later, after a fetch has succeeded.
        /// </summary>
        public DolazneFakture()
        {
            InitializeComponent();
            InitializeDataTable();
        }

        /// <summary>
        /// Column order matters. Rows.Add in the click handler passes Id then Name by position, so
        /// adding or reordering columns here must be matched there, and the Id value must convert
        /// to int.
        /// </summary>
        private void InitializeDataTable()
        {
            dolazneFaktureTable = new DataTable();
            dolazneFaktureTable.Columns.Add("Id", typeof(int));
            dolazneFaktureTable.Columns.Add("Name", typeof(string));
        }
        /// <summary>
        /// async void handler. The sync is handed to a BackgroundWorker and returns at once, so the
        /// JSON fetch further down runs on the UI thread while the sync is still working. Nothing
        /// after the dialog waits for the sync to finish.
        /// </summary>
        private async void FetchDataButton_Click(object sender, EventArgs e)
        {
            DateTime startDate;
            DateTime endDate;
            string pib = "";
            // The dialog is disposed when this using block ends, so its date pickers and PIB combo
            // box are read while still inside it.
            using (var inputForm = new SinhronizacijaOdDo())
            {
                inputForm.StartPosition = FormStartPosition.CenterScreen;
                DialogResult result = inputForm.ShowDialog();
                // Check if the user clicked OK and has entered a value
                if (result == DialogResult.OK)
                {
                    // Both pickers hand over full DateTime values including the time of day. The
                    // sync loops step by whole days and compare against endDate with that time
                    // included, so the time part decides whether the last calendar day is
                    // processed.
                    startDate = inputForm.startDate.Value;
                    endDate = inputForm.endDate.Value;
                    // A PIB must be selected. With nothing selected, SelectedItem is null and
                    // ToString throws before any work starts. The text is later matched by prefix
                    // against the Class1.ListaParametara PIBs, so it may carry more text after the
                    // PIB.
                    pib = inputForm.comboPIB.SelectedItem.ToString();
                    // When the start is later than the end, the message is shown but the handler
                    // carries on. The do-while loops in both passes then still process the start
                    // day once before their end check stops them.
                    if (startDate.CompareTo(endDate)>0)
                    {
                        MessageBox.Show("Početni datum je pre krajnjeg datuma!");
                    }
                }
                else
                {
                    startDate = DateTime.Now;
                    endDate = DateTime.Now;
                    // Closing or cancelling the dialog ends the handler here. No worker is
                    // started, and the JSON fetch below is not attempted.
                    return;
                }
            }

            try
            {
                // A new worker is created for each click and nothing keeps a reference to it. The
                // button is disabled until RunWorkerCompleted so that a second click cannot start
                // an overlapping run.
                BackgroundWorker _backgroundWorker = new BackgroundWorker();
                this.DolFaktButton.Enabled = false;
                // Update repaints the label at once, because the handler keeps running on the UI
                // thread after this point.
                label1.Text = "Sinhronizacija pokrenuta...";
                label1.Update();

                // DoWork runs on a thread-pool thread. The two passes run strictly one after the
                // other, and each clears the static busy flag before it returns, which is what
                // lets the second one start. Running them in parallel would make one of them see
                // the flag set and skip its work.
                _backgroundWorker.DoWork += (s, er) =>
                {
                    ProveraParallelDolazneFakture(startDate, endDate, pib);
                    // This pass logs and then rethrows any exception, so its failure arrives as
                    // er.Error in the completion handler. The pass before it logs its own
                    // exceptions instead of rethrowing, so its failures never reach er.Error.
                    ProveraParallelDolazneFaktureIds(startDate, endDate, pib);
                };
                // The worker was started from the UI thread, so RunWorkerCompleted is raised there
                // and touching the button and label is allowed. Every branch re-enables the
                // button; without that, the form could not start another sync.
                _backgroundWorker.RunWorkerCompleted += (s, er) =>
                {

                    // er.Error holds the exception rethrown by the counting pass. label1 keeps the
                    // error text until the next run replaces it.
                    if (er.Error != null)
                    {
                        System.Windows.Forms.MessageBoxEx.Show("Greška: " + er.Error.Message, 5000);
                        this.DolFaktButton.Enabled = true;
                        label1.Text = "Greška: " + er.Error.Message;
                        label1.Update();
                    }
                    else if (er.Cancelled)
                    {
                        System.Windows.Forms.MessageBoxEx.Show("Sinhronizacija stopirana", 5000);
                        this.DolFaktButton.Enabled = true;
                        label1.Text = "Sinhronizacija stopirana. Monitoring...";
                        label1.Update();
                    }
                    else
                    {
                        System.Windows.Forms.MessageBoxEx.Show("Sinhronizacija završena", 5000);
                        this.DolFaktButton.Enabled = true;
                        label1.Text = "Sinhronizacija završena. Monitoring...";
                        label1.Update();
                    }

                };
                // RunWorkerAsync returns immediately. The surrounding catch therefore sees only
                // errors raised while wiring up or starting the worker; errors from inside DoWork
                // come back through er.Error.
                _backgroundWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {

                System.Windows.Forms.MessageBoxEx.Show(ex.Message, 5000);
            }

            // Runs alongside the background sync. GetStringAsync throws on a non-success status
            // code, and a JSON body of null deserializes to null, which the foreach then
            // dereferences. Both cases end in the catch below with a message box.
            try
            {

                using (var httpClient = new HttpClient())
                {
                    string url = "https://api.example.com/data";
                    var response = await httpClient.GetStringAsync(url);
                    // Deserialize the JSON data
                    MyApiData[] apiData = JsonConvert.DeserializeObject<MyApiData[]>(response);
                    // Add the retrieved data to the DataTable
                    foreach (var data in apiData)
                    {
                        // Values are added by position into the Id and Name columns. DataSource is
                        // set to the same table after every fetch, so the grid shows everything
                        // accumulated so far.
                        dolazneFaktureTable.Rows.Add(data.Id, data.Name);
                    }
                    dataGridView1.DataSource = dolazneFaktureTable;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error fetching data: " + ex.Message);
            }
        }

        /// <summary>
        /// Second pass. For each day from startDate through endDate it calls
        /// PostmanPOSTPurchaseInvoicesOnDate, which queries every status separately and archives
        /// the invoices by status. It adds that day's 11 per-status counts into running totals and
        /// shows them in one message box at the end. It does nothing when the busy flag is already
        /// set.
        /// </summary>
        private void ProveraParallelDolazneFaktureIds(DateTime startDate, DateTime endDate, string pib)
        {
            string okruzenje = "";
            if (ukljucenaSinhronizacija == false)
            {
                ukljucenaSinhronizacija = true;
                try
                {
                    FakturaTXT faktura = new FakturaTXT();
                    // Uses the parameter entry whose PIB is a prefix of the selected text. The
                    // loop does not stop at the first hit, so when several entries match, the last
                    // one supplies the API key. With no match, faktura keeps whatever its
                    // constructor set. An entry with an empty PIB matches every selection, because
                    // IndexOf of an empty string returns 0.
                    for (int i = 0; i < Class1.ListaParametara.Count; i++)
                    {
                        if (pib.IndexOf(Class1.ListaParametara[i].PIB) == 0)
                        {
                            faktura.FirmAPIB = pib;
                            faktura.ApiKey = Class1.ListaParametara[i].ApiKey;
                            okruzenje = Class1.ListaParametara[i].Okruzenje;

                        }
                    }
                    // The license is checked once per run, before any day is fetched. On false, no
                    // day is processed, but the balloon tip after the else is still shown.
                    if (ImaLicence(pib, "sinhronizacija"))
                    {
                        DateTime danD = startDate;

                        // Three index-aligned arrays: position k of e, srb and stat refers to the
                        // same status. Their order and their length of 11 must match statusEn and
                        // brojac in PostmanPOSTPurchaseInvoicesOnDate, because the counts are
                        // added by position.
                        var rezultat = (e: new string[] { "New", "Seen", "Reminded", "ReNotified", "Received", "Deleted", "Approved", "Rejected", "Cancelled", "Storno", "Unknown" },
                                srb: new string[] { "Nova", "Pregledana", "Obavesteno", "PredIstekom", "Primljeno", "Obrisano", "Odobreno", "Odbijeno", "Otkazana", "Stornirano", "Nepoznato"},
                                stat: new long[11]);

                        // Do-while, so the first day is always processed, even when startDate is
                        // later than endDate. The loop stops once danD passes endDate, comparing
                        // full date-time values. Example: a start at 10:00 on day 1 and an end at
                        // 09:00 on day 3 processes days 1 and 2 only, because day 3 at 10:00 is
                        // already after the end.
                        do
                        {
                            // Builds the API date without zero padding, so a day in March gives a
                            // month part of 3 rather than 03. The same form goes into the URLs,
                            // the archive file names and the logs.
                            string danDString = danD.Year.ToString() + "-" + danD.Month.ToString() + "-" + danD.Day.ToString();
                            // One call covers all 11 statuses for this day. Each status query is
                            // followed by a sleep of about one second, so a day takes at least 11
                            // seconds. A status that never answers OK is retried up to 11 times,
                            // which adds about 11 more seconds for that status.
                            var kol = PostmanPOSTPurchaseInvoicesOnDate(danDString, notifyIcon1, faktura.ApiKey, faktura);

                            // Item3 holds the number of ids listed per status for this day. A
                            // status whose query never returned OK contributes 0.
                            long[] brojac = kol.Item3;
                            rezultat.stat[0] += brojac[0];
                            rezultat.stat[1] += brojac[1];
                            rezultat.stat[2] += brojac[2];
                            rezultat.stat[3] += brojac[3];
                            rezultat.stat[4] += brojac[4];
                            rezultat.stat[5] += brojac[5];
                            rezultat.stat[6] += brojac[6];
                            rezultat.stat[7] += brojac[7];
                            rezultat.stat[8] += brojac[8];
                            rezultat.stat[9] += brojac[9];
                            rezultat.stat[10] += brojac[10];

                            // AddDays keeps the time of day of startDate, so every iteration is
                            // compared against endDate at that same time.
                            danD = danD.AddDays(1);
                        } while (danD.CompareTo(endDate) <= 0);
                        // The first line names the PIB and the range. Each of the next 11 lines
                        // pairs a Serbian status label with its summed count, in the same order as
                        // the arrays above.
                        string[] prikaz = new string[] { "Dolazne fakture sinhronizovane za pib " + faktura.FirmAPIB + "! datum:" + startDate.ToString() + " do:" + endDate.ToString(),   rezultat.srb[0] + ": " + rezultat.stat[0].ToString(),
                                                            rezultat.srb[1] + ": " + rezultat.stat[1].ToString(),
                                                            rezultat.srb[2] + ": " + rezultat.stat[2].ToString(),
                                                            rezultat.srb[3] + ": " + rezultat.stat[3].ToString(),
                                                            rezultat.srb[4] + ": " + rezultat.stat[4].ToString(),
                                                            rezultat.srb[5] + ": " + rezultat.stat[5].ToString(),
                                                            rezultat.srb[6] + ": " + rezultat.stat[6].ToString(),
                                                            rezultat.srb[7] + ": " + rezultat.stat[7].ToString(),
                                                            rezultat.srb[8] + ": " + rezultat.stat[8].ToString(),
                                                            rezultat.srb[9] + ": " + rezultat.stat[9].ToString(),
                                                            rezultat.srb[10] + ": " + rezultat.stat[10].ToString()
                        };

                        System.Windows.Forms.MessageBoxEx.Show(string.Join(Environment.NewLine, prikaz),"eFakture Link RS", MessageBoxButtons.OK, MessageBoxIcon.Information, 20000);
                    }
                    else
                    {
                        // Shown when ImaLicence returns false. The day loop is skipped entirely,
                        // so nothing is downloaded or counted.
                        MessageBox.Show("Proverite internet vezu. Pokrenite ponovo program ili restart računara. Ako i dalje vidite ovu poruku, Licenca je istekla, molimo Vas da pozovete 0601234567!", "Poruka Efakture Link RS");
                    }
                    // Runs after either branch, so the balloon appears even when the license check
                    // failed.
                    notifyIcon1.ShowBalloonTip(5000, " E Fakture LINK RS", "Datumi tekuće godine procesuirani i ulazne fakture arhivirane.", ToolTipIcon.Info);
                }
                catch (Exception e)
                {
                    Log.Upis_u_log("Greška pri sinhronizaciji 5:" + e.Message, "");
                    // Rethrowing turns the failure into er.Error for the completion handler. The
                    // finally block below still runs first and clears the busy flag.
                    throw;
                }
                finally
                {
                    // Cleared in finally so that a failed run does not leave every later run
                    // blocked by the flag.
                    ukljucenaSinhronizacija = false;
                }

                ukljucenaSinhronizacija = false;
            }
        }
        /// <summary>
        /// First pass. For each day it calls PostmanPOSTPurchaseInvoicesChangesOnDate, which lists
        /// all purchase-invoice ids of that day in a single query and archives each invoice by
        /// status and supplier. It returns true on every path, including when the busy flag made it
        /// skip, so callers cannot tell a skipped run from a finished one.
        /// </summary>
        private bool ProveraParallelDolazneFakture( DateTime startDate, DateTime endDate, string pib)
        {
            string okruzenje = "";
            if (ukljucenaSinhronizacija == false)
            {
                ukljucenaSinhronizacija = true;
                try
                {
                    FakturaTXT faktura = new FakturaTXT();
                    for (int i = 0; i < Class1.ListaParametara.Count; i++)
                    {
                        if (pib.IndexOf(Class1.ListaParametara[i].PIB) == 0)
                        {
                            faktura.FirmAPIB = pib;
                            faktura.ApiKey = Class1.ListaParametara[i].ApiKey;
                            okruzenje = Class1.ListaParametara[i].Okruzenje;

                        }
                    }
                    if (ImaLicence(pib, "sinhronizacija"))
                    {
                        DateTime danD = startDate;

                        do
                        {
                            string danDString = danD.Year.ToString() + "-" + danD.Month.ToString() + "-" + danD.Day.ToString();
                            // Per-day try. Without it, one day's exception, such as a downloaded
                            // file that cannot be read back or decoded, would end the whole range.
                            // With it, the failure is logged and the loop moves on to the next
                            // day.
                            try
                            {
                                PostmanPOSTPurchaseInvoicesChangesOnDate(danDString, notifyIcon1, "Dolazne fakture modul", faktura.ApiKey, faktura);
                            }
                            catch (Exception ex)
                            {
                                Log.Upis_u_log("Greška pri sinhonizaciji dolaznih faktura! Dolazne fakture modul! DolazneFakture.cs-327: " + ex.Message, "");
                            }
                            danD = danD.AddDays(1);
                        } while (danD.CompareTo(endDate) <= 0);
                    }
                    else
                    {
                        MessageBox.Show("Proverite internet vezu. Pokrenite ponovo program ili restart računara. Ako i dalje vidite ovu poruku, Licenca je istekla, molimo Vas da pozovete 0601234567!", "Poruka Efakture Link RS");
                    }
                    notifyIcon1.ShowBalloonTip(5000, " E Fakture LINK RS", "Datumi tekuće godine procesuirani i ulazne fakture arhivirane.", ToolTipIcon.Info);
                }
                catch (Exception e)
                {
                    // Errors outside the per-day loop, such as one thrown by the license check,
                    // are only logged here. This pass never reports failure to the worker.
                    Log.Upis_u_log("Greška pri sinhronizaciji 6:" + e.Message, "");
                }
                finally
                {
                    ukljucenaSinhronizacija = false;
                }

                ukljucenaSinhronizacija = false;
            }
            return true;
        }

        /// <summary>
        /// Returns true without any network call unless Class1.Okruzenje reports PRODUKCIJA for
        /// this PIB. In production it sends a GET with the PIB and usage in the query string, and
        /// sets the result to true once that call returns. An exception from the environment lookup
        /// or from the request is logged and leaves the result false.
        /// </summary>
        private static bool ImaLicence(string PIB, string usage)
        {
            bool imalicenci = false;
            try
            {
                string okr = Class1.Okruzenje(PIB);
                if (okr.IndexOf("PRODUKCIJA") >= 0)
                {
                    var klient = new RestClient("https://licenca.example/klijenti-efakture-link/api/update.php?pib=" + PIB + "&usage=" + usage);
                    klient.Timeout = -1;
                    var zahtev = new RestRequest(Method.GET);
                    IRestResponse odgovor = null;
                    int brojac = 0;
                    // brojac reaches 1 after the first pass of this loop, so the request is sent
                    // once, and the OK check only leaves that same pass early.
                    do
                    {
                        odgovor = klient.Execute(zahtev);
                        imalicenci = true;
                        brojac++;
                        if (odgovor.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            break;
                        }
                    } while (brojac < 1);
                }
                else
                {
                    imalicenci = true;
                }
            }
            catch (Exception e)
            {
                Log.Upis_u_log("Provera licence pri sinhronizaciji - " + e.Message, "SINHRONIZACIJA: ");
            }
            return imalicenci;
        }

        /// <summary>
        /// Archives outgoing (sales) invoices for one day, querying each of nine statuses
        /// separately. For each status whose id query answers OK, it empties that status folder and
        /// its xml and pdf subfolders, downloads every listed invoice XML, writes copies, extracts
        /// the embedded PDFs and appends a log entry. It returns the two status arrays and the
        /// per-status id counts.
        /// </summary>
        private static Tuple<string[], string[], long[]> PostmanPOSTSalesInvoicesOnDate(string onDateString, NotifyIcon notifyIcon1, string apiKey, FakturaTXT faktura)
        {
            //OVDE UBACUJEMO IZLAZNE FAKTURE SINHORNIZACIJE
            string[] statusEn = new string[] { "New", "Draft", "Sent", "Mistake", "Sending", "Approved", "Rejected", "Cancelled", "Storno" };
            // Index-aligned with statusEn: statusSrb[k] names the folder for statusEn[k], and
            // brojac[k] receives the id count for that status. All three arrays have nine entries.
            string[] statusSrb = new string[] { "Nova", "Nacrt", "Poslato", "Greska", "Slanje", "Odobreno", "Odbijeno", "Otkazana", "Stornirano" };
            long[] brojac = new long[9];
            // Only a value containing PRODUKCIJA selects the production host below. Any other
            // value, including DEMO, uses the demo host.
            string okruzenje = Class1.Okruzenje(faktura.FirmAPIB);
            #region Slanje-upita
            // Captured once. The log timestamps and every fallback file name made during this call
            // use this instant, so two fallback writes into the same folder within one call get
            // the same name and the later one overwrites the earlier.
            DateTime Vreme = DateTime.Now;
            // A single cookie container is shared by all id queries of this call, so cookies set
            // by one response are sent with the next query.
            var cookieContainer = new CookieContainer();
            bool up = false;
            // up marks an OK id query for the current status, and power counts attempts at it.
            // Both are reset for each status, so every status gets its own budget of up to 11
            // attempts, power 0 through 10.
            int power = 0;
            string outfilepath = "..\\arhiva\\izlazni\\" + faktura.FirmAPIB + "\\SEF";
            for (int i = 0; i < statusEn.Length; i++)
            {
                up = false;
                power = 0;
                do
                {
                    // The demo client is built first and replaced when the environment is
                    // production. Both clients get the same status and the same one-day range as
                    // dateFrom and dateTo.
                    var client = new RestClient("https://demoefaktura.mfin.gov.rs/api/publicApi/sales-invoice/ids?status=" + statusEn[i] + "&dateFrom=" + onDateString + "&dateTo=" + onDateString)
                    { Authenticator = new HttpBasicAuthenticator("ApiKey", apiKey), CookieContainer = cookieContainer };
                    if (okruzenje.Contains("PRODUKCIJA"))
                    {
                        client = new RestClient("https://efaktura.mfin.gov.rs/api/publicApi/sales-invoice/ids?status=" + statusEn[i] + "&dateFrom=" + onDateString + "&dateTo=" + onDateString)
                        { Authenticator = new HttpBasicAuthenticator("ApiKey", apiKey), CookieContainer = cookieContainer };
                    }
                    client.Timeout = -1;
                    var request = new RestRequest(Method.POST);
                    // The key travels twice: as the password of a basic-auth pair whose user name
                    // is ApiKey, and as an ApiKey header.
                    request.AddHeader("ApiKey", apiKey);
                    IRestResponse response = client.Execute(request);
                    // A fixed pause after every id query, OK or not, so this method issues at most
                    // about one id query per second.
                    Thread.Sleep(1001);
                    string statusOdgovora = response.StatusCode.ToString();
                    if (okruzenje.Contains("PRODUKCIJA"))
                    {
                        Log.Upis_u_log("https://efaktura.mfin.gov.rs/api/publicApi/sales-invoice/ids?status=" + statusEn[i] + "&dateFrom=" + onDateString + "&dateTo=" + onDateString, "Dolazne fakture modul");
                    }
                    else
                    {
                        Log.Upis_u_log("https://demoefaktura.mfin.gov.rs/api/publicApi/sales-invoice/ids?status=" + statusEn[i] + "&dateFrom=" + onDateString + "&dateTo=" + onDateString, "Dolazne fakture modul");
                    }
                    Log.Upis_u_log("Status code: " + response.StatusCode.ToString() + " - " + response.ErrorMessage, "Dolazne fakture modul");
                    // Only an OK response is parsed. Its body must deserialize into InvoiceIDs
                    // with a non-null SalesInvoiceIds array; otherwise the Length reads below
                    // throw, and since there is no try around them, the exception leaves this
                    // method.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        up = true;
                        InvoiceIDs kljucevi = JsonConvert.DeserializeObject<InvoiceIDs>(response.Content);
                        // Creates the folder chain one level at a time: the PIB folder, then SEF,
                        // then the Serbian status name. novOutFilePath keeps the SEF level, where
                        // flat copies named by status prefix are written.
                        outfilepath = "..\\arhiva\\izlazni\\" + faktura.FirmAPIB;
                        if (!Directory.Exists(outfilepath))
                        {
                            Directory.CreateDirectory(outfilepath);
                        }
                        outfilepath = "..\\arhiva\\izlazni\\" + faktura.FirmAPIB + "\\SEF";
                        string novOutFilePath = outfilepath;

                        if (!Directory.Exists(outfilepath))
                        {
                            Directory.CreateDirectory(outfilepath);
                        }

                        outfilepath = "..\\arhiva\\izlazni\\" + faktura.FirmAPIB + "\\SEF\\" + statusSrb[i];
                        if (!Directory.Exists(outfilepath))
                        {
                            Directory.CreateDirectory(outfilepath);
                        }
                        //Clean directory before filling
                        DirectoryInfo dir = new DirectoryInfo(outfilepath);
                        // Deletes only files directly in the status folder. Subfolders and their
                        // files are untouched here; xml and pdf are emptied by the next two
                        // blocks, and per-supplier folders under pdf keep their files. A locked
                        // file ends the loop at that file with a warning, so the files after it
                        // stay in place.
                        try
                        {
                            foreach (FileInfo fi in dir.GetFiles())
                            {
                                fi.Delete();
                            }
                        }catch(Exception e)
                        {
                            MessageBox.Show("Upozorenje! Zatvorite fajlove faktura!!! Sinhronizacija dolaznih faktura nije korektna - fajl fakture je otvoren drugim programom i ne može se sinhronizovati! " + e.Message);
                        }
                        string xmlFolder = outfilepath + "\\xml";
                        if (!Directory.Exists(xmlFolder))
                        {
                            Directory.CreateDirectory(xmlFolder);
                        }
                        dir = new DirectoryInfo(xmlFolder);
                        //Clean directory before filling
                        try
                        {
                            foreach (FileInfo fi in dir.GetFiles())
                            {
                                fi.Delete();
                            }
                        }catch(Exception e)
                        {
                            MessageBox.Show("Upozorenje! Zatvorite fajlove faktura!!! Sinhronizacija dolaznih faktura nije korektna - fajl fakture je otvoren drugim programom i ne može se sinhronizovati! " + e.Message);

                        }
                        string pdfFolder = outfilepath + "\\pdf";
                        if (!Directory.Exists(pdfFolder))
                        {
                            Directory.CreateDirectory(pdfFolder);
                        }
                        dir = new DirectoryInfo(pdfFolder);
                        //Clean directory before filling
                        try
                        {
                            foreach (FileInfo fi in dir.GetFiles())
                            {
                                fi.Delete();
                            }
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("Upozorenje! Zatvorite fajlove faktura!!! Sinhronizacija dolaznih faktura nije korektna - fajl fakture je otvoren drugim programom i ne može se sinhronizovati! " + e.Message);
                        }
                        // The count is the number of ids listed, recorded before any download. It
                        // does not depend on how many XML downloads succeed.
                        brojac[i] = kljucevi.SalesInvoiceIds.Length;
                        for (int j = 0; j < kljucevi.SalesInvoiceIds.Length; j++)
                        {
                            // Each invoice XML is fetched by id with a GET. A response other than
                            // OK is skipped without a log entry, and the loop moves on to the next
                            // id.
                            var klientFaktura = new RestClient("https://demoefaktura.mfin.gov.rs/api/publicApi/sales-invoice/xml?invoiceId=" + kljucevi.SalesInvoiceIds[j].ToString());
                            if (okruzenje.Contains("PRODUKCIJA"))
                            {
                                klientFaktura = new RestClient("https://efaktura.mfin.gov.rs/api/publicApi/sales-invoice/xml?invoiceId=" + kljucevi.SalesInvoiceIds[j].ToString());
                            }
                            klientFaktura.Timeout = -1;
                            var zahtev = new RestRequest(Method.GET);
                            zahtev.AddHeader("ApiKey", apiKey);
                            zahtev.AlwaysMultipartFormData = true;
                            IRestResponse odgovor = klientFaktura.Execute(zahtev);
                            // A half-second pause after each invoice download, shorter than the
                            // pause after an id query.
                            Thread.Sleep(501);
                            if (odgovor.StatusCode == System.Net.HttpStatusCode.OK)
                            {
                                byte[] fajl = odgovor.RawBytes;
                                // The header is looked up under two spellings only. The file name
                                // comes from its filename parameter, so the server decides the
                                // base name of every archived file.
                                var header = odgovor.Headers.FirstOrDefault(x => x.Name == "Content-Disposition" || x.Name == "content-disposition")?.Value;
                                String headerString = Convert.ToString(header);
                                ContentDisposition disposition = new ContentDisposition(headerString);
                                string Filename = disposition.FileName;
                                // Replaces separators and several special characters in the
                                // server-supplied name with underscores. Each Replace already
                                // covers every occurrence, so each loop body runs once. Other
                                // characters are left to FilterFilePath and to the timestamp
                                // fallback below.
                                do
                                {
                                    Filename = Filename.Replace("/", "_");
                                } while (Filename.Contains("/"));
                                do
                                {
                                    Filename = Filename.Replace("!", "_");
                                } while (Filename.Contains("!"));
                                do
                                {
                                    Filename = Filename.Replace("@", "_");
                                } while (Filename.Contains("@"));
                                do
                                {
                                    Filename = Filename.Replace("#", "_");
                                } while (Filename.Contains("#"));
                                do
                                {
                                    Filename = Filename.Replace("$", "_");
                                } while (Filename.Contains("$"));
                                do
                                {
                                    Filename = Filename.Replace("%", "_");
                                } while (Filename.Contains("%"));
                                do
                                {
                                    Filename = Filename.Replace("\\", "_");
                                } while (Filename.Contains("\\"));
                                do
                                {
                                    Filename = Filename.Replace("\"", "_");
                                } while (Filename.Contains("\""));
                                string poredjenjeStatusa = Filename;

                                // The folder chain is checked again for every invoice, so the
                                // folders exist before each write even if something removed them
                                // in between.
                                outfilepath = "..\\arhiva\\izlazni\\" + faktura.FirmAPIB;
                                if (!Directory.Exists(outfilepath))
                                {
                                    Directory.CreateDirectory(outfilepath);
                                }
                                outfilepath = "..\\arhiva\\izlazni\\" + faktura.FirmAPIB + "\\SEF";
                                if (!Directory.Exists(outfilepath))
                                {
                                    Directory.CreateDirectory(outfilepath);
                                }
                                outfilepath = "..\\arhiva\\izlazni\\" + faktura.FirmAPIB + "\\SEF\\" + statusSrb[i];
                                if (!Directory.Exists(outfilepath))
                                {
                                    Directory.CreateDirectory(outfilepath);
                                }
                                xmlFolder = outfilepath + "\\xml";
                                if (!Directory.Exists(xmlFolder))
                                {
                                    Directory.CreateDirectory(xmlFolder);
                                }
                                pdfFolder = outfilepath + "\\pdf";
                                if (!Directory.Exists(pdfFolder))
                                {
                                    Directory.CreateDirectory(pdfFolder);
                                }
                                string imeFajla2 = Filename;
                                // Strips the last four characters, the extension, and appends
                                // three underscores and the id. Example: the header name
                                // Faktura-12.xml with id 345 gives xml\Faktura-12___345.xml. A
                                // name shorter than four characters makes Substring throw.
                                Filename = xmlFolder + "\\" + Filename.Substring(0, Filename.Length - 4) + "___" + kljucevi.SalesInvoiceIds[j].ToString() + ".xml";
                                // The per-status PDF path has no attachment number, so when an
                                // invoice has several attachments, each write replaces the
                                // previous one and the last attachment remains.
                                string imeFajla2Pdf = pdfFolder + "\\" + imeFajla2.Substring(0, imeFajla2.Length - 4) + "___" + kljucevi.SalesInvoiceIds[j].ToString() + ".pdf";
                                // Flat SEF-level copy. It takes the file part of Filename without
                                // .xml and puts the status in front. Example:
                                // xml\Faktura-12___345.xml under status Nova gives
                                // SEF\Nova-Faktura-12___345.xml.
                                string tmpFileName2 = novOutFilePath + "\\" + statusSrb[i] + "-" + Filename.Substring(Filename.LastIndexOf("\\") + 1, Filename.Length - 4 - Filename.LastIndexOf("\\") - 1) + ".xml";
                                try
                                {
                                    // Filtering happens inside the try, so Filename already holds
                                    // the filtered path if a write fails. The fallback then keeps
                                    // that directory and replaces only the file name.
                                    Filename = FilterFilePath(Filename);
                                    tmpFileName2 = FilterFilePath(tmpFileName2);

                                    File.WriteAllBytes(Filename, fajl);
                                    File.WriteAllBytes(tmpFileName2, fajl);
                                }
                                catch (Exception e)
                                {
                                    Log.Upis_u_log("Fajl ima nepodržane karaktere u nazivu! " + Filename + " " + e.Message, "Dolazne fakture modul");
                                    // The fallback name is the call's start time with unpadded
                                    // parts, year-M-d-H-m-s-ms. Both copies get the same name in
                                    // their own folders.
                                    string timestamp = Vreme.Year.ToString() + "-" + Vreme.Month.ToString() + "-" + Vreme.Day.ToString() + "-" + Vreme.Hour.ToString() + "-" + Vreme.Minute.ToString() + "-" + Vreme.Second.ToString() + "-" + Vreme.Millisecond.ToString();
                                    string TmpFileName = Filename.Substring(0, Filename.LastIndexOf("\\") + 1) + timestamp + ".xml";
                                    string tmpFileNameO = tmpFileName2.Substring(0, tmpFileName2.LastIndexOf("\\") + 1) + timestamp + ".xml";
                                    try
                                    {
                                        Log.Upis_u_log("Fajl ima nepodržane karaktere u nazivu! " + Filename + " " + e.Message, "Dolazne fakture modul");
                                        File.WriteAllBytes(TmpFileName, fajl);
                                        File.WriteAllBytes(tmpFileNameO, fajl); //sef arhiva
                                        // Filename is redirected only when both fallback writes
                                        // succeed, so the read-back below opens a file that was
                                        // actually written.
                                        Filename = TmpFileName;
                                    }
                                    catch (Exception f)
                                    {
                                        Log.Upis_u_log("Fajl ima nepodržane karaktere u nazivu! " + TmpFileName + " " + f.Message, "Dolazne fakture modul");
                                    }
                                }
                                if (okruzenje.Contains("PRODUKCIJA"))
                                {
                                    Log.Upis_u_log("https://efaktura.mfin.gov.rs/api/publicApi/sales-invoice/xml?invoiceId=" + statusEn[i], "SINHRONIZACIJA IZLAZNIH: ");
                                }
                                else
                                {
                                    Log.Upis_u_log("https://demoefaktura.mfin.gov.rs/api/publicApi/sales-invoice/xml?invoiceId=" + statusEn[i], "SINHRONIZACIJA IZLAZNIH: ");
                                }
                                Log.Upis_u_log("Fajl: " + Filename, "Dolazne fakture modul");
                                // The XML is read back line by line from disk. If no copy was
                                // written, this read throws, and the exception leaves the method.
                                string[] ftext = System.IO.File.ReadAllLines(Filename);
                                int brojacPDF = 0;
                                string klient = "";
                                string tmpKlient = "";

                                for (int k = 0; k < ftext.Length; k++)
                                {
                                    // Looks for the first line that contains the supplier-party
                                    // opening tag after column 0. The klient.Length check keeps
                                    // this to the first supplier block found in the file.
                                    if (ftext[k].IndexOf("<cac:AccountingSupplierParty>") > 0 && klient.Length == 0)
                                    {
                                        int tt = ftext[k].IndexOf(">");
                                        int tt2 = ftext[k].IndexOf("</cbc:Name");
                                        int k3 = 0;
                                        // Joins lines from the opening-tag line through the line
                                        // holding the closing tag. If the closing tag is missing,
                                        // the index runs past the end of ftext and throws.
                                        do
                                        {
                                            klient += ftext[k + k3];
                                            k3++;
                                        } while (ftext[k + k3 - 1].IndexOf("</cac:AccountingSupplierParty>") < 0);
                                        // Tries name sources in order: cbc:Name, then
                                        // cbc:RegistrationName, then cbc:CompanyID, then
                                        // cbc:EndpointID. The offsets 10, 22 and 15 are the
                                        // lengths of those opening tags. A missing closing tag
                                        // makes Substring(0, -1) throw, which moves on to the next
                                        // source; a failure at EndpointID leaves the method.
                                        try
                                        {
                                            tmpKlient = klient;
                                            klient = klient.Substring(klient.IndexOf("<cbc:Name>") + 10);
                                            klient = klient.Substring(0, klient.IndexOf("</cbc:Name>"));
                                        }
                                        catch (Exception e)
                                        {
                                            //<cbc:RegistrationName>
                                            try
                                            {
                                                klient = tmpKlient;
                                                klient = klient.Substring(klient.IndexOf("<cbc:RegistrationName>") + 22);
                                                klient = klient.Substring(0, klient.IndexOf("</cbc:RegistrationName>"));
                                            }
                                            catch (Exception d)
                                            {
                                                try
                                                {
                                                    Log.Upis_u_log("XML nema ime pošiljaoca! " + d.Message, "SINHRONIZACIJA: ");
                                                    klient = tmpKlient;
                                                    klient = klient.Substring(klient.IndexOf("<cbc:CompanyID>") + 15);
                                                    klient = klient.Substring(0, klient.IndexOf("</cbc:CompanyID>"));
                                                }
                                                catch (Exception n)
                                                {
                                                    Log.Upis_u_log("XML nema pib u CompanyID! " + n.Message, "SINHRONIZACIJA: ");
                                                    klient = tmpKlient;
                                                    // Skips 32 characters from the start of the
                                                    // EndpointID tag before cutting at its closing tag.
                                                    klient = klient.Substring(klient.IndexOf("<cbc:EndpointID") + 32);
                                                    klient = klient.Substring(0, klient.IndexOf("</cbc:EndpointID>"));
                                                }
                                            }

                                        }
                                        // Turns the name into a folder name. It removes separators
                                        // and punctuation, turns &amp; into " and " before any
                                        // bare & is dropped, trims, and then joins words with
                                        // hyphens. Example: A &amp; B d.o.o. becomes
                                        // A--and--B-doo.
                                        do
                                        {
                                            klient = klient.Replace("/", "");
                                        } while (klient.Contains("/"));
                                        do
                                        {
                                            klient = klient.Replace("!", "");
                                        } while (klient.Contains("!"));
                                        do
                                        {
                                            klient = klient.Replace("@", "");
                                        } while (klient.Contains("@"));
                                        do
                                        {
                                            klient = klient.Replace("#", "");
                                        } while (klient.Contains("#"));
                                        do
                                        {
                                            klient = klient.Replace("$", "");
                                        } while (klient.Contains("$"));
                                        do
                                        {
                                            klient = klient.Replace("&amp;", " and ");
                                        } while (klient.Contains("&amp;"));
                                        do
                                        {
                                            klient = klient.Replace("&", "");
                                        } while (klient.Contains("&"));
                                        do
                                        {
                                            klient = klient.Replace("%", "");
                                        } while (klient.Contains("%"));
                                        do
                                        {
                                            klient = klient.Replace("\\", "");
                                        } while (klient.Contains("\\"));
                                        do
                                        {
                                            klient = klient.Replace("\"", "");
                                        } while (klient.Contains("\""));
                                        do
                                        {
                                            klient = klient.Replace(".", "");
                                        } while (klient.Contains("."));
                                        do
                                        {
                                            klient = klient.Replace(",", "");
                                        } while (klient.Contains(","));
                                        do
                                        {
                                            klient = klient.Replace(";", "");
                                        } while (klient.Contains(";"));
                                        do
                                        {
                                            klient = klient.Replace(":", "");
                                        } while (klient.Contains(";"));
                                        do
                                        {
                                            klient = klient.Replace("?", "");
                                        } while (klient.Contains("?"));
                                        klient = klient.Trim();
                                        do
                                        {
                                            klient = klient.Replace(" ", "-");
                                        } while (klient.Contains(" "));
                                        Log.Upis_u_log("Klijent:" + klient, "SINHRONIZACIJA 6: ");
                                    }
                                }
                                // Per-supplier PDF folder under the status pdf folder. An empty or
                                // one-character name falls back to the pdf folder itself.
                                string distpdf = outfilepath + "\\pdf" + (klient.Length > 1 ? "\\" + klient : "");
                                if (!Directory.Exists(distpdf))
                                {
                                    Directory.CreateDirectory(distpdf);
                                }

                                for (int l = 0; l < ftext.Length; l++)
                                {
                                    // Each line that mentions application/pdf after column 0 is
                                    // treated as one attachment. Its base64 payload must sit on
                                    // that same line, between the first > and the closing tag.
                                    if (ftext[l].IndexOf("application/pdf") > 0)
                                    {
                                        string pom = "";
                                        string linijaPom = ftext[l];
                                        // Two envelope forms are recognised: env:DocumentPdf and
                                        // cbc:EmbeddedDocumentBinaryObject. The second check runs
                                        // last, so when a line holds both closing tags, its result
                                        // wins. The > 20 test requires the closing tag to start
                                        // after column 20.
                                        if (ftext[l].LastIndexOf("</env:DocumentPdf>") > 20)
                                        {
                                            int ii1 = ftext[l].IndexOf(">");
                                            int ii = ftext[l].IndexOf("</env:DocumentPdf");
                                            pom = ftext[l].Substring(ftext[l].IndexOf(">") + 1);
                                            pom = pom.Substring(0, pom.LastIndexOf("</env:DocumentPdf>"));
                                        }
                                        if (ftext[l].LastIndexOf("</cbc:EmbeddedDocumentBinaryObject>") > 20)
                                        {
                                            int ii1 = ftext[l].IndexOf(">");
                                            int ii = ftext[l].IndexOf("</cbc:Embedded");
                                            pom = ftext[l].Substring(ftext[l].IndexOf(">") + 1);
                                            pom = pom.Substring(0, pom.LastIndexOf("</cbc:EmbeddedDocumentBinaryObject>"));
                                        }
                                        // Removes a CDATA wrapper by skipping the nine characters
                                        // of its opening marker and dropping the last three
                                        // characters, the closing marker.
                                        if (pom.Contains("<![CDATA["))
                                        {
                                            pom = pom.Substring(pom.IndexOf("<![CDATA[") + 9);
                                            pom = pom.Substring(0, pom.Length - 3);
                                        }
                                        // Invalid base64 throws FormatException here. It is not
                                        // caught inside this method, so it ends the processing of
                                        // the day.
                                        byte[] encodedDataAsBytesZaPDF = System.Convert.FromBase64String(pom);

                                        // Attachment names combine the day string, the header
                                        // name, a zero-based prilog counter and the id. Example:
                                        // Faktura-12.xml, first attachment, id 345 gives
                                        // <day>-Faktura-12___prilog-0__345.pdf in the status pdf
                                        // folder and in the supplier folder. The SEF-level copy
                                        // instead starts with the status and supplier.
                                        string nova2FilePathPdf = pdfFolder + "\\" + onDateString + "-" + imeFajla2.Substring(0, imeFajla2.Length - 4) + "___prilog-" + brojacPDF + "__" + kljucevi.SalesInvoiceIds[j].ToString() + ".pdf";
                                        string novaFilePathPdf = distpdf + "\\" + onDateString + "-" + imeFajla2.Substring(0, imeFajla2.Length - 4) + "___prilog-" + brojacPDF + "__" + kljucevi.SalesInvoiceIds[j].ToString() + ".pdf";
                                        //za SEF arhivu
                                        string tmpFileName2Pdf = novOutFilePath + "\\" + statusSrb[i] + "-" + klient + "-" + imeFajla2.Substring(0, imeFajla2.Length - 4) + "__prilog-" + brojacPDF + "__" + kljucevi.SalesInvoiceIds[j].ToString() + ".pdf";

                                        brojacPDF++;
                                        // All four paths are filtered and written together. The
                                        // first failure skips the remaining writes, and the
                                        // fallback then writes all four again with the call
                                        // timestamp inserted before .pdf. An exception inside the
                                        // fallback is not caught.
                                        try
                                        {
                                            nova2FilePathPdf = FilterFilePath(nova2FilePathPdf);
                                            novaFilePathPdf = FilterFilePath(novaFilePathPdf);
                                            tmpFileName2Pdf = FilterFilePath(tmpFileName2Pdf);
                                            imeFajla2Pdf = FilterFilePath(imeFajla2Pdf);
                                            //Save the Byte Array as File.
                                            File.WriteAllBytes(nova2FilePathPdf, encodedDataAsBytesZaPDF);
                                            File.WriteAllBytes(novaFilePathPdf, encodedDataAsBytesZaPDF);
                                            File.WriteAllBytes(tmpFileName2Pdf, encodedDataAsBytesZaPDF); //arhiva u sef folderu
                                            File.WriteAllBytes(imeFajla2Pdf, encodedDataAsBytesZaPDF); // arhiva u sef folderu po statusu
                                        }
                                        catch (Exception e)
                                        {
                                            Log.Upis_u_log("Fajl je otvoren, nije moguće upisati ga ponovo! " + nova2FilePathPdf + " " + e.Message, "Dolazne fakture modul");
                                            string timestamp = Vreme.Year.ToString() + "-" + Vreme.Month.ToString() + "-" + Vreme.Day.ToString() + "-" + Vreme.Hour.ToString() + "-" + Vreme.Minute.ToString() + "-" + Vreme.Second.ToString() + "-" + Vreme.Millisecond.ToString();
                                            File.WriteAllBytes(nova2FilePathPdf.Substring(0, nova2FilePathPdf.LastIndexOf(".pdf")) + "-" + timestamp + ".pdf", encodedDataAsBytesZaPDF);
                                            File.WriteAllBytes(novaFilePathPdf.Substring(0, novaFilePathPdf.LastIndexOf(".pdf")) + "-" + timestamp + ".pdf", encodedDataAsBytesZaPDF);
                                            File.WriteAllBytes(tmpFileName2Pdf.Substring(0, tmpFileName2Pdf.LastIndexOf(".pdf")) + "-" + timestamp + ".pdf", encodedDataAsBytesZaPDF);
                                            File.WriteAllBytes(imeFajla2Pdf.Substring(0, imeFajla2Pdf.LastIndexOf(".pdf")) + "-" + timestamp + ".pdf", encodedDataAsBytesZaPDF);
                                        }
                                    }
                                }
                            }
                        }
                        // Monthly log named from the call's start time with an unpadded month. One
                        // entry is appended for each status that answered OK, even when it listed
                        // no ids.
                        string rezultatLoga = "..\\prihvat\\infoOPristiglimFakturama-upit-" + Vreme.Year.ToString() + "-" + Vreme.Month.ToString() + ".txt";
                        Log.Upis_u_log(rezultatLoga, "Dolazne fakture modul");
                        using (StreamWriter sw = File.AppendText(rezultatLoga))
                        {
                            sw.WriteLine("STATUS: " + response.StatusCode.ToString());
                            Log.Upis_u_log("STATUS: " + response.StatusCode.ToString(), "Dolazne fakture modul");
                            string pomPoruka = response.Content;
                            // The body is shortened only when it is longer than 1003 characters,
                            // and then to 1000. A 1003-character body is kept whole, while a
                            // 1004-character body is cut to 1000. The general log always receives
                            // the full body.
                            if (pomPoruka.Length > 1003)
                            {
                                pomPoruka = pomPoruka.Substring(0, 1000);
                            }
                            sw.WriteLine("PORUKA: " + pomPoruka);
                            Log.Upis_u_log("PORUKA: " + response.Content, "Dolazne fakture modul");
                            sw.WriteLine("OKRUZENJE: " + okruzenje);
                            Log.Upis_u_log("OKRUZENJE: " + okruzenje, "Dolazne fakture modul");
                            sw.WriteLine("PIB: " + faktura.FirmAPIB);
                            Log.Upis_u_log("PIB: " + faktura.FirmAPIB, "INFO");
                            sw.WriteLine("DATUM PRISTUPA: " + onDateString);
                            Log.Upis_u_log("DATUM PRISTUPA: " + onDateString, "Dolazne fakture modul");
                            sw.WriteLine("DATUM I VREME:" + Vreme.Day.ToString() + "." + Vreme.Month.ToString() + "." + Vreme.Year.ToString() + " " + Vreme.Hour.ToString() + ":" + Vreme.Minute.ToString() + ":" + Vreme.Second.ToString() + ":" + Vreme.Millisecond.ToString());
                            Log.Upis_u_log("DATUM I VREME:" + Vreme.Day.ToString() + "." + Vreme.Month.ToString() + "." + Vreme.Year.ToString() + " " + Vreme.Hour.ToString() + ":" + Vreme.Minute.ToString() + ":" + Vreme.Second.ToString() + ":" + Vreme.Millisecond.ToString(), "Dolazne fakture modul");
                            sw.WriteLine("--------------------------");
                            Log.Upis_u_log("--------------------------", "Dolazne fakture modul");
                            sw.WriteLine(" ");
                            Log.Upis_u_log(" ", "Dolazne fakture modul");
                            sw.Flush();
                            sw.Close();
                        }
                    }
                    else if (power == 0 || power == 1)
                    {
                        string rezultatLoga = "..\\prihvat\\infoopristiglimfakturama.txt";
                        Log.Upis_u_log(rezultatLoga, "Dolazne fakture modul");
                        using (StreamWriter sw = File.AppendText(rezultatLoga))
                        {
                            sw.WriteLine("STATUS: " + response.StatusCode.ToString());
                            Log.Upis_u_log("STATUS: " + response.StatusCode.ToString(), "Dolazne fakture modul");
                            string pomPoruka = response.Content;
                            if (pomPoruka.Length > 1003)
                            {
                                pomPoruka = pomPoruka.Substring(0, 1000);
                            }
                            sw.WriteLine("PORUKA: " + pomPoruka);
                            Log.Upis_u_log("PORUKA: " + response.Content, "Dolazne fakture modul");
                            sw.WriteLine("OKRUZENJE: " + okruzenje);
                            Log.Upis_u_log("OKRUZENJE: " + okruzenje, "Dolazne fakture modul");
                            sw.WriteLine("PIB: " + faktura.FirmAPIB);
                            Log.Upis_u_log("PIB: " + faktura.FirmAPIB, "INFO");
                            sw.WriteLine("DATUM PRISTUPA: " + onDateString);
                            Log.Upis_u_log("DATUM PRISTUPA: " + onDateString, "Dolazne fakture modul");
                            sw.WriteLine("DATUM I VREME:" + Vreme.Day.ToString() + "." + Vreme.Month.ToString() + "." + Vreme.Year.ToString() + " " + Vreme.Hour.ToString() + ":" + Vreme.Minute.ToString() + ":" + Vreme.Second.ToString() + ":" + Vreme.Millisecond.ToString());
                            Log.Upis_u_log("DATUM I VREME:" + Vreme.Day.ToString() + "." + Vreme.Month.ToString() + "." + Vreme.Year.ToString() + " " + Vreme.Hour.ToString() + ":" + Vreme.Minute.ToString() + ":" + Vreme.Second.ToString() + ":" + Vreme.Millisecond.ToString(), "Dolazne fakture modul");
                            sw.WriteLine("--------------------------");
                            Log.Upis_u_log("--------------------------", "Dolazne fakture modul");
                            sw.WriteLine(" ");
                            Log.Upis_u_log(" ", "Dolazne fakture modul");
                            sw.Flush();
                            sw.Close();
                        }
                    }
                    else
                    {
                        up = false;
                    }
                    if (up)
                    {
                        break;
                    }
                    // Reached only without an OK answer. The loop ends when power reaches 11,
                    // which means 11 requests and at least 11 seconds spent on a status that never
                    // answers OK.
                    power++;
                } while (power < 11);
            }
            // Shown once per day after all nine statuses, whatever their results.
            notifyIcon1.ShowBalloonTip(5000, "eFakture Link RS", "Odlazne fakture sinhronizovane za datum " + onDateString, ToolTipIcon.Info);
            return new Tuple<string[], string[], long[]>(statusEn, statusSrb, brojac);
            #endregion
        }
        private static Tuple<string[], string[], long[]> PostmanPOSTPurchaseInvoicesOnDate(string onDateString, NotifyIcon notifyIcon1, string apiKey, FakturaTXT faktura)
        {
            // Order and length 11 must match the rezultat tuple in
            // ProveraParallelDolazneFaktureIds, which adds brojac into its totals by index.
            string[] statusEn = new string[] { "New", "Seen", "Reminded", "ReNotified", "Received", "Deleted", "Approved", "Rejected", "Cancelled", "Storno", "Unknown" };
            string[] statusSrb = new string[] { "Nova", "Pregledana", "Obavesteno", "PredIstekom", "Primljeno", "Obrisano", "Odobreno", "Odbijeno", "Otkazana", "Stornirano", "Nepoznato" };
            long[] brojac = new long[11];
            string okruzenje = Class1.Okruzenje(faktura.FirmAPIB);
            #region Slanje-upita
            DateTime Vreme = DateTime.Now;
            var cookieContainer = new CookieContainer();
            bool up = false;
            int power = 0;
            string outfilepath = "..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\SEF";
            for (int i = 0; i < statusEn.Length; i++)
            {
                up = false;
                power = 0;
                do
                {
                    // Same request setup as the sales method, pointed at the purchase-invoice id
                    // listing for one status and one day.
                    var client = new RestClient("https://demoefaktura.mfin.gov.rs/api/publicApi/purchase-invoice/ids?status=" + statusEn[i] + "&dateFrom=" + onDateString + "&dateTo=" + onDateString)
                    { Authenticator = new HttpBasicAuthenticator("ApiKey", apiKey), CookieContainer = cookieContainer };
                    if (okruzenje.Contains("PRODUKCIJA"))
                    {
                        client = new RestClient("https://efaktura.mfin.gov.rs/api/publicApi/purchase-invoice/ids?status=" + statusEn[i] + "&dateFrom=" + onDateString + "&dateTo=" + onDateString)
                        { Authenticator = new HttpBasicAuthenticator("ApiKey", apiKey), CookieContainer = cookieContainer };
                    }
                    client.Timeout = -1;
                    var request = new RestRequest(Method.POST);
                    request.AddHeader("ApiKey", apiKey);
                    IRestResponse response = client.Execute(request);
                    // A fixed pause of about one second after each id query, OK or not.
                    Thread.Sleep(1001);
                    string statusOdgovora = response.StatusCode.ToString();
                    if (okruzenje.Contains("PRODUKCIJA"))
                    {
                        Log.Upis_u_log("https://efaktura.mfin.gov.rs/api/publicApi/purchase-invoice/ids?status=" + statusEn[i] + "&dateFrom=" + onDateString + "&dateTo=" + onDateString, "Dolazne fakture modul");
                    }
                    else
                    {
                        Log.Upis_u_log("https://demoefaktura.mfin.gov.rs/api/publicApi/purchase-invoice/ids?status=" + statusEn[i] + "&dateFrom=" + onDateString + "&dateTo=" + onDateString, "Dolazne fakture modul");
                    }
                    Log.Upis_u_log("Status code: " + response.StatusCode.ToString() + " - " + response.ErrorMessage, "Dolazne fakture modul");
                    // Only an OK response is parsed, and PurchaseInvoiceIds must be non-null for
                    // the Length reads below.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        up = true;
                        InvoiceIDs kljucevi = JsonConvert.DeserializeObject<InvoiceIDs>(response.Content);
                        outfilepath = "..\\arhiva\\ulazni\\" + faktura.FirmAPIB;
                        if (!Directory.Exists(outfilepath))
                        {
                            Directory.CreateDirectory(outfilepath);
                        }
                        outfilepath = "..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\SEF";
                        string novOutFilePath = outfilepath;

                        if (!Directory.Exists(outfilepath))
                        {
                            Directory.CreateDirectory(outfilepath);
                        }

                        outfilepath = "..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\SEF\\" + statusSrb[i];
                        if (!Directory.Exists(outfilepath))
                        {
                            Directory.CreateDirectory(outfilepath);
                        }
                        DirectoryInfo dir = new DirectoryInfo(outfilepath);
                        string xmlFolder = outfilepath + "\\xml";
                        if (!Directory.Exists(xmlFolder))
                        {
                            Directory.CreateDirectory(xmlFolder);
                        }
                        dir = new DirectoryInfo(xmlFolder);
   
                        string pdfFolder = outfilepath + "\\pdf";
                        if (!Directory.Exists(pdfFolder))
                        {
                            Directory.CreateDirectory(pdfFolder);
                        }
                        dir = new DirectoryInfo(pdfFolder);
               
                        // The id count is taken before any download, so failed downloads still
                        // count.
                        brojac[i] = kljucevi.PurchaseInvoiceIds.Length;
                        for (int j = 0; j < kljucevi.PurchaseInvoiceIds.Length; j++)
                        {
                            var klientFaktura = new RestClient("https://demoefaktura.mfin.gov.rs/api/publicApi/purchase-invoice/xml?invoiceId=" + kljucevi.PurchaseInvoiceIds[j].ToString());
                            if (okruzenje.Contains("PRODUKCIJA"))
                            {
                                klientFaktura = new RestClient("https://efaktura.mfin.gov.rs/api/publicApi/purchase-invoice/xml?invoiceId=" + kljucevi.PurchaseInvoiceIds[j].ToString());
                            }
                            klientFaktura.Timeout = -1;
                            var zahtev = new RestRequest(Method.GET);
                            zahtev.AddHeader("ApiKey", apiKey);
                            zahtev.AlwaysMultipartFormData = true;
                            IRestResponse odgovor = klientFaktura.Execute(zahtev);
                            Thread.Sleep(501);
                            if (odgovor.StatusCode == System.Net.HttpStatusCode.OK)
                            {
                                byte[] fajl = odgovor.RawBytes;
                                var header = odgovor.Headers.FirstOrDefault(x => x.Name == "Content-Disposition" || x.Name == "content-disposition")?.Value;
                                String headerString = Convert.ToString(header);
                                ContentDisposition disposition = new ContentDisposition(headerString);
                                string Filename = disposition.FileName;
                                // Same replacements as in the sales method, plus * : > < |, each
                                // turned into an underscore.
                                do
                                {
                                    Filename = Filename.Replace("/", "_");
                                } while (Filename.Contains("/"));
                                do
                                {
                                    Filename = Filename.Replace("!", "_");
                                } while (Filename.Contains("!"));
                                do
                                {
                                    Filename = Filename.Replace("@", "_");
                                } while (Filename.Contains("@"));
                                do
                                {
                                    Filename = Filename.Replace("#", "_");
                                } while (Filename.Contains("#"));
                                do
                                {
                                    Filename = Filename.Replace("$", "_");
                                } while (Filename.Contains("$"));
                                do
                                {
                                    Filename = Filename.Replace("%", "_");
                                } while (Filename.Contains("%"));
                                do
                                {
                                    Filename = Filename.Replace("\\", "_");
                                } while (Filename.Contains("\\"));
                                do
                                {
                                    Filename = Filename.Replace("\"", "_");
                                } while (Filename.Contains("\""));
                                do
                                {
                                    Filename = Filename.Replace("*", "_");
                                } while (Filename.Contains("*"));
                                do
                                {
                                    Filename = Filename.Replace(":", "_");
                                } while (Filename.Contains(":"));
                                do
                                {
                                    Filename = Filename.Replace(">", "_");
                                } while (Filename.Contains(">"));
                                do
                                {
                                    Filename = Filename.Replace("<", "_");
                                } while (Filename.Contains("<"));
                                do
                                {
                                    Filename = Filename.Replace("|", "_");
                                } while (Filename.Contains("|"));
                                string poredjenjeStatusa = Filename;

                                outfilepath = "..\\arhiva\\ulazni\\" + faktura.FirmAPIB;
                                if (!Directory.Exists(outfilepath))
                                {
                                    Directory.CreateDirectory(outfilepath);
                                }
                                outfilepath = "..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\SEF";
                                if (!Directory.Exists(outfilepath))
                                {
                                    Directory.CreateDirectory(outfilepath);
                                }
                                outfilepath = "..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\SEF\\" + statusSrb[i];
                                if (!Directory.Exists(outfilepath))
                                {
                                    Directory.CreateDirectory(outfilepath);
                                }
                                xmlFolder = outfilepath + "\\xml";
                                if (!Directory.Exists(xmlFolder))
                                {
                                    Directory.CreateDirectory(xmlFolder);
                                }
                                pdfFolder = outfilepath + "\\pdf";
                                if (!Directory.Exists(pdfFolder))
                                {
                                    Directory.CreateDirectory(pdfFolder);
                                }
                                string imeFajla2 = Filename;
                                // Example: the header name Faktura-12.xml with id 345 gives
                                // xml\Faktura-12___345.xml in the status folder. A name shorter
                                // than four characters makes Substring throw.
                                Filename = xmlFolder + "\\" + Filename.Substring(0, Filename.Length - 4) + "___" + kljucevi.PurchaseInvoiceIds[j].ToString() + ".xml";
                                string imeFajla2Pdf = pdfFolder + "\\" + imeFajla2.Substring(0, imeFajla2.Length - 4) + "___" + kljucevi.PurchaseInvoiceIds[j].ToString() + ".pdf";
                                // Flat copy at the SEF level, named <status>-<name>___<id>.xml.
                                string tmpFileName2 = novOutFilePath + "\\" + statusSrb[i] + "-" +  Filename.Substring(Filename.LastIndexOf("\\") + 1, Filename.Length - 4 - Filename.LastIndexOf("\\") - 1) +  ".xml";
                                try
                                {
                                    Filename = FilterFilePath(Filename);
                                    tmpFileName2 = FilterFilePath(tmpFileName2);

                                    File.WriteAllBytes(Filename, fajl);
                                    File.WriteAllBytes(tmpFileName2, fajl);
                                }
                                catch (Exception e)
                                {
                                    Log.Upis_u_log("Fajl ima nepodržane karaktere u nazivu! " + Filename + " " + e.Message, "Dolazne fakture modul");
                                    string timestamp = Vreme.Year.ToString() + "-" + Vreme.Month.ToString() + "-" + Vreme.Day.ToString() + "-" + Vreme.Hour.ToString() + "-" + Vreme.Minute.ToString() + "-" + Vreme.Second.ToString() + "-" + Vreme.Millisecond.ToString();
                                    // Fallback names use the call's start timestamp. Filename is
                                    // switched to the fallback only after both writes succeed.
                                    string TmpFileName = Filename.Substring(0, Filename.LastIndexOf("\\") + 1) + timestamp + ".xml";
                                    string tmpFileNameO = tmpFileName2.Substring(0, tmpFileName2.LastIndexOf("\\") + 1) + timestamp + ".xml";
                                    try
                                    {
                                        Log.Upis_u_log("Fajl ima nepodržane karaktere u nazivu! " + Filename + " " + e.Message, "Dolazne fakture modul");
                                        File.WriteAllBytes(TmpFileName, fajl);
                                        File.WriteAllBytes(tmpFileNameO, fajl);
                                        Filename = TmpFileName;
                                    }
                                    catch (Exception f)
                                    {
                                        Log.Upis_u_log("Fajl ima nepodržane karaktere u nazivu! " + TmpFileName + " " + f.Message, "Dolazne fakture modul");
                                    }
                                }
                                if (okruzenje.Contains("PRODUKCIJA"))
                                {
                                    Log.Upis_u_log("https://efaktura.mfin.gov.rs/api/publicApi/purchase-invoice/xml?invoiceId=" + statusEn[i], "SINHRONIZACIJA IZLAZNIH: ");
                                }
                                else
                                {
                                    Log.Upis_u_log("https://demoefaktura.mfin.gov.rs/api/publicApi/purchase-invoice/xml?invoiceId=" + statusEn[i], "SINHRONIZACIJA IZLAZNIH: ");
                                }
                                Log.Upis_u_log("Fajl: " + Filename, "Dolazne fakture modul");
                                // Read-back from disk. If neither the normal nor the fallback
                                // write succeeded, this throws, and the exception leaves the
                                // method and reaches the counting pass's catch.
                                string[] ftext = System.IO.File.ReadAllLines(Filename);
                                int brojacPDF = 0;
                                string klient ="";
                                string tmpKlient = "";

                                for (int k = 0; k < ftext.Length; k++)
                                {
                                    // Same supplier-block scan as in the sales method: the first
                                    // supplier party found, whose lines are joined up to its
                                    // closing tag.
                                    if (ftext[k].IndexOf("<cac:AccountingSupplierParty>") > 0 && klient.Length == 0)
                                    {
                                        int tt = ftext[k].IndexOf(">");
                                        int tt2 = ftext[k].IndexOf("</cbc:Name");
                                        int k3 = 0;
                                        do
                                        {
                                            klient += ftext[k + k3];
                                            k3++;
                                        } while (ftext[k + k3 - 1].IndexOf("</cac:AccountingSupplierParty>") < 0);
                                        // Same fallback order: Name, RegistrationName, CompanyID,
                                        // then EndpointID. Each step is triggered by a Substring
                                        // that throws when a closing tag is missing.
                                        try
                                        {
                                            tmpKlient = klient;
                                            klient = klient.Substring(klient.IndexOf("<cbc:Name>") + 10);
                                            klient = klient.Substring(0, klient.IndexOf("</cbc:Name>"));
                                        }
                                        catch (Exception e)
                                        {
                                            //<cbc:RegistrationName>
                                            try
                                            {
                                                klient = tmpKlient;
                                                klient = klient.Substring(klient.IndexOf("<cbc:RegistrationName>") + 22);
                                                klient = klient.Substring(0, klient.IndexOf("</cbc:RegistrationName>"));
                                            }
                                            catch (Exception d)
                                            {
                                                try
                                                {
                                                    Log.Upis_u_log("XML nema ime pošiljaoca! " + d.Message, "SINHRONIZACIJA: ");
                                                    klient = tmpKlient;
                                                    klient = klient.Substring(klient.IndexOf("<cbc:CompanyID>") + 15);
                                                    klient = klient.Substring(0, klient.IndexOf("</cbc:CompanyID>"));
                                                }
                                                catch (Exception n)
                                                {
                                                    Log.Upis_u_log("XML nema pib u CompanyID! " + n.Message, "SINHRONIZACIJA: ");
                                                    klient = tmpKlient;
                                                    klient = klient.Substring(klient.IndexOf("<cbc:EndpointID") + 32);
                                                    klient = klient.Substring(0, klient.IndexOf("</cbc:EndpointID>"));
                                                }
                                            }

                                        }
                                        // Same sanitising as in the sales method. Example: A &amp;
                                        // B d.o.o. becomes A--and--B-doo.
                                        do
                                        {
                                            klient = klient.Replace("/", "");
                                        } while (klient.Contains("/"));
                                        do
                                        {
                                            klient = klient.Replace("!", "");
                                        } while (klient.Contains("!"));
                                        do
                                        {
                                            klient = klient.Replace("@", "");
                                        } while (klient.Contains("@"));
                                        do
                                        {
                                            klient = klient.Replace("#", "");
                                        } while (klient.Contains("#"));
                                        do
                                        {
                                            klient = klient.Replace("$", "");
                                        } while (klient.Contains("$"));
                                        do
                                        {
                                            klient = klient.Replace("&amp;", " and ");
                                        } while (klient.Contains("&amp;"));
                                        do
                                        {
                                            klient = klient.Replace("&", "");
                                        } while (klient.Contains("&"));
                                        do
                                        {
                                            klient = klient.Replace("%", "");
                                        } while (klient.Contains("%"));
                                        do
                                        {
                                            klient = klient.Replace("\\", "");
                                        } while (klient.Contains("\\"));
                                        do
                                        {
                                            klient = klient.Replace("\"", "");
                                        } while (klient.Contains("\""));
                                        do
                                        {
                                            klient = klient.Replace(".", "");
                                        } while (klient.Contains("."));
                                        do
                                        {
                                            klient = klient.Replace(",", "");
                                        } while (klient.Contains(","));
                                        do
                                        {
                                            klient = klient.Replace(";", "");
                                        } while (klient.Contains(";"));
                                        do
                                        {
                                            klient = klient.Replace(":", "");
                                        } while (klient.Contains(";"));
                                        do
                                        {
                                            klient = klient.Replace("?", "");
                                        } while (klient.Contains("?"));
                                        // The purchase side also strips * < > | from supplier
                                        // names, characters that the sales version keeps.
                                        do
                                        {
                                            klient = klient.Replace("*", "");
                                        } while (klient.Contains("*"));
                                        do
                                        {
                                            klient = klient.Replace("<", "");
                                        } while (klient.Contains("<"));
                                        do
                                        {
                                            klient = klient.Replace(">", "");
                                        } while (klient.Contains(">"));
                                        do
                                        {
                                            klient = klient.Replace("|", "");
                                        } while (klient.Contains("|"));
                                        klient = klient.Trim();
                                        do
                                        {
                                            klient = klient.Replace(" ", "-");
                                        } while (klient.Contains(" "));
                                        Log.Upis_u_log("Klijent:" + klient, "SINHRONIZACIJA 7: ");
                                    }
                                }
                                string distpdf = outfilepath + "\\pdf" + (klient.Length > 1 ? "\\" + klient : "");
                                if (!Directory.Exists(distpdf))
                                {
                                    Directory.CreateDirectory(distpdf);
                                }
                                // Per-supplier XML folder, in addition to the PDF one. A name of
                                // one character or less falls back to the xml folder itself.
                                string distxml = outfilepath + "\\xml" + (klient.Length > 1 ? "\\" + klient : "");
                                if (!Directory.Exists(distxml))
                                {
                                    Directory.CreateDirectory(distxml);
                                }

                                for (int l = 0; l < ftext.Length; l++)
                                {
                                    // Each line mentioning application/pdf after column 0 counts
                                    // as one attachment. The payload must be on that line, and a
                                    // CDATA wrapper is removed before decoding.
                                    if (ftext[l].IndexOf("application/pdf") > 0)
                                    {
                                        string pom = "";
                                        string linijaPom = ftext[l];
                                        if (ftext[l].LastIndexOf("</env:DocumentPdf>") > 20)
                                        {
                                            int ii1 = ftext[l].IndexOf(">");
                                            int ii = ftext[l].IndexOf("</env:DocumentPdf");
                                            pom = ftext[l].Substring(ftext[l].IndexOf(">") + 1);
                                            pom = pom.Substring(0, pom.LastIndexOf("</env:DocumentPdf>"));
                                        }
                                        if (ftext[l].LastIndexOf("</cbc:EmbeddedDocumentBinaryObject>") > 20)
                                        {
                                            int ii1 = ftext[l].IndexOf(">");
                                            int ii = ftext[l].IndexOf("</cbc:Embedded");
                                            pom = ftext[l].Substring(ftext[l].IndexOf(">") + 1);
                                            pom = pom.Substring(0, pom.LastIndexOf("</cbc:EmbeddedDocumentBinaryObject>"));
                                        }
                                        if (pom.Contains("<![CDATA["))
                                        {
                                            pom = pom.Substring(pom.IndexOf("<![CDATA[") + 9);
                                            pom = pom.Substring(0, pom.Length - 3);
                                        }
                                        byte[] encodedDataAsBytesZaPDF = System.Convert.FromBase64String(pom);

                                        // The three names differ only in folder and prefix. The
                                        // SEF-level copy puts the status and supplier in front,
                                        // and all of them carry the prilog counter and the id.
                                        string nova2FilePathPdf = pdfFolder + "\\" + onDateString + "-" + imeFajla2.Substring(0, imeFajla2.Length - 4) + "___prilog-" + brojacPDF + "__" + kljucevi.PurchaseInvoiceIds[j].ToString() + ".pdf";
                                        string novaFilePathPdf = distpdf + "\\" + onDateString + "-" + imeFajla2.Substring(0, imeFajla2.Length - 4) + "___prilog-" + brojacPDF + "__" + kljucevi.PurchaseInvoiceIds[j].ToString() + ".pdf";
                                        //za SEF arhivu
                                        string tmpFileName2Pdf = novOutFilePath + "\\" + statusSrb[i] + "-" + klient + "-" + imeFajla2.Substring(0, imeFajla2.Length - 4) + "__prilog-" + brojacPDF + "__" + kljucevi.PurchaseInvoiceIds[j].ToString() + ".pdf";

                                        brojacPDF++;
                                        // Any write failure triggers timestamped rewrites of all
                                        // four PDF paths. An exception inside that fallback is not
                                        // caught here.
                                        try
                                        {
                                            nova2FilePathPdf = FilterFilePath(nova2FilePathPdf);
                                            novaFilePathPdf = FilterFilePath(novaFilePathPdf);
                                            tmpFileName2Pdf = FilterFilePath(tmpFileName2Pdf);
                                            imeFajla2Pdf = FilterFilePath(imeFajla2Pdf);
                                            //Save the Byte Array as File.
                                            File.WriteAllBytes(nova2FilePathPdf, encodedDataAsBytesZaPDF);
                                            File.WriteAllBytes(novaFilePathPdf, encodedDataAsBytesZaPDF);
                                            File.WriteAllBytes(tmpFileName2Pdf, encodedDataAsBytesZaPDF); //arhiva u sef folderu
                                            File.WriteAllBytes(imeFajla2Pdf, encodedDataAsBytesZaPDF); // arhiva u sef folderu po statusu
                                        }
                                        catch (Exception e)
                                        {
                                            Log.Upis_u_log("Fajl je otvoren, nije moguće upisati ga ponovo! " + nova2FilePathPdf + " " + e.Message, "Dolazne fakture modul");
                                            string timestamp = Vreme.Year.ToString() + "-" + Vreme.Month.ToString() + "-" + Vreme.Day.ToString() + "-" + Vreme.Hour.ToString() + "-" + Vreme.Minute.ToString() + "-" + Vreme.Second.ToString() + "-" + Vreme.Millisecond.ToString();
                                            File.WriteAllBytes(nova2FilePathPdf.Substring(0, nova2FilePathPdf.LastIndexOf(".pdf")) + "-" + timestamp + ".pdf", encodedDataAsBytesZaPDF);
                                            File.WriteAllBytes(novaFilePathPdf.Substring(0, novaFilePathPdf.LastIndexOf(".pdf")) + "-" + timestamp + ".pdf", encodedDataAsBytesZaPDF);
                                            File.WriteAllBytes(tmpFileName2Pdf.Substring(0, tmpFileName2Pdf.LastIndexOf(".pdf")) + "-" + timestamp + ".pdf", encodedDataAsBytesZaPDF);
                                            File.WriteAllBytes(imeFajla2Pdf.Substring(0, imeFajla2Pdf.LastIndexOf(".pdf")) + "-" + timestamp + ".pdf", encodedDataAsBytesZaPDF);
                                        }
                                        // The XML copies are written inside the attachment loop.
                                        // They exist only for invoices with at least one PDF line,
                                        // and they are rewritten once per attachment.
                                        string nova2FilePathXml = distxml + "\\" + onDateString + "-" + imeFajla2.Substring(0, imeFajla2.Length - 4) + "__" + kljucevi.PurchaseInvoiceIds[j].ToString() + ".xml";
                                        //za SEF po statusu          
                                        string tmpFileName2Xml = novOutFilePath + "\\" + statusSrb[i] + "-" + klient + "-" + imeFajla2.Substring(0, imeFajla2.Length - 4) + "__" + kljucevi.PurchaseInvoiceIds[j].ToString() + ".xml";
                                        // A failure here is only logged. No timestamped fallback
                                        // is tried for these XML copies.
                                        try
                                        {
                                            nova2FilePathXml = FilterFilePath(nova2FilePathXml);
                                            tmpFileName2Xml = FilterFilePath(tmpFileName2Xml);
                                            File.WriteAllBytes(nova2FilePathXml, fajl);
                                            File.WriteAllBytes(tmpFileName2Xml, fajl);
                                        }
                                        catch (Exception e)
                                        {
                                            Log.Upis_u_log("Fajl je otvoren, nije moguće upisati ga ponovo! " + imeFajla2 + " " + e.Message, "SINHRONIZACIJA DOLAZNIH:");

                                        }
                                    }
                                }
                            }
                        }
                        // Monthly query log, one entry for each status that answered OK. Bodies
                        // longer than 1003 characters are cut to 1000.
                        string rezultatLoga = "..\\prihvat\\infoOPristiglimFakturama-upit-" + Vreme.Year.ToString() + "-" + Vreme.Month.ToString() + ".txt";
                        Log.Upis_u_log(rezultatLoga, "Dolazne fakture modul");
                        using (StreamWriter sw = File.AppendText(rezultatLoga))
                        {
                            sw.WriteLine("STATUS: " + response.StatusCode.ToString());
                            Log.Upis_u_log("STATUS: " + response.StatusCode.ToString(), "Dolazne fakture modul");
                            string pomPoruka = response.Content;
                            if (pomPoruka.Length > 1003)
                            {
                                pomPoruka = pomPoruka.Substring(0, 1000);
                            }
                            sw.WriteLine("PORUKA: " + pomPoruka);
                            Log.Upis_u_log("PORUKA: " + response.Content, "Dolazne fakture modul");
                            sw.WriteLine("OKRUZENJE: " + okruzenje);
                            Log.Upis_u_log("OKRUZENJE: " + okruzenje, "Dolazne fakture modul");
                            sw.WriteLine("PIB: " + faktura.FirmAPIB);
                            Log.Upis_u_log("PIB: " + faktura.FirmAPIB, "INFO");
                            sw.WriteLine("DATUM PRISTUPA: " + onDateString);
                            Log.Upis_u_log("DATUM PRISTUPA: " + onDateString, "Dolazne fakture modul");
                            sw.WriteLine("DATUM I VREME:" + Vreme.Day.ToString() + "." + Vreme.Month.ToString() + "." + Vreme.Year.ToString() + " " + Vreme.Hour.ToString() + ":" + Vreme.Minute.ToString() + ":" + Vreme.Second.ToString() + ":" + Vreme.Millisecond.ToString());
                            Log.Upis_u_log("DATUM I VREME:" + Vreme.Day.ToString() + "." + Vreme.Month.ToString() + "." + Vreme.Year.ToString() + " " + Vreme.Hour.ToString() + ":" + Vreme.Minute.ToString() + ":" + Vreme.Second.ToString() + ":" + Vreme.Millisecond.ToString(), "Dolazne fakture modul");
                            sw.WriteLine("--------------------------");
                            Log.Upis_u_log("--------------------------", "Dolazne fakture modul");
                            sw.WriteLine(" ");
                            Log.Upis_u_log(" ", "Dolazne fakture modul");
                            sw.Flush();
                            sw.Close();
                        }
                    }
                    else if (power == 0 || power == 1)
                    {
                        string rezultatLoga = "..\\prihvat\\infoopristiglimfakturama.txt";
                        Log.Upis_u_log(rezultatLoga, "Dolazne fakture modul");
                        using (StreamWriter sw = File.AppendText(rezultatLoga))
                        {
                            sw.WriteLine("STATUS: " + response.StatusCode.ToString());
                            Log.Upis_u_log("STATUS: " + response.StatusCode.ToString(), "Dolazne fakture modul");
                            string pomPoruka = response.Content;
                            if (pomPoruka.Length > 1003)
                            {
                                pomPoruka = pomPoruka.Substring(0, 1000);
                            }
                            sw.WriteLine("PORUKA: " + pomPoruka);
                            Log.Upis_u_log("PORUKA: " + response.Content, "Dolazne fakture modul");
                            sw.WriteLine("OKRUZENJE: " + okruzenje);
                            Log.Upis_u_log("OKRUZENJE: " + okruzenje, "Dolazne fakture modul");
                            sw.WriteLine("PIB: " + faktura.FirmAPIB);
                            Log.Upis_u_log("PIB: " + faktura.FirmAPIB, "INFO");
                            sw.WriteLine("DATUM PRISTUPA: " + onDateString);
                            Log.Upis_u_log("DATUM PRISTUPA: " + onDateString, "Dolazne fakture modul");
                            sw.WriteLine("DATUM I VREME:" + Vreme.Day.ToString() + "." + Vreme.Month.ToString() + "." + Vreme.Year.ToString() + " " + Vreme.Hour.ToString() + ":" + Vreme.Minute.ToString() + ":" + Vreme.Second.ToString() + ":" + Vreme.Millisecond.ToString());
                            Log.Upis_u_log("DATUM I VREME:" + Vreme.Day.ToString() + "." + Vreme.Month.ToString() + "." + Vreme.Year.ToString() + " " + Vreme.Hour.ToString() + ":" + Vreme.Minute.ToString() + ":" + Vreme.Second.ToString() + ":" + Vreme.Millisecond.ToString(), "Dolazne fakture modul");
                            sw.WriteLine("--------------------------");
                            Log.Upis_u_log("--------------------------", "Dolazne fakture modul");
                            sw.WriteLine(" ");
                            Log.Upis_u_log(" ", "Dolazne fakture modul");
                            sw.Flush();
                            sw.Close();
                        }
                    }
                    else
                    {
                        up = false;
                    }
                    if (up)
                    {
                        break;
                    }
                    // The retry budget is 11 attempts per status.
                    power++;
                } while (power < 11);
            }
            // Shown once per day after all 11 statuses.
            notifyIcon1.ShowBalloonTip(5000, "eFakture Link RS", "Dolazne fakture sinhronizovane za datum " + onDateString, ToolTipIcon.Info);
            return new Tuple<string[], string[], long[]>(statusEn, statusSrb, brojac);
            #endregion
        }

        /// <summary>
        /// Process-wide list of purchase-invoice ids recorded by
        /// PostmanPOSTPurchaseInvoicesChangesOnDate. Entries are only ever added, so the list grows
        /// for the life of the process and is shared by all form instances.
        /// </summary>
        private static List<PurchaseInvoices> listaDolaznihFaktura = new List<PurchaseInvoices>();

        /// <summary>
        /// Fetches purchase-invoice ids with no status or date filter and archives the XML and PDFs
        /// of those it treats as new into flat xml and pdf folders. An id counts as new only when
        /// it is greater than the largest id in dolazneObradjeneFakture; any id at or below that
        /// maximum is treated as known. Any exception is logged and ends the method.
        /// </summary>
        private static void PostmanPOSTPurchaseInvoicesChangesToday(List<PurchaseInvoices> dolazneObradjeneFakture, FakturaTXT faktura, string korisnik)
        {
            try
            {
                string okruzenje = Class1.Okruzenje(faktura.FirmAPIB);
                #region Slanje-upita
                DateTime Vreme = DateTime.Now;
                var cookieContainer = new CookieContainer();
                // Only the production and DEMO branches attach the basic-auth authenticator and
                // the cookie container. For any other environment, the plain demo client built
                // here is used.
                var client = new RestClient("https://demoefaktura.mfin.gov.rs/api/publicApi/purchase-invoice/ids");
                if (okruzenje.Contains("PRODUKCIJA"))
                {
                    client = new RestClient("https://efaktura.mfin.gov.rs/api/publicApi/purchase-invoice/ids")
                    { Authenticator = new HttpBasicAuthenticator("ApiKey", faktura.ApiKey), CookieContainer = cookieContainer };
                }
                else if (okruzenje.Contains("DEMO"))
                {
                    client = new RestClient("https://demoefaktura.mfin.gov.rs/api/publicApi/purchase-invoice/ids")
                    { Authenticator = new HttpBasicAuthenticator("ApiKey", faktura.ApiKey), CookieContainer = cookieContainer };
                }
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("ApiKey", faktura.ApiKey);
                request.AddHeader("Cookie", "SERVERID=ssp1");
                IRestResponse response = client.Execute(request);
                Thread.Sleep(1001);

                InvoiceIDs kljucevi = JsonConvert.DeserializeObject<InvoiceIDs>(response.Content);
                List<long> test = new List<long>();
                List<long> nove = new List<long>();
                for (int idx = 0; idx < dolazneObradjeneFakture.Count; idx++)
                {
                    test.Add(Convert.ToInt64(dolazneObradjeneFakture[idx].PurchaseInvoiceId));
                }
                // After the sort, test[0] is the smallest id, and the scan below raises
                // maximumidVrednost to the largest. Example: processed ids 10, 15 and 12 give a
                // maximum of 15. An empty list makes test[0] throw, which the outer catch logs.
                test.Sort();
                long maximumidVrednost = test[0];
                for (int idx = 0; idx < test.Count; idx++)
                {
                    if (maximumidVrednost < test[idx])
                    {
                        maximumidVrednost = test[idx];
                    }
                }
                // Example: with a maximum of 15, server ids 14 and 16 give nove = [16]. The inner
                // loop repeats the same comparison once per processed id, so the result depends
                // only on that maximum.
                for (int i = 0; i < kljucevi.PurchaseInvoiceIds.Length; i++)
                {
                    int indikatorPostojanja = 0;
                    for (int idx = 0; idx < test.Count; idx++)
                    {
                        if (kljucevi.PurchaseInvoiceIds[i] <= maximumidVrednost)
                        {
                            indikatorPostojanja = 1;
                        }
                    }
                    if (indikatorPostojanja == 0)
                    {
                        nove.Add(kljucevi.PurchaseInvoiceIds[i]);// add new invoices
                    }
                }

                for (int j = 0; j < nove.Count; j++)
                {
                    var klient = new RestClient("https://demoefaktura.mfin.gov.rs/api/publicApi/purchase-invoice/xml?invoiceId=" + nove[j].ToString());
                    if (okruzenje.Contains("PRODUKCIJA"))
                    {
                        klient = new RestClient("https://efaktura.mfin.gov.rs/api/publicApi/purchase-invoice/xml?invoiceId=" + nove[j].ToString());
                    }
                    klient.Timeout = -1;
                    var zahtev = new RestRequest(Method.GET);
                    zahtev.AddHeader("ApiKey", faktura.ApiKey);
                    zahtev.AlwaysMultipartFormData = true;

                    IRestResponse odgovor = klient.Execute(zahtev);
                    // About one second of pause after each XML download.
                    Thread.Sleep(1001);
                    if (odgovor.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        byte[] fajl = odgovor.RawBytes;
                        var header = odgovor.Headers.FirstOrDefault(x => x.Name == "Content-Disposition" || x.Name == "content-disposition")?.Value;
                        String headerString = Convert.ToString(header);
                        ContentDisposition disposition = new ContentDisposition(headerString);
                        string Filename = disposition.FileName;
                        // Only the forward slash is replaced here. Other characters are left to
                        // FilterFilePath.
                        Filename = Filename.Replace("/", "_");
                        string imeFajlaZaStatusi = Filename;
                        #region Arhiviranje-fajlova

                        string outFilePath = "..\\arhiva\\ulazni\\" + faktura.FirmAPIB;
                        if (!Directory.Exists(outFilePath))
                        {
                            Directory.CreateDirectory(outFilePath);
                        }
                        string outFileTXT = outFilePath + "\\txt";

                        if (!Directory.Exists(outFileTXT))
                        {
                            Directory.CreateDirectory(outFileTXT);
                        }
                        string outFileXML = outFilePath + "\\xml";

                        if (!Directory.Exists(outFileXML))
                        {
                            Directory.CreateDirectory(outFileXML);
                        }
                        string outFilePDF = outFilePath + "\\pdf";

                        if (!Directory.Exists(outFilePDF))
                        {
                            Directory.CreateDirectory(outFilePDF);
                        }
                        #endregion

                        // The file goes straight into xml under the PIB folder as
                        // <name>___<id>.xml, without status subfolders.
                        Filename = "..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\xml\\" + Filename.Substring(0, Filename.Length - 4) + "___" + nove[j].ToString() + ".xml";
                        try
                        {
                            Filename = FilterFilePath(Filename);

                            File.WriteAllBytes(Filename, fajl);
                        }
                        catch (Exception e)
                        {
                            Log.Upis_u_log("Fajl ima nepodržane karaktere za ime fajla! " + e.Message, "GRESKA");
                        }

                        if (okruzenje.Contains("PRODUKCIJA"))
                        {
                            Log.Upis_u_log("https://efaktura.mfin.gov.rs/api/publicApi/purchase-invoice/xml?invoiceId=" + nove[j].ToString(), korisnik);
                        }
                        else
                        {
                            Log.Upis_u_log("https://demoefaktura.mfin.gov.rs/api/publicApi/purchase-invoice/xml?invoiceId=" + nove[j].ToString(), "Dolazne fakture modul");
                        }
                        Log.Upis_u_log("Fajl: " + Filename, "Dolazne fakture modul");
                        string[] ftext = System.IO.File.ReadAllLines(Filename);
                        int brojacPDF = 0;
                        for (int i = 0; i < ftext.Length; i++)
                        {
                            // This method decodes the payload exactly as it is cut from the line,
                            // without removing a CDATA wrapper first.
                            if (ftext[i].IndexOf("application/pdf") > 0)
                            {
                                string pom = "";
                                string linijaPom = ftext[i];
                                if (ftext[i].LastIndexOf("</env:DocumentPdf>") > 20)
                                {
                                    int ii1 = ftext[i].IndexOf(">");
                                    int ii = ftext[i].IndexOf("</env:DocumentPdf");
                                    pom = ftext[i].Substring(ftext[i].IndexOf(">") + 1);
                                    pom = pom.Substring(0, pom.LastIndexOf("</env:DocumentPdf>"));
                                }
                                if (ftext[i].LastIndexOf("</cbc:EmbeddedDocumentBinaryObject>") > 20)
                                {
                                    int ii1 = ftext[i].IndexOf(">");
                                    int ii = ftext[i].IndexOf("</cbc:Embedded");
                                    pom = ftext[i].Substring(ftext[i].IndexOf(">") + 1);
                                    pom = pom.Substring(0, pom.LastIndexOf("</cbc:EmbeddedDocumentBinaryObject>"));
                                }
                                byte[] encodedDataAsBytesZaPDF = System.Convert.FromBase64String(pom);

                                // The name carries neither the day nor the id:
                                // <name>___prilog-<n>.pdf. An invoice with the same header name
                                // later overwrites this file.
                                string novaFilePathPdf = outFilePDF + "\\" + imeFajlaZaStatusi.Substring(0, imeFajlaZaStatusi.Length - 4) + "___prilog-" + brojacPDF + ".pdf";
                                brojacPDF++;
                                try
                                {
                                    novaFilePathPdf = FilterFilePath(novaFilePathPdf);

                                    File.WriteAllBytes(novaFilePathPdf, encodedDataAsBytesZaPDF);
                                }
                                catch (Exception e)
                                {
                                    Log.Upis_u_log("Fajl je otvoren, nije moguće upisati ga ponovo! " + novaFilePathPdf + " " + e.Message, "Dolazne fakture modul");
                                    string timestamp = Vreme.Year.ToString() + "-" + Vreme.Month.ToString() + "-" + Vreme.Day.ToString() + "-" + Vreme.Hour.ToString() + "-" + Vreme.Minute.ToString() + "-" + Vreme.Second.ToString() + "-" + Vreme.Millisecond.ToString();
                                    File.WriteAllBytes(novaFilePathPdf.Substring(0, novaFilePathPdf.LastIndexOf(".pdf")) + "-" + timestamp + ".pdf", encodedDataAsBytesZaPDF);
                                }

                            }
                        }
                    }
                }            
                // The log time is refreshed after all downloads, so this entry records when the
                // run ended, and DATUM PRISTUPA is the current date.
                Vreme = DateTime.Now;
                string izDatumString = Vreme.Year.ToString() + "-" + Vreme.Month.ToString() + "-" + Vreme.Day.ToString();
                string rezultatLoga = "..\\prihvat\\infoOPristiglimFakturama-upit-" + Vreme.Year.ToString() + "-" + Vreme.Month.ToString() + ".txt";
                Log.Upis_u_log(rezultatLoga, "Dolazne fakture modul");
                using (StreamWriter sw = File.AppendText(rezultatLoga))
                {
                    sw.WriteLine("STATUS: " + response.StatusCode.ToString());
                    Log.Upis_u_log("STATUS: " + response.StatusCode.ToString(), "Dolazne fakture modul");
                    string pomPoruka = response.Content;
                    if (pomPoruka.Length > 1003)
                    {
                        pomPoruka = pomPoruka.Substring(0, 1000);
                    }
                    sw.WriteLine("PORUKA: " + pomPoruka);
                    Log.Upis_u_log("PORUKA: " + response.Content, "Dolazne fakture modul");
                    sw.WriteLine("OKRUZENJE: " + okruzenje);
                    Log.Upis_u_log("OKRUZENJE: " + okruzenje, "Dolazne fakture modul");
                    sw.WriteLine("PIB: " + faktura.FirmAPIB);
                    Log.Upis_u_log("PIB: " + faktura.FirmAPIB, "INFO");
                    sw.WriteLine("DATUM PRISTUPA: " + izDatumString);
                    Log.Upis_u_log("DATUM PRISTUPA: " + izDatumString, "Dolazne fakture modul");
                    sw.WriteLine("DATUM I VREME:" + Vreme.Day.ToString() + "." + Vreme.Month.ToString() + "." + Vreme.Year.ToString() + " " + Vreme.Hour.ToString() + ":" + Vreme.Minute.ToString() + ":" + Vreme.Second.ToString() + ":" + Vreme.Millisecond.ToString());
                    Log.Upis_u_log("DATUM I VREME:" + Vreme.Day.ToString() + "." + Vreme.Month.ToString() + "." + Vreme.Year.ToString() + " " + Vreme.Hour.ToString() + ":" + Vreme.Minute.ToString() + ":" + Vreme.Second.ToString() + ":" + Vreme.Millisecond.ToString(), "Dolazne fakture modul");
                    sw.WriteLine("--------------------------");
                    Log.Upis_u_log("--------------------------", "Dolazne fakture modul");
                    sw.WriteLine(" ");
                    Log.Upis_u_log(" ", "Dolazne fakture modul");
                    sw.Flush();
                    sw.Close();
                }
                #endregion
            }
            catch (Exception e)
            {
                Log.Upis_u_log("GRESKA: " + e.Message, "Dolazne fakture modul");
            }
        }

        /// <summary>
        /// Lists every purchase-invoice id for one day in a single query, retrying up to 11 times
        /// until an OK answer. For each id it downloads the XML, writes it to the xml folder and a
        /// status copy, reads the supplier name, and then writes PDF and XML copies for each
        /// embedded PDF. The day's ids are also merged into listaDolaznihFaktura.
        /// </summary>
        private static void PostmanPOSTPurchaseInvoicesChangesOnDate(string dateString, NotifyIcon notifyIcon1, string korisnik, string apikey, FakturaTXT faktura)
        {
            string okruzenje = Class1.Okruzenje(faktura.FirmAPIB);
            DateTime Vreme = DateTime.Now;
            #region Slanje-upita
            var cookieContainer = new CookieContainer();
            bool up = false;
            int power = 0;
            // Retry loop for the single id query. It leaves on the first OK answer, or after 11
            // attempts with power 0 through 10.
            do
            {
                var client = new RestClient("https://demoefaktura.mfin.gov.rs/api/publicApi/purchase-invoice/ids?dateFrom=" + dateString + "&dateTo=" + dateString)
                { Authenticator = new HttpBasicAuthenticator("ApiKey", apikey), CookieContainer = cookieContainer };
                if (okruzenje.Contains("PRODUKCIJA"))
                {
                    client = new RestClient("https://efaktura.mfin.gov.rs/api/publicApi/purchase-invoice/ids?dateFrom=" + dateString + "&dateTo=" + dateString)
                    { Authenticator = new HttpBasicAuthenticator("ApiKey", apikey), CookieContainer = cookieContainer };
                }
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("ApiKey", apikey);
                IRestResponse response = client.Execute(request);
                // About one second of pause after each id query.
                Thread.Sleep(1001);
                string statusOdgovora = response.StatusCode.ToString();
                if (okruzenje.Contains("PRODUKCIJA"))
                {
                    Log.Upis_u_log("https://efaktura.mfin.gov.rs/api/publicApi/purchase-invoice/ids?dateFrom=" + dateString + "&dateTo=" + dateString, "Dolazne fakture modul");
                }
                else
                {
                    Log.Upis_u_log("https://demoefaktura.mfin.gov.rs/api/publicApi/purchase-invoice/ids?dateFrom=" + dateString + "&dateTo=" + dateString, "Dolazne fakture modul");
                }
                Log.Upis_u_log("Status code: " + response.StatusCode.ToString() + " - " + response.ErrorMessage, "Dolazne fakture modul");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    up = true;
                    #region Azuriranje-nova-istorijska
                    // Each listed id is wrapped in a PurchaseInvoices object. The code below
                    // handles a null NewInvoiceStatus on these objects.
                    List<PurchaseInvoices> listaSaSajta = new List<PurchaseInvoices>();
                    InvoiceIDs kljucevi = JsonConvert.DeserializeObject<InvoiceIDs>(response.Content);
                    for (int idx = 0; idx < kljucevi.PurchaseInvoiceIds.Length; idx++)
                    {
                        listaSaSajta.Add(new PurchaseInvoices(kljucevi.PurchaseInvoiceIds[idx]));
                    }
                    // Compares each entry with the ones after it and removes it when a later entry
                    // carries the same id, so that id is handled by the later entry.
                    for (int idx = 0; idx < listaSaSajta.Count; idx++)
                    {
                        for (int j = listaSaSajta.Count - 1; j > idx; j--)
                        {
                            if (listaSaSajta[idx].PurchaseInvoiceId.Equals(listaSaSajta[j].PurchaseInvoiceId))
                            {
                                listaSaSajta.Remove(listaSaSajta[idx]);
                            }
                        }
                    }
                    // Adds ids not yet in listaDolaznihFaktura using a linear scan, whose cost
                    // grows with everything seen since the process started. The downloads below
                    // iterate listaSaSajta, not the merged list, so every id of the day is
                    // downloaded on every run.
                    for (int idx = 0; idx < listaSaSajta.Count; idx++)
                    {
                        int arhPovratna = 0;
                        for (int k = 0; k < listaDolaznihFaktura.Count; k++)
                        {
                            if (listaDolaznihFaktura[k].PurchaseInvoiceId == listaSaSajta[idx].PurchaseInvoiceId)
                            {
                                arhPovratna = 1;
                            }
                        }
                        if (arhPovratna == 0)
                        {
                            listaDolaznihFaktura.Add(listaSaSajta[idx]);
                        }
                    }
                    #endregion
                    for (int i = 0; i < listaSaSajta.Count; i++)
                    {
                        var klientFaktura = new RestClient("https://demoefaktura.mfin.gov.rs/api/publicApi/purchase-invoice/xml?invoiceId=" + listaSaSajta[i].PurchaseInvoiceId);
                        if (okruzenje.Contains("PRODUKCIJA"))
                        {
                            klientFaktura = new RestClient("https://efaktura.mfin.gov.rs/api/publicApi/purchase-invoice/xml?invoiceId=" + listaSaSajta[i].PurchaseInvoiceId);

                        }
                        klientFaktura.Timeout = -1;
                        var zahtev = new RestRequest(Method.GET);
                        zahtev.AddHeader("ApiKey", apikey);
                        zahtev.AlwaysMultipartFormData = true;

                        IRestResponse odgovor = klientFaktura.Execute(zahtev);
                        // One second of pause after each XML download, twice the pause used by the
                        // per-status methods.
                        Thread.Sleep(1001);
                        if (odgovor.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            byte[] fajl = odgovor.RawBytes;
                            var header = odgovor.Headers.FirstOrDefault(x => x.Name == "Content-Disposition" || x.Name == "content-disposition")?.Value;
                            String headerString = Convert.ToString(header);
                            ContentDisposition disposition = new ContentDisposition(headerString);
                            string Filename = disposition.FileName;

                            // Same replacements as in the sales method: separators and several
                            // special characters become underscores. Further filtering happens in
                            // FilterFilePath.
                            do
                            {
                                Filename = Filename.Replace("/", "_");
                            } while (Filename.Contains("/"));
                            do
                            {
                                Filename = Filename.Replace("!", "_");
                            } while (Filename.Contains("!"));
                            do
                            {
                                Filename = Filename.Replace("@", "_");
                            } while (Filename.Contains("@"));
                            do
                            {
                                Filename = Filename.Replace("#", "_");
                            } while (Filename.Contains("#"));
                            do
                            {
                                Filename = Filename.Replace("$", "_");
                            } while (Filename.Contains("$"));
                            do
                            {
                                Filename = Filename.Replace("%", "_");
                            } while (Filename.Contains("%"));
                            do
                            {
                                Filename = Filename.Replace("\\", "_");
                            } while (Filename.Contains("\\"));
                            do
                            {
                                Filename = Filename.Replace("\"", "_");
                            } while (Filename.Contains("\""));

                            string imeFajlaZaStatusi = Filename;
                            #region Arhiviranje-fajlova

                            string outFilePath = "..\\arhiva\\ulazni\\" + faktura.FirmAPIB;
                            if (!Directory.Exists(outFilePath))
                            {
                                Directory.CreateDirectory(outFilePath);
                            }
                            string outFileTXT = outFilePath + "\\txt";

                            if (!Directory.Exists(outFileTXT))
                            {
                                Directory.CreateDirectory(outFileTXT);
                            }
                            string outFileXML = outFilePath + "\\xml";

                            if (!Directory.Exists(outFileXML))
                            {
                                Directory.CreateDirectory(outFileXML);
                            }
                            // Layout: xml and pdf hold the plain copies, and each has a status
                            // subfolder with one folder per NewInvoiceStatus value.
                            string outFileXMLstatus = outFilePath + "\\xml\\status";
                            if (!Directory.Exists(outFileXMLstatus))
                            {
                                Directory.CreateDirectory(outFileXMLstatus);
                            }
                            string outFilePDF = outFilePath + "\\pdf";

                            if (!Directory.Exists(outFilePDF))
                            {
                                Directory.CreateDirectory(outFilePDF);
                            }
                            string outFilePDFstatus = outFilePath + "\\pdf\\status";
                            if (!Directory.Exists(outFilePDFstatus))
                            {
                                Directory.CreateDirectory(outFilePDFstatus);
                            }
                            #endregion
                            #region status
                            // With a null status, concatenating null adds nothing, so only the
                            // status folder itself is created.
                            if (!Directory.Exists("..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\xml\\status\\"))
                            {
                                Directory.CreateDirectory("..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\xml\\status\\");
                            }
                            if (!Directory.Exists("..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\pdf\\status\\" + listaSaSajta[i].NewInvoiceStatus))
                            {
                                Directory.CreateDirectory("..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\pdf\\status\\" + listaSaSajta[i].NewInvoiceStatus);
                            }
                            if (!Directory.Exists("..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\xml\\status\\" + listaSaSajta[i].NewInvoiceStatus))
                            {
                                Directory.CreateDirectory("..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\xml\\status\\" + listaSaSajta[i].NewInvoiceStatus);
                            }
                            #endregion
                            string imeFajlaZaTMP2Fajlove = Filename;

                            Filename = "..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\xml\\" + Filename.Substring(0, Filename.Length - 4) + "___" + listaSaSajta[i].PurchaseInvoiceId + ".xml";

                            // Status copy: a null status puts the file directly in xml\status;
                            // otherwise it goes into xml\status\<status>.
                            string tmpFileName2 = "..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\xml\\status\\" + (listaSaSajta[i].NewInvoiceStatus == null ? "" : listaSaSajta[i].NewInvoiceStatus + "\\") + imeFajlaZaTMP2Fajlove.Substring(0, imeFajlaZaTMP2Fajlove.Length - 4) + "___" + listaSaSajta[i].PurchaseInvoiceId + ".xml";
                            try
                            {
                                Filename = FilterFilePath(Filename);
                                tmpFileName2 = FilterFilePath(tmpFileName2);

                                File.WriteAllBytes(Filename, fajl);
                                File.WriteAllBytes(tmpFileName2, fajl);
                            }
                            catch (Exception e)
                            {
                                // Both fallback names use the call's start timestamp. Filename
                                // changes only after both fallback writes succeed, so the reads
                                // below open a file that was actually written.
                                string timestamp = Vreme.Year.ToString() + "-" + Vreme.Month.ToString() + "-" + Vreme.Day.ToString() + "-" + Vreme.Hour.ToString() + "-" + Vreme.Minute.ToString() + "-" + Vreme.Second.ToString() + "-" + Vreme.Millisecond.ToString();

                                string tpmFilename = Filename.Substring(0, Filename.LastIndexOf("\\") + 1) + timestamp + ".xml";
                                string tpmFilename2 = tmpFileName2.Substring(0, tmpFileName2.LastIndexOf("\\") + 1) + timestamp + ".xml";

                                try
                                {
                                    Log.Upis_u_log("Fajl ima nepodržane karaktere u nazivu! " + Filename + " " + e.Message, "Dolazne fakture modul");
                                    File.WriteAllBytes(tpmFilename, fajl);
                                    File.WriteAllBytes(tpmFilename2, fajl);
                                    Filename = tpmFilename;
                                }catch(Exception f)
                                {
                                    Log.Upis_u_log("Fajl ima nepodržane karaktere u nazivu! " + tpmFilename + " " + f.Message, "Dolazne fakture modul");
                                }

                            }

                            if (okruzenje.Contains("PRODUKCIJA"))
                            {
                                Log.Upis_u_log("https://efaktura.mfin.gov.rs/api/publicApi/purchase-invoice/xml?invoiceId=" + listaSaSajta[i].PurchaseInvoiceId, "Dolazne fakture modul");
                            }
                            else
                            {
                                Log.Upis_u_log("https://demoefaktura.mfin.gov.rs/api/publicApi/purchase-invoice/xml?invoiceId=" + listaSaSajta[i].PurchaseInvoiceId, "Dolazne fakture modul");
                            }
                            Log.Upis_u_log("Fajl: " + Filename, "Dolazne fakture modul");
                            // The whole text is read for the UBL parse. The supplier and PDF scan
                            // below reads the same file again as separate lines.
                            string razdvojeneLinije = System.IO.File.ReadAllText(Filename);

                            string pattern = "<[Ii]nvoice[^>]*>(.*?)<[/]?[Ii]nvoice[^>]*>";
                            MatchCollection t1 = Regex.Matches(razdvojeneLinije.ToString(), pattern);

                            try
                            {
                                using (StringReader stringReader = new StringReader(razdvojeneLinije))
                                {
                                    UblSharp.InvoiceType invoice = UblDocument.Load<UblSharp.InvoiceType>(stringReader);
                                    string invoiceNumber = invoice.ID.Value;
                                    DateTimeOffset issueDate = invoice.IssueDate.Value;

                                }
                            }
                            catch (Exception e)
                            {
                                // Nothing below uses the parsed invoice: a document it can't read (e.g. an envelope) is still archived
                                Log.Upis_u_log("Fajl nije čitljiv kao UBL faktura: " + Filename + " " + e.Message, "Dolazne fakture modul");
                            }
                            // If no copy of the XML was written, this read throws. The exception
                            // leaves the method, and the per-day catch in
                            // ProveraParallelDolazneFakture logs it.
                            string[] ftext = System.IO.File.ReadAllLines(Filename);
                            int brojacPDF = 0;
                            string klient = "";
                            string tmpKlient ="";

                            for (int k = 0; k < ftext.Length; k++)
                            {
                                // Same supplier-block scan as in the per-status methods: the first
                                // supplier party found.
                                if (ftext[k].IndexOf("<cac:AccountingSupplierParty>") > 0 && klient.Length == 0)
                                {
                                    int tt = ftext[k].IndexOf(">");
                                    int tt2 = ftext[k].IndexOf("</cbc:Name");
                                    int k3 = 0;
                                    do
                                    {
                                        klient += ftext[k + k3];
                                        k3++;
                                    } while (ftext[k + k3 - 1].IndexOf("</cac:AccountingSupplierParty>") < 0);
                                    // Fallback order is Name, RegistrationName, CompanyID, then
                                    // EndpointID. Each step is triggered by a Substring that
                                    // throws on a missing closing tag.
                                    try
                                    {
                                        tmpKlient = klient;
                                        klient = klient.Substring(klient.IndexOf("<cbc:Name>") + 10);
                                        klient = klient.Substring(0, klient.IndexOf("</cbc:Name>"));
                                    }
                                    catch (Exception e)
                                    {
                                        //<cbc:RegistrationName>
                                        try
                                        {
                                            klient = tmpKlient;
                                            klient = klient.Substring(klient.IndexOf("<cbc:RegistrationName>") + 22);
                                            klient = klient.Substring(0, klient.IndexOf("</cbc:RegistrationName>"));
                                        }
                                        catch (Exception d)
                                        {
                                            try
                                            {
                                                Log.Upis_u_log("XML nema ime pošiljaoca! " + d.Message, "SINHRONIZACIJA: ");
                                                klient = tmpKlient;
                                                klient = klient.Substring(klient.IndexOf("<cbc:CompanyID>") + 15);
                                                klient = klient.Substring(0, klient.IndexOf("</cbc:CompanyID>"));
                                            }
                                            catch (Exception n)
                                            {
                                                Log.Upis_u_log("XML nema pib u CompanyID! " + n.Message, "SINHRONIZACIJA: ");
                                                klient = tmpKlient;
                                                klient = klient.Substring(klient.IndexOf("<cbc:EndpointID") + 32);
                                                klient = klient.Substring(0, klient.IndexOf("</cbc:EndpointID>"));
                                            }
                                        }

                                    }
                                    // Sanitising for folder names. This version does not remove
                                    // colons or * < > |, which the purchase per-status method
                                    // does.
                                    do
                                    {
                                        klient = klient.Replace("/", "");
                                    } while (klient.Contains("/"));
                                    do
                                    {
                                        klient = klient.Replace("!", "");
                                    } while (klient.Contains("!"));
                                    do
                                    {
                                        klient = klient.Replace("@", "");
                                    } while (klient.Contains("@"));
                                    do
                                    {
                                        klient = klient.Replace("#", "");
                                    } while (klient.Contains("#"));
                                    do
                                    {
                                        klient = klient.Replace("$", "");
                                    } while (klient.Contains("$"));
                                    do
                                    {
                                        klient = klient.Replace("&amp;", " and ");
                                    } while (klient.Contains("&amp;"));
                                    do
                                    {
                                        klient = klient.Replace("&", "");
                                    } while (klient.Contains("&"));
                                    do
                                    {
                                        klient = klient.Replace("%", "");
                                    } while (klient.Contains("%"));
                                    do
                                    {
                                        klient = klient.Replace("\\", "");
                                    } while (klient.Contains("\\"));
                                    do
                                    {
                                        klient = klient.Replace("\"", "");
                                    } while (klient.Contains("\""));
                                    do
                                    {
                                        klient = klient.Replace(".", "");
                                    } while (klient.Contains("."));
                                    do
                                    {
                                        klient = klient.Replace(",", "");
                                    } while (klient.Contains(","));
                                    do
                                    {
                                        klient = klient.Replace(";", "");
                                    } while (klient.Contains(";"));
                                    do
                                    {
                                        klient = klient.Replace("?", "");
                                    } while (klient.Contains("?"));
                                    klient = klient.Trim();
                                    do
                                    {
                                        klient = klient.Replace(" ", "-");
                                    } while (klient.Contains(" "));
                                    Log.Upis_u_log("Klijent:" + klient, "SINHRONIZACIJA 8: ");
                                }
                            }
                            // Supplier folders sit directly under pdf and xml. With a name of one
                            // character or less, the paths end in a backslash and point at pdf and
                            // xml themselves.
                            string distpdf = outFilePath + "\\pdf\\" + (klient.Length > 1 ? klient : "");
                            string distxml = outFilePath + "\\xml\\" + (klient.Length > 1 ? klient : "");
                            if (!Directory.Exists(distpdf))
                            {
                                Directory.CreateDirectory(distpdf);
                            }
                            if (!Directory.Exists(distxml))
                            {
                                Directory.CreateDirectory(distxml);
                            }
                            for (int l = 0; l < ftext.Length; l++)
                            {
                                if (ftext[l].IndexOf("application/pdf") > 0)
                                {
                                    string pom = "";
                                    string linijaPom = ftext[l];
                                    if (ftext[l].LastIndexOf("</env:DocumentPdf>") > 20)
                                    {
                                        int ii1 = ftext[l].IndexOf(">");
                                        int ii = ftext[l].IndexOf("</env:DocumentPdf");
                                        pom = ftext[l].Substring(ftext[l].IndexOf(">") + 1);
                                        pom = pom.Substring(0, pom.LastIndexOf("</env:DocumentPdf>"));
                                    }
                                    if (ftext[l].LastIndexOf("</cbc:EmbeddedDocumentBinaryObject>") > 20)
                                    {
                                        int ii1 = ftext[l].IndexOf(">");
                                        int ii = ftext[l].IndexOf("</cbc:Embedded");
                                        pom = ftext[l].Substring(ftext[l].IndexOf(">") + 1);
                                        pom = pom.Substring(0, pom.LastIndexOf("</cbc:EmbeddedDocumentBinaryObject>"));
                                    }
                                    if (pom.Contains("<![CDATA["))
                                    {
                                        pom = pom.Substring(pom.IndexOf("<![CDATA[") + 9);
                                        pom = pom.Substring(0, pom.Length - 3);
                                    }
                                    byte[] encodedDataAsBytesZaPDF = System.Convert.FromBase64String(pom);

                                    // The plain copies carry the day string, and the supplier
                                    // copies repeat it inside the supplier folder. Example:
                                    // Faktura-12.xml, first attachment, gives
                                    // pdf\<day>-Faktura-12___prilog-0.pdf. These names carry no
                                    // invoice id, so two invoices with the same header name on the
                                    // same day share one file.
                                    string novaFilePathPdf = "..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\pdf\\" + dateString + "-" + imeFajlaZaStatusi.Substring(0, imeFajlaZaStatusi.Length - 4) + "___prilog-" + brojacPDF + ".pdf";
                                    string novaFilePathXml = "..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\xml\\" + imeFajlaZaStatusi.Substring(0, imeFajlaZaStatusi.Length - 4) + ".xml";
                                    string nova2FilePathPdf = "..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\pdf\\" + (klient.Length > 1 ? klient + "\\" : "") + dateString + "-" + imeFajlaZaStatusi.Substring(0, imeFajlaZaStatusi.Length - 4) + "___prilog-" + brojacPDF + ".pdf";
                                    string nova2FilePathXml = "..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\xml\\" + (klient.Length > 1 ? klient + "\\" : "") + dateString + "-" + imeFajlaZaStatusi.Substring(0, imeFajlaZaStatusi.Length - 4) + ".xml";
                                    // A null status is filed under Nepoznato in these
                                    // per-attachment folders.
                                    string statusFolderPdf = "..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\pdf\\status\\" + (listaSaSajta[i].NewInvoiceStatus == null ? "Nepoznato" : listaSaSajta[i].NewInvoiceStatus);
                                    string statusFolderXml = "..\\arhiva\\ulazni\\" + faktura.FirmAPIB + "\\xml\\status\\" + (listaSaSajta[i].NewInvoiceStatus == null ? "Nepoznato" : listaSaSajta[i].NewInvoiceStatus);
                                    if (!Directory.Exists(statusFolderPdf))
                                    {
                                        Directory.CreateDirectory(statusFolderPdf);
                                    }
                                    if (!Directory.Exists(statusFolderXml))
                                    {
                                        Directory.CreateDirectory(statusFolderXml);
                                    }
                                    // The folder is created from the raw supplier name even when
                                    // it is empty or a single character. With an empty name, it is
                                    // the status folder itself.
                                    if (!Directory.Exists(statusFolderPdf + "\\" + klient))
                                    {
                                        Directory.CreateDirectory(statusFolderPdf + "\\" + klient);
                                    }
                                    if (!Directory.Exists(statusFolderXml + "\\" + klient))
                                    {
                                        Directory.CreateDirectory(statusFolderXml + "\\" + klient);
                                    }
                                    // Status copies go into <status>\<supplier>. With a short
                                    // supplier name, the double backslash that results leaves the
                                    // file directly in the status folder.
                                    string tmpFileName2Pdf = statusFolderPdf + "\\" + (klient.Length > 1 ? klient : "") + "\\" + dateString + "-" + imeFajlaZaStatusi.Substring(0, imeFajlaZaStatusi.Length - 4) + "___prilog-" + brojacPDF + ".pdf";
                                    string tmpFileName2Xml = statusFolderXml + "\\" + (klient.Length > 1 ? klient : "") + "\\" + imeFajlaZaStatusi.Substring(0, imeFajlaZaStatusi.Length - 4) + ".xml";

                                    brojacPDF++;
                                    // All three PDF paths are filtered and written together. On
                                    // any failure, all three are written again with the call
                                    // timestamp before .pdf.
                                    try
                                    {
                                        novaFilePathPdf = FilterFilePath(novaFilePathPdf);
                                        nova2FilePathPdf = FilterFilePath(nova2FilePathPdf);
                                        tmpFileName2Pdf = FilterFilePath(tmpFileName2Pdf);
                                        //Save the Byte Array as File.
                                        File.WriteAllBytes(novaFilePathPdf, encodedDataAsBytesZaPDF);
                                        File.WriteAllBytes(nova2FilePathPdf, encodedDataAsBytesZaPDF);
                                        File.WriteAllBytes(tmpFileName2Pdf, encodedDataAsBytesZaPDF);
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Upis_u_log("Fajl je otvoren, nije moguće upisati ga ponovo! " + novaFilePathPdf + " " + e.Message, "Dolazne fakture modul");
                                        string timestamp = Vreme.Year.ToString() + "-" + Vreme.Month.ToString() + "-" + Vreme.Day.ToString() + "-" + Vreme.Hour.ToString() + "-" + Vreme.Minute.ToString() + "-" + Vreme.Second.ToString() + "-" + Vreme.Millisecond.ToString();
                                        File.WriteAllBytes(novaFilePathPdf.Substring(0, novaFilePathPdf.LastIndexOf(".pdf")) + "-" + timestamp + ".pdf", encodedDataAsBytesZaPDF);
                                        File.WriteAllBytes(nova2FilePathPdf.Substring(0, nova2FilePathPdf.LastIndexOf(".pdf")) + "-" + timestamp + ".pdf", encodedDataAsBytesZaPDF);
                                        File.WriteAllBytes(tmpFileName2Pdf.Substring(0, tmpFileName2Pdf.LastIndexOf(".pdf")) + "-" + timestamp + ".pdf", encodedDataAsBytesZaPDF);
                                    }
                                    // The XML copies are rewritten once per attachment. Their
                                    // fallback also uses the call timestamp, and an exception
                                    // inside it is not caught.
                                    try
                                    {
                                        novaFilePathXml = FilterFilePath(novaFilePathXml);
                                        nova2FilePathXml = FilterFilePath(nova2FilePathXml);
                                        tmpFileName2Xml = FilterFilePath(tmpFileName2Xml);
                                        File.WriteAllBytes(nova2FilePathXml, fajl);
                                        File.WriteAllBytes(tmpFileName2Xml, fajl);
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Upis_u_log("Fajl je otvoren, nije moguće upisati ga ponovo! " + novaFilePathXml + " " + e.Message, "Dolazne fakture modul");
                                        string timestamp = Vreme.Year.ToString() + "-" + Vreme.Month.ToString() + "-" + Vreme.Day.ToString() + "-" + Vreme.Hour.ToString() + "-" + Vreme.Minute.ToString() + "-" + Vreme.Second.ToString() + "-" + Vreme.Millisecond.ToString();
                                        File.WriteAllBytes(novaFilePathXml.Substring(0, novaFilePathXml.LastIndexOf(".xml")) + "-" + timestamp + ".xml", fajl);
                                        File.WriteAllBytes(nova2FilePathXml.Substring(0, nova2FilePathXml.LastIndexOf(".xml")) + "-" + timestamp + ".xml", fajl);
                                        File.WriteAllBytes(tmpFileName2Xml.Substring(0, tmpFileName2Xml.LastIndexOf(".xml")) + "-" + timestamp + ".xml", fajl);
                                    }
                                }
                            }
                        }
                    }
                    // One entry in the monthly query log per successful day query. Bodies longer
                    // than 1003 characters are cut to 1000.
                    string rezultatLoga = "..\\prihvat\\infoOPristiglimFakturama-upit-" + Vreme.Year.ToString() + "-" + Vreme.Month.ToString() + ".txt";
                    Log.Upis_u_log(rezultatLoga, "Dolazne fakture modul");
                    using (StreamWriter sw = File.AppendText(rezultatLoga))
                    {
                        sw.WriteLine("STATUS: " + response.StatusCode.ToString());
                        Log.Upis_u_log("STATUS: " + response.StatusCode.ToString(), "Dolazne fakture modul");
                        string pomPoruka = response.Content;
                        if (pomPoruka.Length > 1003)
                        {
                            pomPoruka = pomPoruka.Substring(0, 1000);
                        }
                        sw.WriteLine("PORUKA: " + pomPoruka);
                        Log.Upis_u_log("PORUKA: " + response.Content, "Dolazne fakture modul");
                        sw.WriteLine("OKRUZENJE: " + okruzenje);
                        Log.Upis_u_log("OKRUZENJE: " + okruzenje, "Dolazne fakture modul");
                        sw.WriteLine("PIB: " + faktura.FirmAPIB);
                        Log.Upis_u_log("PIB: " + faktura.FirmAPIB, "INFO");
                        sw.WriteLine("DATUM PRISTUPA: " + dateString);
                        Log.Upis_u_log("DATUM PRISTUPA: " + dateString, "Dolazne fakture modul");
                        sw.WriteLine("DATUM I VREME:" + Vreme.Day.ToString() + "." + Vreme.Month.ToString() + "." + Vreme.Year.ToString() + " " + Vreme.Hour.ToString() + ":" + Vreme.Minute.ToString() + ":" + Vreme.Second.ToString() + ":" + Vreme.Millisecond.ToString());
                        Log.Upis_u_log("DATUM I VREME:" + Vreme.Day.ToString() + "." + Vreme.Month.ToString() + "." + Vreme.Year.ToString() + " " + Vreme.Hour.ToString() + ":" + Vreme.Minute.ToString() + ":" + Vreme.Second.ToString() + ":" + Vreme.Millisecond.ToString(), "Dolazne fakture modul");
                        sw.WriteLine("--------------------------");
                        Log.Upis_u_log("--------------------------", "Dolazne fakture modul");
                        sw.WriteLine(" ");
                        Log.Upis_u_log(" ", "Dolazne fakture modul");
                        sw.Flush();
                        sw.Close();
                    }
                }
                else if (power == 0 || power == 1)
                {
                    string rezultatLoga = "..\\prihvat\\infoopristiglimfakturama.txt";
                    Log.Upis_u_log(rezultatLoga, "Dolazne fakture modul");
                    using (StreamWriter sw = File.AppendText(rezultatLoga))
                    {
                        sw.WriteLine("STATUS: " + response.StatusCode.ToString());
                        Log.Upis_u_log("STATUS: " + response.StatusCode.ToString(), "Dolazne fakture modul");
                        string pomPoruka = response.Content;
                        if (pomPoruka.Length > 1003)
                        {
                            pomPoruka = pomPoruka.Substring(0, 1000);
                        }
                        sw.WriteLine("PORUKA: " + pomPoruka);
                        Log.Upis_u_log("PORUKA: " + response.Content, "Dolazne fakture modul");
                        sw.WriteLine("OKRUZENJE: " + okruzenje);
                        Log.Upis_u_log("OKRUZENJE: " + okruzenje, "Dolazne fakture modul");
                        sw.WriteLine("PIB: " + faktura.FirmAPIB);
                        Log.Upis_u_log("PIB: " + faktura.FirmAPIB, "INFO");
                        sw.WriteLine("DATUM PRISTUPA: " + dateString);
                        Log.Upis_u_log("DATUM PRISTUPA: " + dateString, "Dolazne fakture modul");
                        sw.WriteLine("DATUM I VREME:" + Vreme.Day.ToString() + "." + Vreme.Month.ToString() + "." + Vreme.Year.ToString() + " " + Vreme.Hour.ToString() + ":" + Vreme.Minute.ToString() + ":" + Vreme.Second.ToString() + ":" + Vreme.Millisecond.ToString());
                        Log.Upis_u_log("DATUM I VREME:" + Vreme.Day.ToString() + "." + Vreme.Month.ToString() + "." + Vreme.Year.ToString() + " " + Vreme.Hour.ToString() + ":" + Vreme.Minute.ToString() + ":" + Vreme.Second.ToString() + ":" + Vreme.Millisecond.ToString(), "Dolazne fakture modul");
                        sw.WriteLine("--------------------------");
                        Log.Upis_u_log("--------------------------", "Dolazne fakture modul");
                        sw.WriteLine(" ");
                        Log.Upis_u_log(" ", "Dolazne fakture modul");
                        sw.Flush();
                        sw.Close();
                    }
                }
                else
                {
                    up = false;
                }
                if (up)
                {
                    break;
                }
                // Each retry rebuilds the client but reuses the same cookie container.
                power++;
            } while (power < 11);
            #endregion
        }

        /// <summary>
        /// Leaves the directory part unchanged and removes from the file name every character other
        /// than ASCII letters, digits, underscore, dot and hyphen. Example: ..\x\Račun br 5.xml
        /// becomes ..\x\Raunbr5.xml. Letters such as č, š or ž are dropped from file names, while
        /// folder names built from supplier or status text keep them.
        /// </summary>
        public static string FilterFilePath(string filePath)
        {
            string dir = Path.GetDirectoryName(filePath);
            string fpath = Path.GetFileName(filePath);

            string filterEx = Regex.Replace(fpath, "[^a-zA-Z0-9_.-]", "");

            // If every character of the name was removed, combining with an empty name returns the
            // directory itself, and a later write to that path fails.
            string newpath = Path.Combine(dir, filterEx);
            return newpath;
        }

        /// <summary>
        /// Disposes the designer container, which owns notifyIcon1 because the icon was created
        /// with it, so the tray icon is released together with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Button DolFaktButton;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Made visible in InitializeComponent. Both passes and the per-day methods show their
        /// balloon tips through this icon.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon1;

        /// <summary>
        /// Designer layout: the grid fills most of the form, the button at the top is wired to
        /// FetchDataButton_Click, and the label beside it shows the sync state. notifyIcon1 is
        /// added to components so that Dispose releases it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.DolFaktButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Location = new System.Drawing.Point(12, 43);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new System.Drawing.Size(776, 395);
            this.dataGridView1.TabIndex = 0;
            // 
            // DolFaktButton
            // 
            this.DolFaktButton.Location = new System.Drawing.Point(428, 4);
            this.DolFaktButton.Name = "DolFaktButton";
            this.DolFaktButton.Size = new System.Drawing.Size(123, 33);
            this.DolFaktButton.TabIndex = 1;
            this.DolFaktButton.Text = "Dolazne fakture";
            this.DolFaktButton.UseVisualStyleBackColor = true;
            this.DolFaktButton.Click += new System.EventHandler(this.FetchDataButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(557, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "label1";
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Text = "notifyIcon1";
            this.notifyIcon1.Visible = true;
            // 
            // DolazneFakture
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.DolFaktButton);
            this.Controls.Add(this.dataGridView1);
            this.Name = "DolazneFakture";
            this.Text = "DolazneFakture";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
