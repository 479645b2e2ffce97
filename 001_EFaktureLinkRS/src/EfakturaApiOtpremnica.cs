/*
 * Uploads UBL despatch advice and ApplicationResponse documents to the electronic despatch advice
 * web API over RestSharp. It also reads the request and customer change feeds, downloads incoming
 * documents as PDF or XML and queries one document's status by its event id. Every network method
 * chooses the demo or production host by looking up a PIB in Class1.ListaOtpParametara for an
 * entry whose Okruzenje is PRODUKCIJA. Most requests authenticate with the constructor's key;
 * PosaljiEotpIdZaStatus is given its own. The send methods retry with suffixed request ids and
 * linear backoff, and after a 200 with an empty body they poll the requests/changes feed through
 * PollForFinalStatus and CheckDocumentStatus. Outcomes are written to text reports under
 * ..\slanje\out by outFileLogEOtpremnica or outFileLogEOtpremnicaXML, which rename an older report
 * of the same name and fold in the parsed status JSON; static helpers pull UUID, cbc:ID and a
 * 9-digit PIB out of the XML.
 */
using EFaktureLinkRS;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Task = System.Threading.Tasks.Task;
using UblSharp;

namespace EFaktureLinkRS
{
    /// <summary>
    /// Holds one company's key, PIB and internal id, set only in the constructor and never
    /// reassigned. The instance methods read them for the Api-Key header, the outgoing archive
    /// folder, the demo or production lookup and the report lines. PosaljiEotpIdZaStatus
    /// authenticates with its own key and PIB arguments, yet its report still prints firmAPIB on
    /// the PIB line.
    /// </summary>
    internal class EfakturaApiOtpremnica
    {
        /// <summary>
        /// Sent as the Api-Key header by every request except the one in PosaljiEotpIdZaStatus,
        /// which uses its apiKey argument instead.
        /// </summary>
        private string firmAAPIKey;
        /// <summary>
        /// Used as a path segment of the outgoing archive folder, as the key matched against
        /// Parametri.PIB to pick production in most methods, and on the PIB line of every report.
        /// PosaljiDokument and PosaljiDokumentXML instead match a PIB taken from the document
        /// itself.
        /// </summary>
        private string firmAPIB;
        /// <summary>
        /// Printed only as INTERNI_ID by outFileLogEOtpremnica; the XML report prints the stripped
        /// file name in that slot instead.
        /// </summary>
        private string interniId;

        /// <summary>
        /// Demo send endpoint; the other three constants are the production send endpoint and the
        /// demo and production requests/changes feeds. Callers choose one of each pair from the
        /// same PRODUKCIJA lookup, so a company never mixes hosts between sending and polling
        /// within one call.
        /// </summary>
        private const string EndpointUrl = "https://api.demoeotpremnica.mfin.gov.rs/public/documents/requests";
        private const string EndpointUrlProdukcija = "https://api.eotpremnica.mfin.gov.rs/public/documents/requests";
        private const string StatusEndpointUrl = "https://api.demoeotpremnica.mfin.gov.rs/public/documents/requests/changes";
        private const string StatusEndpointUrlProdukcija = "https://api.eotpremnica.mfin.gov.rs/public/documents/requests/changes";
        /// <summary>
        /// Stores the three values as given, with no checks; an empty key or PIB only surfaces
        /// later as rejected requests, a missing archive file or no production match.
        /// </summary>
        public EfakturaApiOtpremnica(string firmAAPIKey, string firmAPIB, string interniId)
        {
            this.firmAAPIKey = firmAAPIKey;
            this.firmAPIB = firmAPIB;
            this.interniId = interniId;
        }

        /// <summary>
        /// Called by the send methods after a 200 with an empty body. Each round sleeps 2 seconds,
        /// asks EfakturaApiHelpers.FindLatestEventByRequestId for the event id tied to the request
        /// id, then reads page 0 of today's requests/changes feed and looks for an item whose id or
        /// data.documentId equals that event id. It returns once a matched item is not reported as
        /// Pending, or after 10 rounds. eotpId holds the last event id found and statusCheckResult
        /// the last raw feed text; both stay null when no round finds an event.
        /// </summary>
        private void PollForFinalStatus(string currentRequestId, out string eotpId, out string statusCheckResult)
        {
            eotpId = null;
            statusCheckResult = null;
            // Declared outside the loop, so a status read in one round survives into later rounds,
            // including rounds whose feed holds no matching item.
            string latestStatus = null;

            Log.Upis_u_log("Response body empty. Polling status until final result...", "API POZIV: ");

            // Ten rounds of 2 seconds bound the sleeping at 20 seconds plus request time; the
            // final log message computes its seconds figure the same way, 10 * 2 = 20.
            int maxAttempts = 10;
            int attempt = 0;

            while (attempt < maxAttempts)
            {
                attempt++;
                // The sleep precedes even the first lookup, so the first query happens 2 seconds
                // after the upload returned, and every round costs at least those 2 seconds.
                System.Threading.Thread.Sleep(2000);

                // A non-empty return is taken as the event id and copied to the eotpId output at
                // once, so eotpId is set even if the status never leaves Pending in the remaining
                // rounds.
                string currentEotpId = EfakturaApiHelpers.FindLatestEventByRequestId(this, currentRequestId);
                if (!string.IsNullOrEmpty(currentEotpId))
                {
                    eotpId = currentEotpId;
                    Log.Upis_u_log($"Status attempt {attempt}/{maxAttempts}: Found event ID: {currentEotpId}", "API POZIV: ");

                    // Uses the local machine date, so the feed is the one for the machine's
                    // calendar day. Only page 0 is read, so an item that sits on a later page is
                    // never matched and the round ends without a result.
                    string todayDate = DateTime.Now.ToString("yyyy-MM-dd");
                    statusCheckResult = CheckDocumentStatus(todayDate);

                    // Parse errors are caught per round, so a malformed feed costs one round
                    // rather than the whole poll; statusCheckResult keeps the unparsed text either
                    // way and is handed to the report as is.
                    try
                    {
                        if (!string.IsNullOrEmpty(statusCheckResult))
                        {
                            JObject statusJson = JObject.Parse(statusCheckResult);
                            JToken items = statusJson["items"];
                            if (items != null)
                            {
                                foreach (JToken item in items.Children())
                                {
                                    string itemId = item["id"]?.ToString();
                                    // An item counts when either its own id or its data.documentId
                                    // equals the event id, so the feed may identify the document
                                    // by either field and both are accepted.
                                    if (itemId == currentEotpId || item["data"]?["documentId"]?.ToString() == currentEotpId)
                                    {
                                        latestStatus = item["data"]?["status"]?.ToString();
                                        string type = item["type"]?.ToString();

                                        Log.Upis_u_log($"Status: {latestStatus}, Type: {type}", "API POZIV: ");

                                        // A status of Pending (any case) or a type containing
                                        // Pending, such as DespatchAdvicePending, leaves the item
                                        // loop early; the check after the try block then decides
                                        // whether this round ends the poll.
                                        if (string.Equals(latestStatus, "Pending", StringComparison.OrdinalIgnoreCase))
                                            break;
                                        if ((type?.IndexOf("Pending", StringComparison.OrdinalIgnoreCase) ?? -1) >= 0)
                                            break;

                                        // Reached when the matched item shows neither form of
                                        // Pending, including when it carries no data.status at
                                        // all; the poll ends here with the current outputs.
                                        Log.Upis_u_log($"Final status received: {latestStatus}", "API POZIV: ");
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Upis_u_log($"Error parsing status on attempt {attempt}: {ex.Message}", "API POZIV: ");
                    }

                    // Ends the poll when the matched item carried a non-empty status other than
                    // Pending. Example: status Pending with type DespatchAdvicePending falls
                    // through to the next round, while status Draft with a pending type still ends
                    // here.
                    if (!string.IsNullOrEmpty(latestStatus) && !string.Equals(latestStatus, "Pending", StringComparison.OrdinalIgnoreCase))
                        return;
                }
                else
                {
                    Log.Upis_u_log($"Status attempt {attempt}/{maxAttempts}: No event found yet for requestId={currentRequestId}", "API POZIV: ");
                }
            }

            // Only the case with no event at all is logged; a found event whose status stayed
            // Pending for all 10 rounds ends silently with the last values in the outputs.
            if (string.IsNullOrEmpty(eotpId))
                Log.Upis_u_log($"No matching event found after {maxAttempts} attempts ({maxAttempts * 2} seconds)", "API POZIV: ");
        }

        /// <summary>
        /// Performs a GET for one page of the requests/changes feed for a date string
        /// (PollForFinalStatus passes yyyy-MM-dd) and returns the raw body. Any exception and a
        /// null body both yield an empty string, so a caller can't tell an empty feed from a failed
        /// call by the return value alone.
        /// </summary>
        internal string CheckDocumentStatus(string date, int page = 0)
        {
            try
            {
                Log.Upis_u_log($"Checking documents status for date: {date}, page: {page}", "DEBUG STATUS: ");

                // Production is chosen when any entry in Class1.ListaOtpParametara has this PIB
                // and Okruzenje exactly PRODUKCIJA, compared case-sensitively; with no such entry
                // the demo host is used. The loop doesn't stop early, but extra matches change
                // nothing.
                bool isProdukcija = false;
                foreach (Parametri o in Class1.ListaOtpParametara)
                {
                    if (o.PIB == firmAPIB && o.Okruzenje == "PRODUKCIJA")
                        isProdukcija = true;
                }

                var client = new RestClient(isProdukcija ? StatusEndpointUrlProdukcija : StatusEndpointUrl);
                client.Timeout = -1;
                var request = new RestRequest(Method.GET);
                request.AddHeader("Api-Key", firmAAPIKey);
                request.AddHeader("Accept", "text/plain");
                // With a GET request RestSharp places these parameters in the query string, so
                // date and page travel as query parameters; neither value is validated here.
                request.AddParameter("date", date);
                request.AddParameter("page", page);

                // Sets the process-wide ServicePointManager protocol flags before each call; the
                // value applies to later .NET HTTP connections in the whole process, not only to
                // this client.
                System.Net.ServicePointManager.SecurityProtocol =
                    System.Net.SecurityProtocolType.Tls |
                    System.Net.SecurityProtocolType.Tls11 |
                    System.Net.SecurityProtocolType.Tls12;

                // RestSharp's Execute reports transport failures through the response, with status
                // code 0, rather than by throwing, so the catch below mainly covers errors raised
                // while building the request or reading the result.
                IRestResponse response1 = client.Execute(request);

                Log.Upis_u_log($"Status check response: StatusCode={response1.StatusCode}", "DEBUG STATUS: ");
                if (response1.Content != null && response1.Content.Length > 0)
                {
                    // Only the log line is shortened: a 1200-character body is logged as its first
                    // 500 characters plus an ellipsis, while the full text is still returned.
                    string preview = response1.Content.Length > 500
                        ? response1.Content.Substring(0, 500) + "..."
                        : response1.Content;
                    Log.Upis_u_log($"Content preview: {preview}", "DEBUG STATUS: ");
                }

                return response1.Content ?? string.Empty;
            }
            catch (Exception ex)
            {
                Log.Upis_u_log("Error checking status: " + ex.Message, "DEBUG STATUS: ");
                return string.Empty;
            }
        }

        /// <summary>
        /// Get customer document changes (incoming documents for this company)
        /// </summary>
        internal string GetCustomerChanges(string date, int page = 0)
        {
            // Same shape as CheckDocumentStatus but against the customers/changes feed and asking
            // for JSON: one page per call, the raw body returned, and an empty string on exception
            // or a null body. Reading a further page means calling again with page + 1.
            try
            {
                Log.Upis_u_log($"Getting customer changes for date: {date}, page: {page}", "CUSTOMER CHANGES: ");

                // Production lookup keyed on this instance's PIB, exactly as in
                // CheckDocumentStatus; no match means the demo host.
                bool isProdukcija = false;
                foreach (Parametri o in Class1.ListaOtpParametara)
                {
                    if (o.PIB == firmAPIB && o.Okruzenje == "PRODUKCIJA")
                        isProdukcija = true;
                }

                // Use the customers/changes endpoint for pulling incoming documents
                string endpointDemo = "https://api.demoeotpremnica.mfin.gov.rs/public/documents/customers/changes";
                string endpointProdukcija = "https://api.eotpremnica.mfin.gov.rs/public/documents/customers/changes";

                var client = new RestClient(isProdukcija ? endpointProdukcija : endpointDemo);
                client.Timeout = -1;
                var request = new RestRequest(Method.GET);
                request.AddHeader("Api-Key", firmAAPIKey);
                // Asks for JSON here, while CheckDocumentStatus asks for text/plain; both return
                // the body text unchanged.
                request.AddHeader("Accept", "application/json");
                request.AddParameter("date", date);
                request.AddParameter("page", page);

                System.Net.ServicePointManager.SecurityProtocol =
                    System.Net.SecurityProtocolType.Tls |
                    System.Net.SecurityProtocolType.Tls11 |
                    System.Net.SecurityProtocolType.Tls12;

                IRestResponse response1 = client.Execute(request);

                Log.Upis_u_log($"Customer changes response: StatusCode={response1.StatusCode}", "CUSTOMER CHANGES: ");
                if (response1.Content != null && response1.Content.Length > 0)
                {
                    string preview = response1.Content.Length > 500
                        ? response1.Content.Substring(0, 500) + "..."
                        : response1.Content;
                    Log.Upis_u_log($"Content preview: {preview}", "CUSTOMER CHANGES: ");
                }

                return response1.Content ?? string.Empty;
            }
            catch (Exception ex)
            {
                Log.Upis_u_log("Error getting customer changes: " + ex.Message, "CUSTOMER CHANGES: ");
                return string.Empty;
            }
        }

        /// <summary>
        /// Send DespatchAdvice document with proper request ID handling
        /// </summary>
        internal HttpResponseMessage PosaljiDokument(DespatchAdviceType otp, string documentNameXml, string requestId = null, int maxRetries = 3)
        {
            // Uploads a despatch advice that already exists on disk. otp is not serialised here;
            // it only supplies the supplier EndpointID for the environment choice and the UUID
            // written to the report, so the file on disk and otp must describe the same document.
            Log.Upis_u_log("========== POCETAK SLANJA EOTPREMNICE ==========", "API POZIV: ");
            
            // Ispravan path: ..\arhiva\izlazni\PIB\xml\otp\filename
            string filePath = $@"..\arhiva\izlazni\{firmAPIB}\xml\otp\{documentNameXml}";
            
            // A missing file returns 400 at once: no request is made and no report is written, so
            // the returned message is the only trace besides the log line.
            if (!File.Exists(filePath))
            {
                Log.Upis_u_log($"ERROR: XML file not found: {filePath}", "API POZIV: ");
                return new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    Content = new StringContent($"XML file not found: {filePath}")
                };
            }

            FileInfo fileInfo = new FileInfo(filePath);
            Log.Upis_u_log($"Sending file: {filePath} ({fileInfo.Length} bytes)", "API POZIV: ");

            // The file is read as text only to pull UUID and cbc:ID for logging; the upload below
            // reads the file again from its path, so a change to the file in between is what gets
            // sent.
            string xmlContent = File.ReadAllText(filePath);
            string docUuid = ExtractUuidFromXml(xmlContent);
            string docId = ExtractIdFromXml(xmlContent);
            
            Log.Upis_u_log($"Document cbc:ID (for ApplicationResponse reference): {docId}", "API POZIV: ");
            
            // Without a caller value the request id is the UTC time as 14 digits (yyyyMMddHHmmss),
            // so two sends started in the same second share the same base id.
            string effectiveRequestId = string.IsNullOrWhiteSpace(requestId) ? DateTime.UtcNow.ToString("yyyyMMddHHmmss") : requestId;

            for (int attempt = 1; attempt <= maxRetries; attempt++)
            {
                // Use unique RequestId for retry attempts
                string currentRequestId = attempt == 1 ? effectiveRequestId : $"{effectiveRequestId}-r{attempt}";
                
                // Retry ids append -r and the attempt number: with base id X the three default
                // attempts send X, X-r2 and X-r3, so the service sees each attempt as a separate
                // request.
                if (attempt > 1)
                {
                    Log.Upis_u_log($"Retry attempt {attempt}/{maxRetries} (RequestId: {currentRequestId})", "API POZIV: ");
                }

                try
                {
                    CookieContainer cookieContainer = new CookieContainer();

                    // The environment follows the supplier EndpointID inside otp, not firmAPIB. If
                    // otp or any link of DespatchSupplierParty.Party.EndpointID is null, the
                    // NullReferenceException is caught below and counts as a failed attempt, so it
                    // is retried until maxRetries and then returned as a 500.
                    bool isProdukcija = false;
                    foreach (Parametri o in Class1.ListaOtpParametara)
                    {
                        if (o.PIB == otp.DespatchSupplierParty.Party.EndpointID.Value && o.Okruzenje == "PRODUKCIJA")
                            isProdukcija = true;
                    }

                    // A fresh client and cookie container are built for each attempt, so no
                    // cookies or connection settings from one attempt carry into the next.
                    var client = new RestClient(isProdukcija ? EndpointUrlProdukcija : EndpointUrl) { CookieContainer = cookieContainer };
                    client.Timeout = -1;
                    var request = new RestRequest(Method.POST);
                    request.AddHeader("Api-Key", firmAAPIKey);
                    // The body is multipart: a part named File holding the disk file as text/xml,
                    // and a form field RequestId carrying the current attempt's id.
                    request.AddHeader("Content-Type", "multipart/form-data");
                    request.AddHeader("Accept", "*/*");
                    request.AddHeader("Accept-Encoding", "gzip,deflate");
                    request.AddHeader("Connection", "keep-alive");
                    request.AddFile("File", filePath, "text/xml");
                    request.AddParameter("RequestId", currentRequestId);

                    System.Net.ServicePointManager.SecurityProtocol =
                        System.Net.SecurityProtocolType.Tls |
                        System.Net.SecurityProtocolType.Tls11 |
                        System.Net.SecurityProtocolType.Tls12;

                    IRestResponse response1 = client.Execute(request);

                    string responseContent = response1.Content ?? string.Empty;
                    HttpResponseMessage response = new HttpResponseMessage(response1.StatusCode)
                    {
                        Content = new StringContent(responseContent)
                    };

                    // Only 200 counts as success; any other code, other 2xx codes included, goes
                    // to the retry branch below.
                    if (response1.StatusCode == HttpStatusCode.OK)
                    {
                        Log.Upis_u_log("Response: 200 OK (RequestId: " + currentRequestId + ")", "API POZIV: ");
                        
                        string statusCheckResult = null;
                        string eotpId = null;
                        
                        // An empty 200 body leaves the outcome open, so the feed is polled; a
                        // non-empty body skips polling, and the report then has no status JSON or
                        // event id and shows the HTTP status as its STATUS OTP.
                        if (responseContent.Length == 0)
                        {
                            PollForFinalStatus(currentRequestId, out eotpId, out statusCheckResult);
                        }

                        Log.Upis_u_log("Otpremnica uspešno poslata preko API-ja.", "API POZIV: ");
                        try
                        {
                            // Runs after the success decision; a failure inside the report is
                            // caught here so the method still returns the 200 and doesn't start
                            // another attempt.
                            outFileLogEOtpremnica("Otpremnica poslata uspešno.", documentNameXml, response, otp,
                                isProdukcija ? "PRODUKCIJA" : "DEMO", statusCheckResult, eotpId);
                        }
                        catch (Exception ex)
                        {
                            // The document is accepted: a report that can't be written must not send it again
                            Log.Upis_u_log("Greška pri upisu OUT fajla: " + ex.Message, "API POZIV: ");
                        }
                        return response;
                    }
                    else
                    {
                        Log.Upis_u_log($"Response: {response1.StatusCode} ({(int)response1.StatusCode})", "API POZIV: ");
                        
                        if (responseContent.Length > 0)
                        {
                            string errorPreview = responseContent.Length > 200 ? responseContent.Substring(0, 200) + "..." : responseContent;
                            Log.Upis_u_log("Response content: " + errorPreview, "API POZIV: ");
                        }
                        
                        // On the last attempt a non-200 is written to the report and returned as
                        // is; earlier attempts only log and fall through to the backoff sleep. If
                        // writing this last report throws, the outer catch turns it into a 500
                        // reply carrying the exception message.
                        if (attempt == maxRetries)
                        {
                            Log.Upis_u_log($"All {maxRetries} attempts failed. Giving up.", "API POZIV: ");
                            outFileLogEOtpremnica("Greška pri slanju otpremnice.", documentNameXml, response, otp,
                                isProdukcija ? "PRODUKCIJA" : "DEMO");
                            return response;
                        }
                        else
                        {
                            Log.Upis_u_log($"Request failed. Will retry in {attempt} second(s)...", "API POZIV: ");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are retried like non-200 replies; on the last attempt a 500 is
                    // returned whose body carries the exception message, and no report is written
                    // on this path.
                    Log.Upis_u_log("EXCEPTION: " + ex.Message, "API POZIV: ");
                    
                    if (attempt == maxRetries)
                    {
                        return new HttpResponseMessage(HttpStatusCode.InternalServerError)
                        {
                            Content = new StringContent("Failed: " + ex.Message)
                        };
                    }
                    else
                    {
                        Log.Upis_u_log($"Will retry in {attempt} second(s)...", "API POZIV: ");
                    }
                }
                
                // Linear backoff: after attempt n the thread sleeps n × 1000 ms, so the default
                // three attempts wait 1 s and then 2 s, with no sleep after the last attempt.
                if (attempt < maxRetries)
                {
                    int delayMs = 1000 * attempt;
                    System.Threading.Thread.Sleep(delayMs);
                }
            }
            
            // Reached only when the loop body never runs, that is with maxRetries below 1, since
            // every last attempt returns from inside the loop.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError)
            {
                Content = new StringContent("Failed after all retries.")
            };
        }

        /// <summary>
        /// Send DespatchAdvice XML document directly (without needing the C# object)
        /// </summary>
        internal HttpResponseMessage PosaljiDokumentXML(string otpXML, string documentNameXml, string requestId = null, int maxRetries = 3)
        {
            // Same upload and retry flow as PosaljiDokument, but with the document also given as
            // text: otpXML decides the environment and feeds the report, while the bytes sent are
            // still read from the archive file named by documentNameXml. If otpXML and that file
            // differ, the environment follows the string while the service receives the file.
            Log.Upis_u_log("========== POCETAK SLANJA EOTPREMNICE ==========", "API POZIV: ");
            
            string filePath = $@"..\arhiva\izlazni\{firmAPIB}\xml\otp\{documentNameXml}";
            
            // Verify the file exists
            if (!File.Exists(filePath))
            {
                Log.Upis_u_log($"ERROR: XML file not found: {filePath}", "API POZIV: ");
                return new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    Content = new StringContent($"XML file not found: {filePath}")
                };
            }

            FileInfo fileInfo = new FileInfo(filePath);
            Log.Upis_u_log($"Sending file: {filePath} ({fileInfo.Length} bytes)", "API POZIV: ");

            // Extract document info from the XML for better logging
            string xmlContent = File.ReadAllText(filePath);
            // The UUID and ID come from the file on disk, not from otpXML; only the ID is logged
            // here.
            string docUuid = ExtractUuidFromXml(xmlContent);
            string docId = ExtractIdFromXml(xmlContent);
            
            Log.Upis_u_log($"Document cbc:ID (for ApplicationResponse reference): {docId}", "API POZIV: ");
            
            string effectiveRequestId = string.IsNullOrWhiteSpace(requestId) ? DateTime.UtcNow.ToString("yyyyMMddHHmmss") : requestId;

            // Determine whether to send to Production based on the PIB in the XML (not the class-level firmAPIB)
            bool isProdukcija = false;
            // ExtractPibFromDespatchAdvice is re-run for each list entry. It returns an empty
            // string when neither the supplier nor the delivery customer has a 9-digit EndpointID,
            // and then no entry matches unless one has an empty PIB, so the demo host is used.
            foreach (Parametri o in Class1.ListaOtpParametara)
            {
                if (o.PIB == ExtractPibFromDespatchAdvice(otpXML) && o.Okruzenje == "PRODUKCIJA")
                    isProdukcija = true;
            }

            // Retry loop
            for (int attempt = 1; attempt <= maxRetries; attempt++)
            {
                // Use unique RequestId for retry attempts
                string currentRequestId = attempt == 1 ? effectiveRequestId : $"{effectiveRequestId}-r{attempt}";
                
                // Unlike PosaljiDokument, the environment is fixed once before the loop, so all
                // attempts go to the same host and a parse failure can't fail an attempt.
                if (attempt > 1)
                {
                    Log.Upis_u_log($"Retry attempt {attempt}/{maxRetries} (RequestId: {currentRequestId})", "API POZIV: ");
                }

                try
                {
                    CookieContainer cookieContainer = new CookieContainer();

                    var client = new RestClient(isProdukcija ? EndpointUrlProdukcija : EndpointUrl) { CookieContainer = cookieContainer };
                    client.Timeout = -1;
                    var request = new RestRequest(Method.POST);
                    request.AddHeader("Api-Key", firmAAPIKey);
                    request.AddHeader("Content-Type", "multipart/form-data");
                    request.AddHeader("Accept", "*/*");
                    request.AddHeader("Accept-Encoding", "gzip,deflate");
                    request.AddHeader("Connection", "keep-alive");
                    request.AddFile("File", filePath, "text/xml");
                    request.AddParameter("RequestId", currentRequestId);

                    System.Net.ServicePointManager.SecurityProtocol =
                        System.Net.SecurityProtocolType.Tls |
                        System.Net.SecurityProtocolType.Tls11 |
                        System.Net.SecurityProtocolType.Tls12;

                    IRestResponse response1 = client.Execute(request);

                    string responseContent = response1.Content ?? string.Empty;
                    HttpResponseMessage response = new HttpResponseMessage(response1.StatusCode)
                    {
                        Content = new StringContent(responseContent)
                    };

                    // A 200 is handled as in PosaljiDokument, except that the report goes through
                    // outFileLogEOtpremnicaXML, which takes the UUID from otpXML when it starts
                    // with '<'.
                    if (response1.StatusCode == HttpStatusCode.OK)
                    {
                        Log.Upis_u_log("Response: 200 OK (RequestId: " + currentRequestId + ")", "API POZIV: ");
                        
                        string statusCheckResult = null;
                        string eotpId = null;
                        
                        if (responseContent.Length == 0)
                        {
                            PollForFinalStatus(currentRequestId, out eotpId, out statusCheckResult);
                        }

                        Log.Upis_u_log("Otpremnica uspešno poslata preko API-ja.", "API POZIV: ");
                        try
                        {
                            outFileLogEOtpremnicaXML("Otpremnica poslata uspešno.", documentNameXml, response, otpXML,
                                isProdukcija ? "PRODUKCIJA" : "DEMO", statusCheckResult, eotpId);
                        }
                        catch (Exception ex)
                        {
                            // The document is accepted: a report that can't be written must not send it again
                            Log.Upis_u_log("Greška pri upisu OUT fajla: " + ex.Message, "API POZIV: ");
                        }
                        return response;
                    }
                    else
                    {
                        // Any non-OK response is retried
                        Log.Upis_u_log($"Response: {response1.StatusCode} ({(int)response1.StatusCode})", "API POZIV: ");
                        
                        if (responseContent.Length > 0)
                        {
                            string errorPreview = responseContent.Length > 200 ? responseContent.Substring(0, 200) + "..." : responseContent;
                            Log.Upis_u_log("Response content: " + errorPreview, "API POZIV: ");
                        }
                        
                        // Final non-200: write the report and return the reply; earlier attempts
                        // continue to the sleep. A throw from this report is caught below and
                        // returned as a 500.
                        if (attempt == maxRetries)
                        {
                            Log.Upis_u_log($"All {maxRetries} attempts failed. Giving up.", "API POZIV: ");
                            outFileLogEOtpremnicaXML("Greška pri slanju otpremnice.", documentNameXml, response, otpXML,
                                isProdukcija ? "PRODUKCIJA" : "DEMO");
                            return response;
                        }
                        else
                        {
                            Log.Upis_u_log($"Request failed. Will retry in {attempt} second(s)...", "API POZIV: ");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Upis_u_log("EXCEPTION: " + ex.Message, "API POZIV: ");
                    
                    if (attempt == maxRetries)
                    {
                        return new HttpResponseMessage(HttpStatusCode.InternalServerError)
                        {
                            Content = new StringContent("Failed: " + ex.Message)
                        };
                    }
                    else
                    {
                        Log.Upis_u_log($"Will retry in {attempt} second(s)...", "API POZIV: ");
                    }
                }
                
                // Wait before retry (linear backoff: 1s, 2s, 3s...)
                if (attempt < maxRetries)
                {
                    int delayMs = 1000 * attempt;
                    System.Threading.Thread.Sleep(delayMs);
                }
            }
            
            // Only reached with maxRetries of 0 or less; otherwise each last attempt returns
            // inside the loop.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError)
            {
                Content = new StringContent("Failed after all retries.")
            };
        }

        /// <summary>
        /// Send ApplicationResponse XML document from memory
        /// </summary>
        internal HttpResponseMessage PosaljiApplicationResponseXml(string appXml, string documentNameXml, string requestId = null, int maxRetries = 3)
        {
            // Sends an ApplicationResponse held in memory: the UTF-8 bytes of appXml go out as the
            // File part under the name documentNameXml, so nothing is read from disk. The
            // environment follows firmAPIB, an empty 200 is polled like a despatch advice, and the
            // report is tagged with request type APPLICATION_RESPONSE.
            Log.Upis_u_log("========== POCETAK SLANJA APPLICATION RESPONSE ==========", "API POZIV: ");

            // Null, empty or whitespace-only XML returns 400 before any request or report.
            if (string.IsNullOrWhiteSpace(appXml))
            {
                return new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    Content = new StringContent("ApplicationResponse XML is empty")
                };
            }

            string effectiveRequestId = string.IsNullOrWhiteSpace(requestId) ? DateTime.UtcNow.ToString("yyyyMMddHHmmss") : requestId;

            // The lookup sits in an empty catch, so if reading the parameter list throws, the send
            // quietly goes to the demo host; the break stops at the first production match.
            bool isProdukcija = false;
            try
            {
                foreach (Parametri o in Class1.ListaOtpParametara)
                {
                    if (o.PIB == firmAPIB && o.Okruzenje == "PRODUKCIJA")
                    {
                        isProdukcija = true;
                        break;
                    }
                }
            }
            catch { }

            for (int attempt = 1; attempt <= maxRetries; attempt++)
            {
                // Use unique RequestId for retry attempts
                string currentRequestId = attempt == 1 ? effectiveRequestId : $"{effectiveRequestId}-r{attempt}";

                if (attempt > 1)
                {
                    Log.Upis_u_log($"Retry attempt {attempt}/{maxRetries} (RequestId: {currentRequestId})", "API POZIV: ");
                }

                try
                {
                    // No explicit Content-Type header is added here; RestSharp builds the
                    // multipart body itself from the added file and form field.
                    var client = new RestClient(isProdukcija ? EndpointUrlProdukcija : EndpointUrl) { Timeout = -1 };
                    var request = new RestRequest(Method.POST);
                    request.AddHeader("Api-Key", firmAAPIKey);
                    request.AddHeader("Accept", "*/*");
                    request.AddHeader("Connection", "keep-alive");
                    // Encoding.UTF8.GetBytes emits no byte order mark, so the part holds exactly
                    // the characters of appXml, whatever encoding its XML declaration names.
                    byte[] fileBytes = Encoding.UTF8.GetBytes(appXml);
                    request.AddFile("File", fileBytes, documentNameXml, "text/xml");
                    request.AddParameter("RequestId", currentRequestId);

                    System.Net.ServicePointManager.SecurityProtocol =
                        System.Net.SecurityProtocolType.Tls |
                        System.Net.SecurityProtocolType.Tls11 |
                        System.Net.SecurityProtocolType.Tls12;

                    IRestResponse response1 = client.Execute(request);

                    string responseContent = response1.Content ?? string.Empty;
                    // The wrapped reply is labelled application/xml in UTF-8 regardless of what
                    // the service sent back; only the body text is kept.
                    HttpResponseMessage response = new HttpResponseMessage(response1.StatusCode)
                    {
                        Content = new StringContent(responseContent, Encoding.UTF8, "application/xml")
                    };

                    if (response1.StatusCode == HttpStatusCode.OK)
                    {
                        Log.Upis_u_log("ApplicationResponse sent: 200 OK (RequestId: " + currentRequestId + ")", "API POZIV: ");

                        string statusCheckResult = null;
                        string eotpId = null;

                        if (responseContent.Length == 0)
                        {
                            PollForFinalStatus(currentRequestId, out eotpId, out statusCheckResult);
                        }

                        // appXml starts with '<' for any XML text, so the report's EOtpId and
                        // IDENTIFIKATOR PRISTUPA lines come from its cbc:UUID, or from a fresh
                        // random GUID when it has none.
                        outFileLogEOtpremnicaXML("ApplicationResponse poslat.", documentNameXml, response, appXml,
                            isProdukcija ? "PRODUKCIJA" : "DEMO", statusCheckResult, eotpId, "APPLICATION_RESPONSE");
                        return response;
                    }

                    Log.Upis_u_log($"ApplicationResponse send failed: {response1.StatusCode}", "API POZIV: ");

                    // The failure report passes the raw error body as statusCheckResult, so it
                    // lands verbatim in the STATUS PROVERA block and, when it is a JSON object, is
                    // also parsed for a status.
                    if (attempt == maxRetries)
                    {
                        outFileLogEOtpremnicaXML("Greška pri slanju ApplicationResponse.", documentNameXml, response, appXml,
                            isProdukcija ? "PRODUKCIJA" : "DEMO", responseContent, null, "APPLICATION_RESPONSE");
                        return response;
                    }
                }
                catch (Exception ex)
                {
                    Log.Upis_u_log($"Exception sending ApplicationResponse attempt {attempt}: {ex.Message}", "API POZIV: ");

                    if (attempt == maxRetries)
                    {
                        return new HttpResponseMessage(HttpStatusCode.InternalServerError)
                        {
                            Content = new StringContent("Failed: " + ex.Message)
                        };
                    }
                }

                // Non-200 replies before the last attempt are only logged; the waits are 1 s and
                // then 2 s with the default three attempts.
                if (attempt < maxRetries)
                {
                    System.Threading.Thread.Sleep(1000 * attempt);
                }
            }

            return new HttpResponseMessage(HttpStatusCode.InternalServerError)
            {
                Content = new StringContent("Failed after all retries.")
            };
        }

        /// <summary>
        /// Download PDF of an incoming despatch advice
        /// </summary>
        internal byte[] DownloadCustomerDespatchAdvicePdf(string despatchAdviceId)
        {
            // Fetches the PDF rendering of an incoming despatch advice by its id. Returns the raw
            // bytes only for a 200 with a non-empty body; any other status, an empty body or an
            // exception gives null, so every caller must check for null.
            try
            {
                Log.Upis_u_log("Downloading PDF for despatch advice: " + despatchAdviceId, "PDF DOWNLOAD: ");

                bool isProdukcija = false;
                foreach (Parametri o in Class1.ListaOtpParametara)
                {
                    if (o.PIB == firmAPIB && o.Okruzenje == "PRODUKCIJA")
                        isProdukcija = true;
                }

                // The id is URL-encoded before it is placed in the path, so a '/' in it becomes
                // %2F and stays inside one path segment instead of changing the route.
                string endpointDemo = "https://api.demoeotpremnica.mfin.gov.rs/public/documents/customers/despatch-advices/" + WebUtility.UrlEncode(despatchAdviceId) + "/pdf/download";
                string endpointProdukcija = "https://api.eotpremnica.mfin.gov.rs/public/documents/customers/despatch-advices/" + WebUtility.UrlEncode(despatchAdviceId) + "/pdf/download";

                var client = new RestClient(isProdukcija ? endpointProdukcija : endpointDemo);
                client.Timeout = -1;
                var request = new RestRequest(Method.GET);
                request.AddHeader("Api-Key", firmAAPIKey);
                request.AddHeader("Accept", "application/pdf");

                System.Net.ServicePointManager.SecurityProtocol =
                    System.Net.SecurityProtocolType.Tls |
                    System.Net.SecurityProtocolType.Tls11 |
                    System.Net.SecurityProtocolType.Tls12;

                IRestResponse response1 = client.Execute(request);

                // RawBytes is used rather than Content, so the binary PDF is returned without
                // passing through text decoding.
                if (response1.StatusCode == HttpStatusCode.OK && response1.RawBytes != null && response1.RawBytes.Length != 0)
                {
                    Log.Upis_u_log($"PDF downloaded successfully: {despatchAdviceId}, Size: {response1.RawBytes.Length} bytes", "PDF DOWNLOAD: ");
                    return response1.RawBytes;
                }

                Log.Upis_u_log($"PDF download failed: {despatchAdviceId}, Status: {response1.StatusCode}", "PDF DOWNLOAD: ");
                return null;
            }
            catch (Exception ex)
            {
                Log.Upis_u_log("Error downloading PDF for " + despatchAdviceId + ": " + ex.Message, "PDF DOWNLOAD: ");
                return null;
            }
        }

        /// <summary>
        /// Download XML of an incoming despatch advice
        /// </summary>
        internal string DownloadCustomerDespatchAdviceXml(string despatchAdviceId)
        {
            // Same request as the PDF download but for the XML rendering; returns the body text
            // for a 200 with non-empty content, otherwise null, and logs and returns null on
            // exceptions.
            try
            {
                Log.Upis_u_log("Downloading XML for despatch advice: " + despatchAdviceId, "XML DOWNLOAD: ");

                bool isProdukcija = false;
                foreach (Parametri o in Class1.ListaOtpParametara)
                {
                    if (o.PIB == firmAPIB && o.Okruzenje == "PRODUKCIJA")
                        isProdukcija = true;
                }

                string endpointDemo = "https://api.demoeotpremnica.mfin.gov.rs/public/documents/customers/despatch-advices/" + WebUtility.UrlEncode(despatchAdviceId) + "/xml/download";
                string endpointProdukcija = "https://api.eotpremnica.mfin.gov.rs/public/documents/customers/despatch-advices/" + WebUtility.UrlEncode(despatchAdviceId) + "/xml/download";

                var client = new RestClient(isProdukcija ? endpointProdukcija : endpointDemo);
                client.Timeout = -1;
                var request = new RestRequest(Method.GET);
                request.AddHeader("Api-Key", firmAAPIKey);
                request.AddHeader("Accept", "application/xml");

                System.Net.ServicePointManager.SecurityProtocol =
                    System.Net.SecurityProtocolType.Tls |
                    System.Net.SecurityProtocolType.Tls11 |
                    System.Net.SecurityProtocolType.Tls12;

                IRestResponse response1 = client.Execute(request);

                // The returned string is the text RestSharp decoded from the response bytes; an
                // empty or missing body counts as a failure even with status 200.
                if (response1.StatusCode == HttpStatusCode.OK && !string.IsNullOrEmpty(response1.Content))
                {
                    Log.Upis_u_log($"XML downloaded successfully: {despatchAdviceId}, Size: {response1.Content.Length} bytes", "XML DOWNLOAD: ");
                    return response1.Content;
                }

                Log.Upis_u_log($"XML download failed: {despatchAdviceId}, Status: {response1.StatusCode}", "XML DOWNLOAD: ");
                return null;
            }
            catch (Exception ex)
            {
                Log.Upis_u_log("Error downloading XML for " + despatchAdviceId + ": " + ex.Message, "XML DOWNLOAD: ");
                return null;
            }
        }

        /// <summary>
        /// Extract UUID from XML content
        /// </summary>
        private string ExtractUuidFromXml(string xmlContent)
        {
            // Plain text search with no XML parsing: the first <cbc:UUID> anywhere in the text
            // wins, then a bare <UUID>. Start tags with attributes or another prefix don't match,
            // and an empty element (end tag directly after the start tag) is skipped because the
            // end must lie strictly after the start.
            try
            {
                // Look for <cbc:UUID> or <UUID>
                int uuidStart = xmlContent.IndexOf("<cbc:UUID>");
                if (uuidStart >= 0)
                {
                    // Moves past the start tag: for '<cbc:UUID> abc </cbc:UUID>' the slice is '
                    // abc ', and Trim returns 'abc'.
                    uuidStart += "<cbc:UUID>".Length;
                    int uuidEnd = xmlContent.IndexOf("</cbc:UUID>", uuidStart);
                    if (uuidEnd > uuidStart)
                    {
                        return xmlContent.Substring(uuidStart, uuidEnd - uuidStart).Trim();
                    }
                }
                
                uuidStart = xmlContent.IndexOf("<UUID>");
                if (uuidStart >= 0)
                {
                    uuidStart += "<UUID>".Length;
                    int uuidEnd = xmlContent.IndexOf("</UUID>", uuidStart);
                    if (uuidEnd > uuidStart)
                    {
                        return xmlContent.Substring(uuidStart, uuidEnd - uuidStart).Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Upis_u_log("Could not extract UUID from XML: " + ex.Message, "DEBUG: ");
            }
            
            // Callers always get a non-empty value, so a missing UUID can't be detected from the
            // result; each call without a UUID returns a new GUID, so two calls on the same text
            // give different values.
            return Guid.NewGuid().ToString(); // Fallback
        }

        /// <summary>
        /// Extract cbc:ID from XML content
        /// </summary>
        private string ExtractIdFromXml(string xmlContent)
        {
            // Same text search for <cbc:ID> and then <ID>, returning the first match after
            // trimming, or an empty string when neither is found. UBL also uses cbc:ID inside
            // nested references, so whichever cbc:ID comes first in the text is the one returned.
            try
            {
                // Look for <cbc:ID> or <ID>
                int idStart = xmlContent.IndexOf("<cbc:ID>");
                if (idStart >= 0)
                {
                    idStart += "<cbc:ID>".Length;
                    int idEnd = xmlContent.IndexOf("</cbc:ID>", idStart);
                    if (idEnd > idStart)
                    {
                        return xmlContent.Substring(idStart, idEnd - idStart).Trim();
                    }
                }
                
                idStart = xmlContent.IndexOf("<ID>");
                if (idStart >= 0)
                {
                    idStart += "<ID>".Length;
                    int idEnd = xmlContent.IndexOf("</ID>", idStart);
                    if (idEnd > idStart)
                    {
                        return xmlContent.Substring(idStart, idEnd - idStart).Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Upis_u_log("Could not extract ID from XML: " + ex.Message, "DEBUG: ");
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Extract supplier PIB from XML content (supplier EndpointID with schemeID=9948)
        /// </summary>
        public static string ExtractPibFromXml(string xmlContent)
        {
            try
            {
                // Parses with LINQ to XML using the fixed UBL 2 namespace URIs, so the prefixes in
                // the document don't matter. Returns the trimmed value of the first EndpointID
                // under DespatchSupplierParty/Party whose schemeID is exactly 9948; the value
                // isn't checked for digits or length. Malformed XML is logged as an error, other
                // exceptions as debug, and both give an empty string.
                XDocument xDoc = XDocument.Parse(xmlContent);

                XNamespace cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
                XNamespace cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
                
                // EndpointID with schemeID=9948
                var supplierPib = xDoc.Descendants(cac + "DespatchSupplierParty")
                    .Descendants(cac + "Party")
                    .Elements(cbc + "EndpointID")
                    .FirstOrDefault(e => (string)e.Attribute("schemeID") == "9948")?.Value;
                
                if (!string.IsNullOrEmpty(supplierPib))
                {
                    return supplierPib.Trim();
                }
                
            }
            catch (XmlException ex)
            {
                Log.Upis_u_log("Greška pri parsiranju XML-a: " + ex.Message, "ERROR: ");
            }
            catch (Exception ex)
            {
                Log.Upis_u_log("Nije moguće izvući PIB iz XML-a: " + ex.Message, "DEBUG: ");
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Extract PIB from DespatchAdvice XML (supplier EndpointID first, then delivery customer EndpointID)
        /// </summary>
        public static string ExtractPibFromDespatchAdvice(string xmlContent)
        {
            try
            {
                // Malformed XML throws here and ends in the XmlException handler, returning an
                // empty string.
                XDocument xDoc = XDocument.Parse(xmlContent);

                // Namespaces are read from the prefixes declared on the root element; a document
                // that declares cbc or cac only on inner elements, or binds the UBL namespaces to
                // other prefixes, yields an empty string here.
                XNamespace cbc = xDoc.Root.GetNamespaceOfPrefix("cbc");
                XNamespace cac = xDoc.Root.GetNamespaceOfPrefix("cac");

                if (cac == null || cbc == null)
                {
                    return string.Empty;
                }

                // Supplier first
                var supplierEndpoint = xDoc.Descendants(cac + "DespatchSupplierParty")
                    .Descendants(cac + "Party")
                    .Elements(cbc + "EndpointID")
                    .FirstOrDefault();
                // Only exactly 9 characters that parse as a long are accepted: '123456789' passes,
                // while 'RS123456789' (11 characters) or '12345678' (8) fail and the delivery
                // customer is tried next. Only the first EndpointID of the party counts, and
                // schemeID is ignored.
                if (supplierEndpoint != null && supplierEndpoint.Value.Trim().Length == 9 && long.TryParse(supplierEndpoint.Value.Trim(), out _))
                    return supplierEndpoint.Value.Trim();

                // Delivery customer fallback
                var customerEndpoint = xDoc.Descendants(cac + "DeliveryCustomerParty")
                    .Descendants(cac + "Party")
                    .Elements(cbc + "EndpointID")
                    .FirstOrDefault();
                // Fallback: the same check on DeliveryCustomerParty, so with a malformed supplier
                // endpoint the PIB returned, and the environment chosen by PosaljiDokumentXML,
                // follows the customer.
                if (customerEndpoint != null && customerEndpoint.Value.Trim().Length == 9 && long.TryParse(customerEndpoint.Value.Trim(), out _))
                    return customerEndpoint.Value.Trim();
            }
            catch (XmlException ex)
            {
                Log.Upis_u_log("Greška pri parsiranju XML-a: " + ex.Message, "ERROR: ");
            }
            catch (Exception ex)
            {
                Log.Upis_u_log("Nije moguće izvući PIB iz XML-a: " + ex.Message, "DEBUG: ");
            }

            return string.Empty;
        }

        /// <summary>
        /// Extract Supplier PIB (Pošiljalac) from XML using actual namespaces and formats
        /// </summary>
        public static string ExtractSupplierPibFromXml(string xmlContent)
        {
            try
            {
                // Tries two supplier fields in order and returns the first valid 9-digit PIB, or
                // an empty string. If the root lacks the cbc or cac prefix it switches to
                // ExtractPibFallback, which matches by local names and is not limited to the
                // supplier party.
                XDocument xDoc = XDocument.Parse(xmlContent);

                // Define actual namespaces used in this project
                XNamespace cac = xDoc.Root.GetNamespaceOfPrefix("cac");
                XNamespace cbc = xDoc.Root.GetNamespaceOfPrefix("cbc");

                if (cac == null || cbc == null)
                {
                    // ExtractPibFallback works on local names only, so it still finds CompanyID
                    // elements when the root declares the namespaces under other prefixes or as a
                    // default namespace.
                    return ExtractPibFallback(xDoc);
                }

                // Method 1: From DespatchSupplierParty > Party > PartyTaxScheme > CompanyID (RS prefix + 9-digit PIB)
                var supplierPib = xDoc.Descendants(cac + "DespatchSupplierParty")
                    .Descendants(cac + "Party")
                    .Descendants(cac + "PartyTaxScheme")
                    .Elements(cbc + "CompanyID")
                    .FirstOrDefault();

                // Only the first CompanyID is examined. 'RS123456789' (11 characters) yields
                // '123456789', a plain '123456789' is returned as is, and anything else, such as
                // 'RS12345678', falls through to the EndpointID check.
                if (supplierPib != null)
                {
                    string rawPib = supplierPib.Value.Trim();
                    // Check format with RS prefix (RS + 9-digit PIB)
                    if (rawPib.StartsWith("RS", StringComparison.OrdinalIgnoreCase) && rawPib.Length == 11)
                    {
                        string actualPib = rawPib.Substring(2);
                        if (actualPib.Length == 9 && long.TryParse(actualPib, out _))
                        {
                            return actualPib;
                        }
                    }
                    // Fallback for 9-digit direct PIB
                    if (rawPib.Length == 9 && long.TryParse(rawPib, out _))
                    {
                        return rawPib;
                    }
                }

                // Method 2: From DespatchSupplierParty > Party > EndpointID (9-digit)
                var supplierEndpoint = xDoc.Descendants(cac + "DespatchSupplierParty")
                    .Descendants(cac + "Party")
                    .Elements(cbc + "EndpointID")
                    .FirstOrDefault();

                if (supplierEndpoint != null)
                {
                    // Reached when the CompanyID is missing or invalid; the first EndpointID of
                    // the supplier party must itself be exactly 9 characters that parse as a long.
                    string rawPib = supplierEndpoint.Value.Trim();
                    // Endpoint usually has 9-digit format, check if it's 9
                    if (rawPib.Length == 9 && long.TryParse(rawPib, out _))
                    {
                        return rawPib;
                    }
                }
            }
            catch (XmlException ex)
            {
                Log.Upis_u_log("Greška pri parsiranju XML-a (Supplier PIB): " + ex.Message, "ERROR: ");
            }
            catch (Exception ex)
            {
                Log.Upis_u_log("Nije moguće izvući PIB Pošiljaoca iz XML-a: " + ex.Message, "DEBUG: ");
            }

            return string.Empty;
        }

        /// <summary>
        /// Fall back to searching any PartyTaxScheme CompanyID for a 9-digit PIB
        /// </summary>
        private static string ExtractPibFallback(XDocument doc)
        {
            // Search specifically within each PartyTaxScheme first
            var companyIds = doc.Descendants()
                .Where(e => e.Name.LocalName == "CompanyID" &&
                           e.Parent != null &&
                           e.Parent.Name.LocalName == "PartyTaxScheme")
                .Select(e => e.Value.Trim());

            // Scans every CompanyID whose parent is a PartyTaxScheme by local name, in document
            // order and across all parties, so the first valid one may belong to a customer rather
            // than the supplier. The test accepts 9 digits, optionally after an RS prefix on an
            // 11-character value; with no candidate passing, an empty string is returned.
            string pib = companyIds.FirstOrDefault(rawPib =>
            {
                string checkPib = rawPib;
                // Handle format with RS prefix
                if (checkPib.StartsWith("RS", StringComparison.OrdinalIgnoreCase) && checkPib.Length == 11)
                {
                    checkPib = checkPib.Substring(2); // Extract 9-digit PIB
                }
                return checkPib.Length == 9 && long.TryParse(checkPib, out _);
            });

            // Return the found PIB or empty
            return pib ?? string.Empty;
        }

        /// <summary>
        /// Writes the text report for a despatch advice send to ..\slanje\out\&lt;name&gt;.out,
        /// where &lt;name&gt; is the file name without a trailing .xml. An existing report of that
        /// name is first renamed with a time stamp, so the new file holds only this send. The
        /// report records HTTP status, message, environment, PIB, internal id, UUID, event id, the
        /// document status parsed from the status JSON, business fields, validation messages and
        /// the raw status text; most lines also go to Log.Upis_u_log.
        /// </summary>
        internal void outFileLogEOtpremnica(string logMessage, string filename, HttpResponseMessage response1, DespatchAdviceType otp, string okruzenje, string statusCheckResult = null, string eotpId = null)
        {
            // Remove .xml extension from filename if present to prevent double extension
            if (filename.Length > 4 && filename.Substring(filename.Length - 4).ToLower() == ".xml")
            {
                // Case-insensitive: 'OTP1.XML' becomes 'OTP1'. The length test leaves a name that
                // is just '.xml' unchanged.
                filename = filename.Substring(0, filename.Length - 4);
            }
            
            string imeLog = "EFaktura API Otpremnica: ";
            string filenameOUT = "..\\slanje\\out\\" + filename + ".out";
            if (System.IO.File.Exists(filenameOUT))
            {
                // Rotation: the stamp comes from the last line that begins with DATUM I VREME;
                // these report methods never write such a line, so without one the current local
                // time is used.
                string[] lines = System.IO.File.ReadAllLines(filenameOUT);
                bool dynamicName = true;
                string datetimeOUT = "";
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].IndexOf("DATUM I VREME") == 0)
                    {
                        // Takes the text from the 15th character on, skipping the 13-character
                        // label and one separator, and turns : . / \ and spaces into dashes, so a
                        // value 'A.B C:D' becomes 'A-B-C-D'. A line that is only the 13-character
                        // label makes Substring throw ArgumentOutOfRangeException, which leaves
                        // this method.
                        datetimeOUT = lines[i].Substring(14);
                        datetimeOUT = datetimeOUT.Replace(":", "-");
                        datetimeOUT = datetimeOUT.Replace(".", "-");
                        datetimeOUT = datetimeOUT.Replace("/", "-");
                        datetimeOUT = datetimeOUT.Replace("\\", "-");
                        datetimeOUT = datetimeOUT.Replace(" ", "-");
                        dynamicName = false;
                    }
                }
                if (dynamicName)
                {
                    // Fields are not zero-padded: hour 9, minute 5 and second 3 end the stamp as
                    // '-9-5-3', after the year, month and day.
                    datetimeOUT = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString() + "-" + DateTime.Now.Hour.ToString() + "-" + DateTime.Now.Minute.ToString() + "-" + DateTime.Now.Second.ToString();
                }

                // The dot test runs on the name already stripped of .xml, so 'OTP.001' is rotated
                // to 'OTP-<stamp>.out' while the new report is still 'OTP.001.out'; a name without
                // a dot keeps its full text. File.Move throws if the rotated name already exists,
                // and that exception leaves this method.
                int tackaOUT = filename.LastIndexOf(".");
                if (tackaOUT > 0)
                {
                    System.IO.File.Move(filenameOUT, "..\\slanje\\out\\" + filename.Substring(0, tackaOUT) + "-" + datetimeOUT + ".out");
                }
                else
                {
                    System.IO.File.Move(filenameOUT, "..\\slanje\\out\\" + filename + "-" + datetimeOUT + ".out");
                }
            }

            Log.Upis_u_log(logMessage, "API POZIV: ");
            // After rotation the name is free, so AppendText creates a fresh file; the using block
            // closes it even when a later line throws.
            using (StreamWriter outputFile = System.IO.File.AppendText(filenameOUT))
            {
                outputFile.WriteLine("STATUS: " + response1.StatusCode.ToString());
                Log.Upis_u_log("STATUS: " + response1.StatusCode.ToString(), "API POZIV EOTP: ");

                string strError = response1.StatusCode.ToString() ?? "";
                // HttpStatusCode 504 has the name GatewayTimeout, so this branch replaces the body
                // with a fixed unavailability message in the file and the log.
                if (response1.StatusCode.ToString().IndexOf("GatewayTimeout") >= 0)
                {
                    outputFile.WriteLine("PORUKA: " + $"Sistem E Faktura RS trenutno nedostupan! Greska 504");
                    Log.Upis_u_log("PORUKA: " + $"Sistem E Faktura RS trenutno nedostupan! Greska 504", $"KONEKCIJA:");
                    strError = $"Sistem E Faktura RS trenutno nedostupan! Greska 504";
                }
                else
                {
                    string rawResponse = response1.Content.ReadAsStringAsync().Result;

                    if (response1.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // On 200 the service body is replaced by OK followed by a small JSON
                        // object holding otp's UUID, so a success report shows the document's own
                        // UUID and never the service reply.
                        rawResponse = "OK{\"EOtpId\":\"" + (string)otp.UUID + "\"}";
                    }

                    // Bodies longer than 1003 characters are cut to their first 1000; lengths from
                    // 1001 to 1003 are kept whole.
                    if (rawResponse.Length > 1003)
                    {
                        rawResponse = rawResponse.Substring(0, 1000);
                    }

                    // A status code of 0, which RestSharp reports when no response was received,
                    // prints as '0' because HttpStatusCode has no member with that value; the
                    // message then states that there was no connection.
                    outputFile.WriteLine("PORUKA: "+(response1.StatusCode.ToString() != "0" ? rawResponse : "Bez konekcije ka sistemu E Faktura"));

                    Log.Upis_u_log("PORUKA: " + (response1.StatusCode.ToString() != "0" ? rawResponse : "Bez konekcije ka sistemu E Faktura"), $"KONEKCIJA:");
                    if (response1.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        strError = " STATUS: OK!";
                    }
                    else
                    {
                        strError = $" GREŠKA! " + response1.Content.ReadAsStringAsync().Result;
                    }

                }

                outputFile.WriteLine("OKRUZENJE: " + okruzenje);
                Log.Upis_u_log("OKRUZENJE: " + okruzenje, imeLog);

                // The PIB line shows firmAPIB, even though PosaljiDokument chose the environment
                // from the supplier EndpointID inside otp.
                outputFile.WriteLine("PIB: " + firmAPIB);
                Log.Upis_u_log("PIB: " + firmAPIB, "INFO");
                outputFile.WriteLine("INTERNI_ID: " + interniId);
                Log.Upis_u_log("INTERNI_ID: " + interniId, "INFO");

                outputFile.WriteLine("IDENTIFIKATOR PRISTUPA: " + (string)otp.UUID);
                Log.Upis_u_log("IDENTIFIKATOR PRISTUPA: " + (string)otp.UUID, imeLog);

                // Add EOT ID if available
                if (!string.IsNullOrEmpty(eotpId))
                {
                    outputFile.WriteLine("EOTP_ID: " + eotpId);
                    Log.Upis_u_log("EOTP_ID: " + eotpId, imeLog);
                }

                // Add status - show actual status from API, don't hide
                StatusResponse status = null;
                string statusValue = "UNKNOWN";
                
                try
                {
                    // First try to parse from statusCheckResult (full JSON response with all business rules)
                    if (!string.IsNullOrEmpty(statusCheckResult))
                    {
                        // Only text that looks like JSON is parsed. A top-level array passes this
                        // test, but JObject.Parse in ParseStatusJsonResponse rejects it, the
                        // method returns null, and the HTTP status fallback below applies.
                        string trimmedResult = statusCheckResult.Trim();
                        
                        // Check if it's actually JSON (starts with { or [)
                        if (trimmedResult.StartsWith("{") || trimmedResult.StartsWith("["))
                        {
                            status = ParseStatusJsonResponse(statusCheckResult, eotpId);
                            if (status != null && !string.IsNullOrEmpty(status.Status))
                            {
                                statusValue = status.Status;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Upis_u_log("Could not parse status JSON: " + ex.Message, "DEBUG: ");
                }
                
                // Fallback: If status not found in JSON, use HTTP response status
                if (string.IsNullOrEmpty(statusValue) || statusValue == "UNKNOWN")
                {
                    // The fallback also covers an empty status string, for example from a JSON
                    // null data.status, and writes the enum name such as OK or BadRequest.
                    statusValue = response1.StatusCode.ToString();
                }
                
                outputFile.WriteLine("STATUS OTP: " + statusValue);
                Log.Upis_u_log("STATUS OTP: " + statusValue, imeLog);

                // Add business fields from status if available
                if (status != null)
                {
                    if (!string.IsNullOrEmpty(status.CancelReason))
                    {
                        outputFile.WriteLine("RAZLOG OTKAZA: " + status.CancelReason);
                        Log.Upis_u_log("RAZLOG OTKAZA: " + status.CancelReason, imeLog);
                    }

                    if (!string.IsNullOrEmpty(status.TransportationStartDate))
                    {
                        outputFile.WriteLine("POCETAK TRANSPORTA: " + status.TransportationStartDate);
                        Log.Upis_u_log("POCETAK TRANSPORTA: " + status.TransportationStartDate, imeLog);
                    }

                    if (!string.IsNullOrEmpty(status.DeliveryConfirmationDateUtc))
                    {
                        outputFile.WriteLine("POTVRDJENI DATUM ISPORUKE: " + status.DeliveryConfirmationDateUtc);
                        Log.Upis_u_log("POTVRDJENI DATUM ISPORUKE: " + status.DeliveryConfirmationDateUtc, imeLog);
                    }

                    if (status.BusinessMessages != null && status.BusinessMessages.Count > 0)
                    {
                        // Only severities Error and Warning are counted, case-insensitively; other
                        // severities are listed but left out of the totals. Example: Error,
                        // warning and Info give 1 error(s), 1 warning(s).
                        int errorCount = status.BusinessMessages.Count(m => string.Equals(m.Severity, "Error", StringComparison.OrdinalIgnoreCase));
                        int warningCount = status.BusinessMessages.Count(m => string.Equals(m.Severity, "Warning", StringComparison.OrdinalIgnoreCase));
                        
                        outputFile.WriteLine();
                        outputFile.WriteLine("Validation Messages:");
                        outputFile.WriteLine(new string('-', 60));
                        
                        foreach (ValidationMessage msg in status.BusinessMessages)
                        {
                            outputFile.WriteLine($"[{msg.Severity}] {msg.Code}");
                            if (!string.IsNullOrEmpty(msg.Details))
                            {
                                outputFile.WriteLine($"  Details: {msg.Details}");
                            }
                            if (!string.IsNullOrEmpty(msg.Path))
                            {
                                outputFile.WriteLine($"  Path: {msg.Path}");
                            }
                            outputFile.WriteLine();
                        }
                        
                        outputFile.WriteLine(new string('-', 60));
                        outputFile.WriteLine($"Total: {errorCount} error(s), {warningCount} warning(s)");
                        
                        Log.Upis_u_log($"VALIDATION MESSAGES: {errorCount} error(s), {warningCount} warning(s)", imeLog);
                    }
                }

                // Append detailed status check result (contains all business rules and validation messages)
                if (!string.IsNullOrEmpty(statusCheckResult))
                {
                    outputFile.WriteLine("");
                    outputFile.WriteLine("========== STATUS PROVERA ==========");
                    // The raw status text is written whole, with no truncation, unlike the PORUKA
                    // line.
                    outputFile.WriteLine(statusCheckResult);
                    outputFile.WriteLine("====================================");
                }

                outputFile.WriteLine("--------------------------");
                Log.Upis_u_log("--------------------------", imeLog);
                outputFile.WriteLine(" ");
                Log.Upis_u_log(" ", imeLog);

                outputFile.Flush();
                outputFile.Close();
            }
        }

        /// <summary>
        /// Same rotation and report layout as outFileLogEOtpremnica, for callers that hold the
        /// document or a status reply as text instead of a DespatchAdviceType. Differences: an
        /// optional VRSTA ZAHTEVA line, INTERNI_ID set to the stripped file name, and the UUID
        /// taken from otpXML when it starts with '&lt;', otherwise from eotpId.
        /// PosaljiEotpIdZaStatus passes JSON as otpXML, which sends it down the eotpId branches.
        /// </summary>
        internal void outFileLogEOtpremnicaXML(string logMessage, string filename, HttpResponseMessage response1, string otpXML, string okruzenje, string statusCheckResult = null, string eotpId = null, string vrstaZahteva = null)
        {
            // Remove .xml extension from filename if present to prevent double extension
            if (filename.Length > 4 && filename.Substring(filename.Length - 4).ToLower() == ".xml")
            {
                filename = filename.Substring(0, filename.Length - 4);
            }
            
            string imeLog = "EFaktura API Otpremnica: ";
            string filenameOUT = "..\\slanje\\out\\" + filename + ".out";
            if (System.IO.File.Exists(filenameOUT))
            {
                string[] lines = System.IO.File.ReadAllLines(filenameOUT);
                bool dynamicName = true;
                string datetimeOUT = "";
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].IndexOf("DATUM I VREME") == 0)
                    {
                        datetimeOUT = lines[i].Substring(14);
                        datetimeOUT = datetimeOUT.Replace(":", "-");
                        datetimeOUT = datetimeOUT.Replace(".", "-");
                        datetimeOUT = datetimeOUT.Replace("/", "-");
                        datetimeOUT = datetimeOUT.Replace("\\", "-");
                        datetimeOUT = datetimeOUT.Replace(" ", "-");
                        dynamicName = false;
                    }
                }
                if (dynamicName)
                {
                    datetimeOUT = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString() + "-" + DateTime.Now.Hour.ToString() + "-" + DateTime.Now.Minute.ToString() + "-" + DateTime.Now.Second.ToString();
                }

                int tackaOUT = filename.LastIndexOf(".");
                if (tackaOUT > 0)
                {
                    System.IO.File.Move(filenameOUT, "..\\slanje\\out\\" + filename.Substring(0, tackaOUT) + "-" + datetimeOUT + ".out");
                }
                else
                {
                    System.IO.File.Move(filenameOUT, "..\\slanje\\out\\" + filename + "-" + datetimeOUT + ".out");
                }
            }

            Log.Upis_u_log(logMessage, "API POZIV: ");
            using (StreamWriter outputFile = System.IO.File.AppendText(filenameOUT))
            {
                outputFile.WriteLine("STATUS: " + response1.StatusCode.ToString());
                Log.Upis_u_log("STATUS: " + response1.StatusCode.ToString(), "API POZIV EOTP: ");

                string strError = response1.StatusCode.ToString() ?? "";
                if (response1.StatusCode.ToString().IndexOf("GatewayTimeout") >= 0)
                {
                    outputFile.WriteLine("PORUKA: " + $"Sistem E Faktura RS trenutno nedostupan! Greska 504");
                    Log.Upis_u_log("PORUKA: " + $"Sistem E Faktura RS trenutno nedostupan! Greska 504", $"KONEKCIJA:");
                    strError = $"Sistem E Faktura RS trenutno nedostupan! Greska 504";
                }
                else
                {
                    string rawResponse = response1.Content.ReadAsStringAsync().Result;

                    if (response1.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // Use template UUID as EOT ID (not timestamp requestId)
                        string templateUuid = otpXML.TrimStart().StartsWith("<") ? ExtractUuidFromXml(otpXML) : eotpId;
                        // When otpXML is not XML and eotpId is null, concatenation turns the null
                        // into an empty string, so the object holds an empty id.
                        rawResponse = "OK{\"EOtpId\":\"" + templateUuid + "\"}";
                    }

                    if (rawResponse.Length > 1003)
                    {
                        rawResponse = rawResponse.Substring(0, 1000);
                    }

                    outputFile.WriteLine("PORUKA: "+(response1.StatusCode.ToString() != "0" ? rawResponse : "Bez konekcije ka sistemu E Faktura"));

                    Log.Upis_u_log("PORUKA: " + (response1.StatusCode.ToString() != "0" ? rawResponse : "Bez konekcije ka sistemu E Faktura"), $"KONEKCIJA:");
                    if (response1.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        strError = " STATUS: OK!";
                    }
                    else
                    {
                        strError = $" GREŠKA! " + response1.Content.ReadAsStringAsync().Result;
                    }

                }

                outputFile.WriteLine("OKRUZENJE: " + okruzenje);
                Log.Upis_u_log("OKRUZENJE: " + okruzenje, imeLog);

                if (!string.IsNullOrEmpty(vrstaZahteva))
                {
                    outputFile.WriteLine("VRSTA ZAHTEVA: " + vrstaZahteva);
                    Log.Upis_u_log("VRSTA ZAHTEVA: " + vrstaZahteva, imeLog);
                }

                outputFile.WriteLine("PIB: " + firmAPIB);
                Log.Upis_u_log("PIB: " + firmAPIB, "INFO");
                // INTERNI_ID here is the report's base name; for a status query without
                // sourceFilename that is '<eotpId>.json'.
                outputFile.WriteLine("INTERNI_ID: " + filename);
                Log.Upis_u_log("INTERNI_ID: " + filename, "INFO");

                // Prefer XML content to resolve UUID for both complete and incomplete sections
                if (!string.IsNullOrEmpty(otpXML) && otpXML.TrimStart().StartsWith("<"))
                {
                    // ExtractUuidFromXml runs separately for the file line and the log line; for
                    // XML without a UUID each call returns its own random GUID, so the two values
                    // differ.
                    outputFile.WriteLine("IDENTIFIKATOR PRISTUPA: " + ExtractUuidFromXml(otpXML));
                    Log.Upis_u_log("IDENTIFIKATOR PRISTUPA: " + ExtractUuidFromXml(otpXML), imeLog);
                }
                else if (!string.IsNullOrEmpty(eotpId))
                {
                    // Fallback to eOtpId when XML is not available
                    outputFile.WriteLine("IDENTIFIKATOR PRISTUPA: " + eotpId);
                    Log.Upis_u_log("IDENTIFIKATOR PRISTUPA: " + eotpId, imeLog);
                }

                // Add EOT ID if available
                if (!string.IsNullOrEmpty(eotpId))
                {
                    outputFile.WriteLine("EOTP_ID: " + eotpId);
                    Log.Upis_u_log("EOTP_ID: " + eotpId, imeLog);
                }

                // Add status - show actual status from API, don't hide
                StatusResponse status = null;
                string statusValue = "UNKNOWN";
                
                try
                {
                    // First try to parse from statusCheckResult (full JSON response with all business rules)
                    if (!string.IsNullOrEmpty(statusCheckResult))
                    {
                        string trimmedResult = statusCheckResult.Trim();
                        
                        // Check if it's actually JSON (starts with { or [)
                        if (trimmedResult.StartsWith("{") || trimmedResult.StartsWith("["))
                        {
                            status = ParseStatusJsonResponse(statusCheckResult, eotpId);
                            if (status != null && !string.IsNullOrEmpty(status.Status))
                            {
                                statusValue = status.Status;
                            }
                        }
                    }
                }
                catch
                {
                    // Error parsing - use fallback
                }
                
                // Fallback: If status not found in JSON, use HTTP response status
                if (string.IsNullOrEmpty(statusValue) || statusValue == "UNKNOWN")
                {
                    statusValue = response1.StatusCode.ToString();
                }
                
                outputFile.WriteLine("STATUS OTP: " + statusValue);
                Log.Upis_u_log("STATUS OTP: " + statusValue, imeLog);

                // Add business fields from status if available
                if (status != null)
                {
                    if (!string.IsNullOrEmpty(status.CancelReason))
                    {
                        outputFile.WriteLine("RAZLOG OTKAZA: " + status.CancelReason);
                        Log.Upis_u_log("RAZLOG OTKAZA: " + status.CancelReason, imeLog);
                    }

                    if (!string.IsNullOrEmpty(status.TransportationStartDate))
                    {
                        outputFile.WriteLine("POCETAK TRANSPORTA: " + status.TransportationStartDate);
                        Log.Upis_u_log("POCETAK TRANSPORTA: " + status.TransportationStartDate, imeLog);
                    }

                    if (!string.IsNullOrEmpty(status.DeliveryConfirmationDateUtc))
                    {
                        outputFile.WriteLine("POTVRDJENI DATUM ISPORUDE: " + status.DeliveryConfirmationDateUtc);
                        Log.Upis_u_log("POTVRDJENI DATUM ISPORUDE: " + status.DeliveryConfirmationDateUtc, imeLog);
                    }

                    if (status.BusinessMessages != null && status.BusinessMessages.Count > 0)
                    {
                        int errorCount = status.BusinessMessages.Count(m => string.Equals(m.Severity, "Error", StringComparison.OrdinalIgnoreCase));
                        int warningCount = status.BusinessMessages.Count(m => string.Equals(m.Severity, "Warning", StringComparison.OrdinalIgnoreCase));
                        
                        outputFile.WriteLine();
                        outputFile.WriteLine("Validation Messages:");
                        outputFile.WriteLine(new string('-', 60));
                        
                        foreach (ValidationMessage msg in status.BusinessMessages)
                        {
                            outputFile.WriteLine($"[{msg.Severity}] {msg.Code}");
                            if (!string.IsNullOrEmpty(msg.Details))
                            {
                                outputFile.WriteLine($"  Details: {msg.Details}");
                            }
                            if (!string.IsNullOrEmpty(msg.Path))
                            {
                                outputFile.WriteLine($"  Path: {msg.Path}");
                            }
                            outputFile.WriteLine();
                        }
                        
                        outputFile.WriteLine(new string('-', 60));
                        outputFile.WriteLine($"Total: {errorCount} error(s), {warningCount} warning(s)");
                        
                        Log.Upis_u_log($"VALIDATION MESSAGES: {errorCount} error(s), {warningCount} warning(s)", imeLog);
                    }
                }

                // Append detailed status check result (contains all business rules and validation messages)
                if (!string.IsNullOrEmpty(statusCheckResult))
                {
                    outputFile.WriteLine("");
                    outputFile.WriteLine("========== STATUS PROVERA ==========");
                    outputFile.WriteLine(statusCheckResult);
                    outputFile.WriteLine("====================================");
                }

                outputFile.WriteLine("--------------------------");
                Log.Upis_u_log("--------------------------", imeLog);
                outputFile.WriteLine(" ");
                Log.Upis_u_log(" ", imeLog);

                outputFile.Flush();
                outputFile.Close();
            }
        }

        /// <summary>
        /// Parse JSON status response to extract document status and business fields
        /// Handles both direct document response: {"status":"Draft", "id":"...", ...}
        /// And items array response: {"items":[...], "status":"OK"}
        /// </summary>
        private StatusResponse ParseStatusJsonResponse(string jsonResponse, string requestIdToFind)
        {
            // Turns status JSON into a StatusResponse, or null when the text is empty, not a JSON
            // object, has neither status nor items, or has an empty items array. Both report
            // methods call it with the event id as requestIdToFind.
            if (string.IsNullOrEmpty(jsonResponse))
                return null;

            try
            {
                // JObject.Parse accepts only an object at the top level; an array or malformed
                // text throws, is logged in the catch below, and the method returns null.
                JObject jsonObj = JObject.Parse(jsonResponse);
                
                // First, check if this is a DIRECT document response (e.g., from /despatch-advices/{id} endpoint)
                // There status is a direct property, NOT inside items array
                if (jsonObj["status"] != null && jsonObj["items"] == null)
                {
                    // Direct form: business messages are not read here, so the report shows no
                    // validation list for this form. A JSON null field comes back as an empty
                    // string, since JValue.ToString() returns an empty string for a null value.
                    StatusResponse result = new StatusResponse
                    {
                        Status = jsonObj["status"]?.ToString(),
                        DocumentId = jsonObj["id"]?.ToString(),
                        Type = null, // Not used in direct document response
                        CancelReason = jsonObj["cancelReason"]?.ToString(),
                        TransportationStartDate = jsonObj["transportationStartDate"]?.ToString(),
                        DeliveryConfirmationDateUtc = jsonObj["deliveryConfirmationDateUtc"]?.ToString()
                    };
                    
                    return result;
                }

                // Otherwise, handle the items array response (e.g., from /requests/changes endpoint)
                JToken itemsArray = jsonObj["items"];
                
                // An items value with no children gives null, and the caller then falls back to
                // the HTTP status.
                if (itemsArray == null || !itemsArray.HasValues)
                    return null;

                JToken matchingItem = null;

                // Find the item with matching requestId (or event / document id), or the latest one
                foreach (JToken item in itemsArray.Children())
                {
                    string itemRequestId = item["requestId"]?.ToString();
                    // An item matches on any of three fields: requestId, its own id or
                    // data.documentId. With an empty requestIdToFind nothing matches, and the code
                    // below goes straight to the first item, skipping the Succeeded search.
                    if (!string.IsNullOrEmpty(requestIdToFind) && (itemRequestId == requestIdToFind || item["id"]?.ToString() == requestIdToFind || item["data"]?["documentId"]?.ToString() == requestIdToFind))
                    {
                        matchingItem = item;
                        break;
                    }
                }

                // If no specific match found, use the first item with "Succeeded" status or just the first item
                if (matchingItem == null && !string.IsNullOrEmpty(requestIdToFind))
                {
                    Log.Upis_u_log("RequestId '" + requestIdToFind + "' not found in status response. Looking for any Succeeded item.", "DEBUG: ");
                    // The Succeeded search is a substring test on type, so
                    // CancelDespatchAdviceSucceeded qualifies as well as DespatchAdviceSucceeded;
                    // the first such item in feed order wins.
                    matchingItem = itemsArray.Children().FirstOrDefault(i => (i["type"]?.ToString().IndexOf("Succeeded", StringComparison.OrdinalIgnoreCase) ?? -1) >= 0);
                }

                if (matchingItem == null)
                {
                    Log.Upis_u_log("No matching or Succeeded item found. Using first available item.", "DEBUG: ");
                    matchingItem = itemsArray.Children().FirstOrDefault();
                }

                if (matchingItem == null)
                    return null;

                // Extract status from the matching item
                JToken data = matchingItem["data"];
                // data.status is used when present; only a missing data object or missing status
                // property falls back to DeriveStatusFromType. A JSON null status yields an empty
                // string rather than the derived value, and the caller then falls back to the HTTP
                // status.
                StatusResponse statusResult = new StatusResponse
                {
                    Status = data?["status"]?.ToString() ?? DeriveStatusFromType(matchingItem["type"]?.ToString()),
                    DocumentId = data?["documentId"]?.ToString(),
                    Type = matchingItem["type"]?.ToString(),
                    CancelReason = data?["cancelReason"]?.ToString(),
                    TransportationStartDate = data?["transportationStartDate"]?.ToString(),
                    DeliveryConfirmationDateUtc = data?["deliveryConfirmationDateUtc"]?.ToString()
                };

                // Extract businessMessages if available
                JToken businessMessages = data?["businessMessages"];
                // Each message is copied field by field into the list that StatusResponse starts
                // with; absent fields stay null.
                if (businessMessages != null && businessMessages.HasValues)
                {
                    foreach (JToken msg in businessMessages.Children())
                    {
                        statusResult.BusinessMessages.Add(new ValidationMessage
                        {
                            Code = msg["code"]?.ToString(),
                            Severity = msg["severity"]?.ToString(),
                            Details = msg["details"]?.ToString(),
                            Path = msg["path"]?.ToString()
                        });
                    }
                }

                return statusResult;
            }
            catch (Exception ex)
            {
                Log.Upis_u_log("Error parsing status JSON: " + ex.Message, "ERROR: ");
                return null;
            }
        }

        /// <summary>
        /// Derive overall document status from item type
        /// Types: DespatchAdviceDraft, DespatchAdviceSucceeded, CancelDespatchAdviceSucceeded, 
        /// ConfirmDespatchAdviceSucceeded, DespatchAdviceFailed, CancelDespatchAdviceFailed,
        /// ConfirmDespatchAdviceFailed, DespatchAdvicePending, CancelDespatchAdvicePending,
        /// ConfirmDespatchAdvicePending
        /// </summary>
        private string DeriveStatusFromType(string typeValue)
        {
            // Substrings are tested in a fixed order, Succeeded, then Failed, then Pending, so a
            // type holding more than one of these words resolves by the earlier test.
            // ConfirmDespatchAdviceFailed gives Error, while DespatchAdviceDraft matches none and
            // is returned unchanged. An empty type gives Unknown, which differs in case from the
            // callers' UNKNOWN check and is therefore printed as is.
            if (string.IsNullOrEmpty(typeValue))
                return "Unknown";

            if (typeValue.IndexOf("Succeeded", StringComparison.OrdinalIgnoreCase) >= 0)
                return "Success";
            
            if (typeValue.IndexOf("Failed", StringComparison.OrdinalIgnoreCase) >= 0)
                return "Error";
            
            if (typeValue.IndexOf("Pending", StringComparison.OrdinalIgnoreCase) >= 0)
                return "Pending";

            // Any type without the three words is passed through unchanged, so new type names
            // appear in the report verbatim.
            return typeValue;
        }

        /// <summary>
        /// Parsed status of a despatch advice
        /// Business fields: status, cancelReason, transportationStartDate, deliveryConfirmationDateUtc, businessMessages
        /// </summary>
        private class StatusResponse
        {
            /// <summary>
            /// Holds the text read from the JSON as is; Type is filled only for the items form and
            /// stays null for the direct form.
            /// </summary>
            public string Status { get; set; }
            public string DocumentId { get; set; }
            public string Type { get; set; }
            
            // Business fields
            public string CancelReason { get; set; }
            public string TransportationStartDate { get; set; }
            public string DeliveryConfirmationDateUtc { get; set; }
            /// <summary>
            /// Starts as an empty list so ParseStatusJsonResponse can add to it without a null
            /// check; it stays empty for the direct form.
            /// </summary>
            public List<ValidationMessage> BusinessMessages { get; set; } = new List<ValidationMessage>();
        }

        /// <summary>
        /// One entry of data.businessMessages; any field may be null when the JSON omits it, and
        /// the report skips null or empty Details and Path but always prints Severity and Code.
        /// </summary>
        private class ValidationMessage
        {
            public string Code { get; set; }
            public string Severity { get; set; }
            public string Details { get; set; }
            public string Path { get; set; }
        }

        /// <summary>
        /// Send an EOT ID (from response) to check status of an existing document.
        /// Used for confirming delivery or querying document status.
        /// </summary>
        /// <param name="pib">Company PIB</param>
        /// <param name="apiKey">API Key</param>
        /// <param name="eotpId">EOT document ID to query</param>
        /// <param name="requestId">Optional RequestId for tracking (auto-generated if null)</param>
        /// <param name="vrstaZahteva">Optional: Request type indicator (CONFIRM, STATUS_CHECK, etc.)</param>
        /// <param name="sourceFilename">Optional: Original XML filename to use for log (if null, uses eotpId)</param>
        /// <param name="maxRetries">Number of retry attempts on failure</param>
        /// <returns>HTTP response with status content</returns>
        public HttpResponseMessage PosaljiEotpIdZaStatus(string pib, string apiKey, string eotpId, string requestId = null, string vrstaZahteva = null, string sourceFilename = null, int maxRetries = 3)
        {
            // Queries one supplier despatch advice by its event id with the given key, choosing
            // the environment from the pib argument. A 200 or 404 is reported to .out and returned
            // without further tries; other codes and exceptions are retried, the last non-OK reply
            // is returned without a report, and a last exception becomes a 500. An empty eotpId
            // gives 400 at once.
            if (string.IsNullOrWhiteSpace(eotpId))
            {
                Log.Upis_u_log("PosaljiEotpIdZaStatus: eotpId is null or empty", "API POZIV: ");
                return new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    Content = new StringContent("eotpId is required")
                };
            }

            // GET /suppliers/despatch-advices/{id} - direct status query by EOT ID
            string baseUrlDemo = "https://api.demoeotpremnica.mfin.gov.rs/public/documents/suppliers/despatch-advices/" + WebUtility.UrlEncode(eotpId);
            string baseUrlProd = "https://api.eotpremnica.mfin.gov.rs/public/documents/suppliers/despatch-advices/" + WebUtility.UrlEncode(eotpId);
            
            bool isProd = false;
            foreach (Parametri o in Class1.ListaOtpParametara)
            {
                if (o.PIB == pib && o.Okruzenje == "PRODUKCIJA")
                    isProd = true;
            }

            // Generate RequestId if not provided
            if (string.IsNullOrWhiteSpace(requestId))
            {
                // The same request id goes with every attempt, unlike the send methods, which
                // append -r suffixes on retries.
                requestId = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
            }

            for (int attempt = 1; attempt <= maxRetries; attempt++)
            {
                try
                {
                    var client = new RestClient(isProd ? baseUrlProd : baseUrlDemo) { Timeout = -1 };
                    var request = new RestRequest(Method.GET);
                    request.AddHeader("Api-Key", apiKey);
                    request.AddHeader("Accept", "application/json");
                    request.AddHeader("Accept-Encoding", "gzip,deflate");
                    request.AddHeader("Connection", "keep-alive");

                    // RequestId as QUERY STRING parameter (appended to URL)
                    request.AddParameter("RequestId", requestId, ParameterType.QueryString);

                    System.Net.ServicePointManager.SecurityProtocol =
                        System.Net.SecurityProtocolType.Tls |
                        System.Net.SecurityProtocolType.Tls11 |
                        System.Net.SecurityProtocolType.Tls12;

                    Log.Upis_u_log($"PosaljiEotpIdZaStatus attempt {attempt} EOTP={eotpId} RequestId={requestId}", "API POZIV: ");
                    IRestResponse response1 = client.Execute(request);

                    string content = response1.Content ?? string.Empty;
                    Log.Upis_u_log($"PosaljiEotpIdZaStatus response Status={response1.StatusCode}, Len={content.Length}", "API POZIV: ");

                    HttpResponseMessage response = new HttpResponseMessage(response1.StatusCode)
                    {
                        Content = new StringContent(content, Encoding.UTF8, "application/json")
                    };

                    // Check EOT status from 'data.status' first, then fallback to 'status'
                    if (response1.StatusCode == HttpStatusCode.OK)
                    {
                        try
                        {
                            // A 200 body that isn't a JSON object throws here; the catch logs it
                            // and the response is still returned, but no report is written.
                            JObject json = JObject.Parse(content);
                            // This status is only logged. The report parses content again through
                            // ParseStatusJsonResponse, which for a direct object reads only the
                            // top-level status, so a body with only data.status and no items gives
                            // a null parse and the report shows the HTTP status.
                            string eotStatus = json["data"]?["status"]?.ToString() ?? json["status"]?.ToString();
                            Log.Upis_u_log($"EOTP {eotpId} status: {eotStatus}", "API POZIV: ");
                            string sourceName;
                            if (!string.IsNullOrWhiteSpace(sourceFilename))
                            {
                                sourceName = sourceFilename;
                            }
                            else
                            {
                                // Without sourceFilename the report is named after the event id as
                                // '<id>.json.out', and an older one is rotated to
                                // '<id>-<stamp>.out' because rotation cuts the name at its last
                                // dot.
                                sourceName = eotpId + ".json";
                            }
                            
                            // content serves both as the document text and as statusCheckResult;
                            // being JSON, it routes the report's identifier lines to eotpId and
                            // its status through the direct-object parse.
                            outFileLogEOtpremnicaXML("Status proveren.", sourceName, response, content, isProd ? "PRODUKCIJA" : "DEMO", content, eotpId, vrstaZahteva);
                        }
                        catch (Exception ex)
                        {
                            Log.Upis_u_log("PosaljiEotpIdZaStatus: greška u parsiranju JSON-a: " + ex.Message, "API POZIV: ");
                        }
                        return response;
                    }
                    // 404 is a definitive "not found" response
                    else if (response1.StatusCode == HttpStatusCode.NotFound)
                    {
                        Log.Upis_u_log($"EOTP {eotpId} NOT FOUND (404)", "API POZIV: ");
                        // Log the not found response
                        string sourceName;
                        if (!string.IsNullOrWhiteSpace(sourceFilename))
                        {
                            sourceName = sourceFilename;
                        }
                        else
                        {
                            sourceName = eotpId + ".json";
                        }
                        
                        // The synthetic body has a top-level status of NotFound, so the report's
                        // STATUS OTP line reads NotFound while PORUKA still carries the service's
                        // own 404 body.
                        string notFoundContent = "{\"status\":\"NotFound\",\"message\":\"Document not found\"}";
                        outFileLogEOtpremnicaXML("Dokument nije pronađen.", sourceName, response, notFoundContent, isProd ? "PRODUKCIJA" : "DEMO", notFoundContent, eotpId, vrstaZahteva);
                        return response;
                    }
                    else
                    {
                        // Treat other non-OK statuses as transient and retry
                        if (attempt == maxRetries)
                        {
                            // Last non-OK attempt: the reply is returned as is, without a report.
                            return response;
                        }
                        Log.Upis_u_log($"PosaljiEotpIdZaStatus non-OK ({response1.StatusCode}), attempt {attempt}/{maxRetries}", "API POZIV: ");
                    }
                }
                catch (Exception ex)
                {
                    Log.Upis_u_log($"PosaljiEotpIdZaStatus exception attempt {attempt}: {ex.Message}", "API POZIV: ");
                    if (attempt == maxRetries)
                    {
                        return new HttpResponseMessage(HttpStatusCode.InternalServerError)
                        {
                            Content = new StringContent("PosaljiEotpIdZaStatus failed: " + ex.Message)
                        };
                    }
                    // Fall through to loop continuation for retry
                }

                // Reached only after retryable outcomes before the last attempt; the waits are 0.5
                // s and then 1 s with the default three attempts.
                System.Threading.Thread.Sleep(500 * attempt);
            }

            // Only reached when maxRetries is below 1, since every last attempt returns inside the
            // loop.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError)
            {
                Content = new StringContent("PosaljiEotpIdZaStatus failed (unexpected).")
            };
        }

    }
}
