/*
 * Builds UBL ApplicationResponse XML that replies to a despatch advice and, through BuildAndSend,
 * also saves it to disk, submits it and polls for its status. BuildApplicationResponseXml only
 * serializes to a string in memory. BuildAndSend fills the parties from pib and from receiverPib,
 * or else from a PIB found by ExtractDeliveryCustomerPibFromXml scanning the archive. For
 * responseCode "7" it adds a TransportationStart extension built by
 * BuildTransportationStartExtension and converted by ConvertXElementToXmlElement. It then writes
 * the file under ..\arhiva\izlazni\{pib}\xml\otp, reads it back, hands the text to
 * EfakturaApiOtpremnica and may poll for a matching event. Both builders share the same profile,
 * version, namespace and default-description rules.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Xml;
using System.Xml.Serialization;
using UblSharp;
using UblSharp.CommonAggregateComponents;
using UblSharp.UnqualifiedDataTypes;

namespace EFaktureLinkRS
{
    /// <summary>
    /// Gradi UBL ApplicationResponse XML koji eFaktura zahteva za prijem otpremnice.
    /// </summary>
    internal static class ApplicationResponseBuilder
    {
        /// <summary>
        /// Pokušava da pročita PIB iz DeliveryCustomerParty elementa XML fajla otpremnice u arhivi.
        /// </summary>
        private static string ExtractDeliveryCustomerPibFromXml(string pib, string originalDocumentId)
        {
            // The outer catch turns any failure, such as a folder that cannot be listed, into a
            // null result, so BuildAndSend falls back to its own default receiver.
            try
            {
                // Search for XML file in arhiva/izlazni/{pib}/xml/otp/
                string xmlFolder = "..\\arhiva\\izlazni\\" + pib + "\\xml\\otp";
                // The path is relative, so it resolves against the process's current directory; a
                // missing folder returns null without scanning.
                if (!Directory.Exists(xmlFolder))
                {
                    Log.Upis_u_log("XML folder not found: " + xmlFolder, "API POZIV: ");
                    return null;
                }
                
                // Find XML file that matches the document ID
                string[] xmlFiles = Directory.GetFiles(xmlFolder, "*.xml", SearchOption.TopDirectoryOnly);
                // Files are tried in the order GetFiles returns them. The first file that contains
                // the ID and has a non-empty EndpointID after DeliveryCustomerParty wins, and
                // later matches are never read.
                foreach (string xmlFile in xmlFiles)
                {
                    // The per-file catch logs an unreadable file and moves on to the next one
                    // instead of ending the scan.
                    try
                    {
                        // Matching is a plain text search, not an XML parse. A file counts only if
                        // it holds the exact literal "<cbc:ID>" + id + "</cbc:ID>" with no spaces,
                        // and that ID may sit anywhere in the file, not only at the document root.
                        string xmlContent = File.ReadAllText(xmlFile);
                        
                        // Check if this XML contains our document ID
                        if (xmlContent.IndexOf("<cbc:ID>" + originalDocumentId + "</cbc:ID>") >= 0 ||
                            xmlContent.IndexOf("<cbc:ID>" + originalDocumentId + "</cbc:ID>") >= 0)
                        {
                            // Extract the first EndpointID after DeliveryCustomerParty
                            int deliveryCustomerPartyIndex = xmlContent.IndexOf("<cac:DeliveryCustomerParty>");
                            // A file that has the ID but no DeliveryCustomerParty element is
                            // skipped, and the loop continues with the next file.
                            if (deliveryCustomerPartyIndex >= 0)
                            {
                                // The search starts at the party tag, so it finds the first
                                // EndpointID anywhere after it, which can lie in a later element
                                // if the party has none of its own.
                                int endpointIdStart = xmlContent.IndexOf("<cbc:EndpointID", deliveryCustomerPartyIndex);
                                if (endpointIdStart >= 0)
                                {
                                    // Skipping to the first '>' steps over attributes such as
                                    // schemeID. For <cbc:EndpointID
                                    // schemeID="X">101</cbc:EndpointID>, valueStart lands on '1'
                                    // and the value read is "101".
                                    int valueStart = xmlContent.IndexOf(">", endpointIdStart) + 1;
                                    int valueEnd = xmlContent.IndexOf("</cbc:EndpointID>", valueStart);
                                    // An empty element gives valueEnd == valueStart, and a missing
                                    // closing tag gives -1; both fail this test, and the scan goes
                                    // on to the next file.
                                    if (valueEnd > valueStart)
                                    {
                                        // The text is only trimmed, not checked, and is returned
                                        // as the receiver PIB.
                                        string deliveryPib = xmlContent.Substring(valueStart, valueEnd - valueStart).Trim();
                                        Log.Upis_u_log("Extracted DeliveryCustomerParty PIB from XML: " + deliveryPib, "API POZIV: ");
                                        return deliveryPib;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Upis_u_log("Error reading XML file " + xmlFile + ": " + ex.Message, "API POZIV: ");
                    }
                }
                
                // Reached when no file both matched the ID and yielded an EndpointID value.
                Log.Upis_u_log("Could not find DespatchAdvice XML for ID: " + originalDocumentId, "API POZIV: ");
            }
            catch (Exception ex)
            {
                Log.Upis_u_log("Error extracting DeliveryCustomerParty PIB: " + ex.Message, "API POZIV: ");
            }
            
            return null;
        }

        /// <summary>
        /// Gradi XML sadržaj UBL ApplicationResponse dokumenta.
        /// </summary>
        public static string BuildApplicationResponseXml(
            string originalDocumentId,
            string responseCode,
            string description,
            string id = null,
            DateTime? issueDate = null,
            string customizationId = "urn:fdc:mfin.gov.rs:logistics:trns:application_response:1:2025.12")
        {
            // Builds the document in memory only: nothing is written to disk or sent. Unlike
            // BuildAndSend, it sets no ReceiverParty, no extension and no Note.
            var applicationResponse = new ApplicationResponseType();

            applicationResponse.CustomizationID = customizationId;
            applicationResponse.ProfileID = "urn:fdc:peppol.eu:logistics:bis:despatch_advice_only:1";
            // The default ID has one-second resolution, so two calls within the same second
            // produce the same "AR-" plus 14-digit ID.
            var responseId = string.IsNullOrWhiteSpace(id) ? "AR-" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") : id;
            applicationResponse.ID = responseId;
            // With no issueDate, date and time each read UtcNow separately, so a call at midnight
            // can pair one day's date with the next day's time. A supplied issueDate is formatted
            // exactly as given, without any UTC conversion.
            applicationResponse.IssueDate = (issueDate ?? DateTime.UtcNow).ToString("yyyy-MM-dd");
            applicationResponse.IssueTime = (issueDate ?? DateTime.UtcNow).ToString("HH:mm:ss");

            // The sender endpoint here is a fixed literal, not a parameter; BuildAndSend uses pib
            // instead.
            applicationResponse.SenderParty = new PartyType
            {
                EndpointID = new IdentifierType { schemeID = "9948", Value = "000000000" }
            };

            var docResponse = new DocumentResponseType();

            docResponse.DocumentReference = new List<DocumentReferenceType>
            {
                new DocumentReferenceType
                {
                    // The reference's IssueDate is today's UTC date. BuildAndSend can instead take
                    // the original document's date, which its own comment says must match.
                    ID = new IdentifierType { Value = originalDocumentId },
                    IssueDate = DateTime.UtcNow.ToString("yyyy-MM-dd"),
                    IssuerParty = new PartyType
                    {
                        EndpointID = new IdentifierType { schemeID = "9948", Value = "000000000" }
                    }
                }
            };

            // A null or blank description is replaced by the default text "Stornirana otpremnica".
            docResponse.Response = new ResponseType
            {
                ResponseCode = new CodeType { Value = responseCode },
                Description = new List<TextType>
                {
                    new TextType { Value = string.IsNullOrWhiteSpace(description) ? "Stornirana otpremnica" : description }
                }
            };

            string applicationDescription =
                string.IsNullOrWhiteSpace(description) ? "Stornirana otpremnica" : description;

            if (docResponse.Response.Description == null || docResponse.Response.Description.Count == 0)
            {
                docResponse.Response.Description = new List<TextType>
                {
                    new TextType { Value = applicationDescription }
                };
            }

            applicationResponse.DocumentResponse = new List<DocumentResponseType> { docResponse };

            // These prefixes make the serializer write cac:, cbc: and cec: element names instead
            // of default namespace declarations.
            applicationResponse.Xmlns = new XmlSerializerNamespaces(new[]
            {
                new XmlQualifiedName("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2"),
                new XmlQualifiedName("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2"),
                new XmlQualifiedName("cec", "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2"),
                new XmlQualifiedName("xsi", "http://www.w3.org/2001/XMLSchema-instance")
            });

            // After these two steps, UBLVersionID is "2.1" in every call.
            applicationResponse.UBLVersionID = null;
            
            // UBL 2.x version is required
            if (string.IsNullOrWhiteSpace(applicationResponse.UBLVersionID))
            {
                applicationResponse.UBLVersionID = "2.1";
            }

            // A new XmlSerializer is created on each call.
            var serializer = new XmlSerializer(typeof(ApplicationResponseType));

            // UTF8Encoding(false) writes no byte-order mark, the XML declaration is kept, and the
            // output is one unindented line.
            var settings = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(false),
                Indent = false,
                OmitXmlDeclaration = false
            };

            // The writer buffers its output, so Flush must run before ms.ToArray, or the returned
            // string could be cut short.
            using (var ms = new MemoryStream())
            using (var xw = XmlWriter.Create(ms, settings))
            {
                serializer.Serialize(xw, applicationResponse);
                xw.Flush();
                // The bytes are decoded with the same BOM-less encoding, so the string starts
                // directly with the XML declaration.
                return settings.Encoding.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Gradi, lokalno čuva i šalje UBL ApplicationResponse XML na eFaktura API.
        /// </summary>
        public static HttpResponseMessage BuildAndSend(
            string pib,
            string apiKey,
            string originalDocumentId,
            string responseCode,
            string description,
            string documentNameXml = null,
            string receiverPib = null,
            string pdfContent = null,
            string receiverJbkjs = null,
            string originalIssueDate = null)  // Original DispatchAdvice issue date (yyyy-MM-dd format)
        {
            // Runs in this order: build, save to disk, read the file back, send, then optionally
            // poll. The file is the source of what is sent. A failure in the extension throws, a
            // failed save returns a locally built 500, and every other path returns the API's
            // response.
            var applicationResponse = new ApplicationResponseType();

            applicationResponse.CustomizationID = "urn:fdc:mfin.gov.rs:logistics:trns:application_response:1:2025.12";
            applicationResponse.ProfileID = "urn:fdc:peppol.eu:logistics:bis:despatch_advice_only:1";
            // responseId is both the document ID and the request id passed to the sender and to
            // the polling below, so it must stay unchanged after this line.
            string responseId = "AR-" + DateTime.UtcNow.ToString("yyyyMMddHHmmss");
            applicationResponse.ID = responseId;
            // Date and time come from two separate UtcNow reads.
            applicationResponse.IssueDate = DateTime.UtcNow.ToString("yyyy-MM-dd");
            applicationResponse.IssueTime = DateTime.UtcNow.ToString("HH:mm:ss");

            // Add TransportationStart extension if responseCode is 7 (Započinjanje transporta)
            if (responseCode == "7")
            {
                // A code "7" response with no PDF still goes ahead, with an empty attachment body.
                if (string.IsNullOrWhiteSpace(pdfContent))
                {
                    Log.Upis_u_log("UPOZORENJE: PDF sadržaj je prazan za responseCode=7, ali TransportationStart extension je obavezan!", "API POZIV: ");
                    // Still try to add extension with empty base64, but this might fail at API level
                    pdfContent = "";
                }
                try
                {
                    // pdfContent is inserted verbatim as the attachment text, so it must already
                    // be base64.
                    string transportationStartXml = BuildTransportationStartExtension(pdfContent, originalDocumentId);
                    applicationResponse.UBLExtensions = new List<UblSharp.CommonExtensionComponents.UBLExtensionType>
                    {
                        new UblSharp.CommonExtensionComponents.UBLExtensionType
                        {
                            // The built string is parsed back into an element so it can be set as
                            // ExtensionContent; a parse failure lands in the catch below.
                            ExtensionContent = ConvertXElementToXmlElement(System.Xml.Linq.XElement.Parse(transportationStartXml))
                        }
                    };
                    Log.Upis_u_log("Added TransportationStart extension with PDF attachment for responseCode=7", "API POZIV: ");
                }
                catch (Exception ex)
                {
                    Log.Upis_u_log("Error adding TransportationStart extension: " + ex.Message, "API POZIV: ");
                    // Rethrowing means no file is saved and no request is sent, and the caller
                    // gets the exception instead of a response.
                    throw; // Re-throw to prevent sending invalid XML
                }
            }

            applicationResponse.SenderParty = new PartyType
            {
                EndpointID = new IdentifierType { schemeID = "9948", Value = pib }
            };

            // ApplicationResponse is being sent BACK to the consignor (who sent the DespatchAdvice)
            // Receiver = original sender (the person we're responding to)
            // When receiverPib is provided (from original DespatchAdvice senderPib), use it directly
            string actualReceiverPib = receiverPib;
            // Receiver priority is receiverPib first, then the PIB scanned from the archive, and
            // finally pib itself.
            if (string.IsNullOrWhiteSpace(actualReceiverPib))
            {
                // Try to extract DeliveryCustomerParty PIB from original XML in archive
                actualReceiverPib = ExtractDeliveryCustomerPibFromXml(pib, originalDocumentId);
                if (string.IsNullOrWhiteSpace(actualReceiverPib))
                {
                    Log.Upis_u_log($"Warning: Could not extract DeliveryCustomerParty PIB from XML. Using sender PIB as fallback (this may fail if receiver is different!).", "API POZIV: ");
                    // Fallback: but this is likely wrong - we should get it from caller
                    actualReceiverPib = pib;
                }
            }
            
            
            applicationResponse.ReceiverParty = new PartyType
            {
                EndpointID = new IdentifierType { schemeID = "9948", Value = actualReceiverPib }
            };

            // ApplicationResponse.ReceiverParty: Add JBKJS to PartyIdentification
            if (!string.IsNullOrWhiteSpace(receiverJbkjs) && receiverJbkjs.Length >= 5)
            {
                // JBKJS is added only when the value has at least 5 characters, and the prefix is
                // not doubled. For example, "12345" becomes "JBKJS:12345", while "JBKJS:12345" is
                // kept as is.
                string jbkjsWithPrefix = receiverJbkjs.StartsWith("JBKJS:") ? receiverJbkjs : "JBKJS:" + receiverJbkjs;

                // Add JBKJS to ReceiverParty PartyIdentification (recipient gets JBKJS)
                applicationResponse.ReceiverParty.PartyIdentification = new List<PartyIdentificationType>
                {
                    new PartyIdentificationType
                    {
                        ID = new IdentifierType { Value = jbkjsWithPrefix }
                    }
                };
                Log.Upis_u_log($"Added ReceiverParty JBKJS: {jbkjsWithPrefix}", "API POZIV: ");
            }
            
            Log.Upis_u_log($"ApplicationResponse: SenderParty={pib}, ReceiverParty={actualReceiverPib}, DocumentID={originalDocumentId}", "API POZIV: ");

            var docResponse = new DocumentResponseType();
            // IMPORTANT: DocumentReference/IssueDate MUST match the original DespatchAdvice issue date
            // Otherwise OriginalDocumentAssociationExists rule fails
            string docRefIssueDate = !string.IsNullOrWhiteSpace(originalIssueDate) 
                ? originalIssueDate 
                : DateTime.UtcNow.ToString("yyyy-MM-dd");
            Log.Upis_u_log($"DocumentReference/IssueDate: {docRefIssueDate}, ApplicationResponse/IssueDate: {applicationResponse.IssueDate}", "API POZIV: ");
            docResponse.DocumentReference = new List<DocumentReferenceType>
            {
                new DocumentReferenceType
                {
                    // The issuer of the referenced document is set to pib, the same PIB as
                    // SenderParty.
                    ID = new IdentifierType { Value = originalDocumentId },
                    IssueDate = docRefIssueDate,
                    IssuerParty = new PartyType
                    {
                        EndpointID = new IdentifierType { schemeID = "9948", Value = pib }
                    }
                }
            };

            // The same default text used elsewhere replaces a blank description.
            docResponse.Response = new ResponseType
            {
                ResponseCode = new CodeType { Value = responseCode },
                Description = new List<TextType>
                {
                    new TextType { Value = string.IsNullOrWhiteSpace(description) ? "Stornirana otpremnica" : description }
                }
            };

            // Ensure Description is present and not empty (required by PEPPOL rule: DocumentResponse/Response/Description must be present and not empty text)
            if (docResponse.Response.Description == null || docResponse.Response.Description.Count == 0 || 
                string.IsNullOrWhiteSpace(docResponse.Response.Description[0].Value))
            {
                string descValue = string.IsNullOrWhiteSpace(description) ? "Stornirana otpremnica" : description;
                docResponse.Response.Description = new List<TextType>
                {
                    new TextType { Value = descValue }
                };
            }

            // Konačno postavi DocumentResponse u ApplicationResponse
            applicationResponse.DocumentResponse = new List<DocumentResponseType> { docResponse };

            // Unlike BuildApplicationResponseXml, this also declares the sbt prefix used by the
            // TransportationStart extension element.
            applicationResponse.Xmlns = new XmlSerializerNamespaces(new[]
            {
                new XmlQualifiedName("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2"),
                new XmlQualifiedName("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2"),
                new XmlQualifiedName("cec", "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2"),
                new XmlQualifiedName("xsi", "http://www.w3.org/2001/XMLSchema-instance"),
                new XmlQualifiedName("sbt", "http://mfin.gov.rs/srbdt/srbdtext")
            });

            // After these two steps, UBLVersionID is "2.1" in every call.
            applicationResponse.UBLVersionID = null;
            
            // UBL 2.x version is required
            if (string.IsNullOrWhiteSpace(applicationResponse.UBLVersionID))
            {
                applicationResponse.UBLVersionID = "2.1";
            }

            // Note repeats the response description, including the default text.
            applicationResponse.Note = new List<TextType>
            {
                new TextType { Value = string.IsNullOrWhiteSpace(description) ? "Stornirana otpremnica" : description }
            };

            // Gradi i sačuvaj ApplicationResponse XML lokalno
            if (string.IsNullOrWhiteSpace(documentNameXml))
            {
                // The default file name is the original document ID plus ".xml".
                documentNameXml = originalDocumentId + ".xml";
            }
            // The response is saved into the same otp folder that
            // ExtractDeliveryCustomerPibFromXml scans. Any missing level of
            // ..\arhiva\izlazni\{pib}\xml\otp is created one step at a time.
            string appRespFolder = @"..\arhiva\izlazni\" + pib;
            if (!Directory.Exists(appRespFolder))
            {
                Directory.CreateDirectory(appRespFolder);
            }
            appRespFolder = Path.Combine(appRespFolder, "xml");
            if (!Directory.Exists(appRespFolder))
            {
                Directory.CreateDirectory(appRespFolder);
            }
            appRespFolder = Path.Combine(appRespFolder, "otp");
            if (!Directory.Exists(appRespFolder))
            {
                Directory.CreateDirectory(appRespFolder);
            }

            string appRespPath = Path.Combine(appRespFolder, documentNameXml);
            try
            {
                // Save is UblSharp's serializer writing straight to appRespPath.
                applicationResponse.Save(appRespPath);
                Log.Upis_u_log($"ApplicationResponse XML saved to: {appRespPath}", "API POZIV: ");
                // Log the XML content for debugging
                string savedXml = File.ReadAllText(appRespPath);
                int docRefStart = savedXml.IndexOf("<cac:DocumentReference>");
                if (docRefStart >= 0)
                {
                    int docRefEnd = savedXml.IndexOf("</cac:DocumentReference>", docRefStart);
                    if (docRefEnd > docRefStart)
                    {
                        // The length adds the closing tag so the logged fragment is a complete
                        // element.
                        string docRefXml = savedXml.Substring(docRefStart, docRefEnd - docRefStart + "</cac:DocumentReference>".Length);
                        Log.Upis_u_log("DocumentReference XML: " + docRefXml, "API POZIV: ");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Upis_u_log("Error saving ApplicationResponse XML: " + ex.Message, "API POZIV: ");
                // On a save failure, the API is never called; a locally built 500 carrying the
                // exception message is returned.
                return new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    Content = new StringContent("Failed to save XML: " + ex.Message)
                };
            }

            // Priprema sadržaja za slanje
            string appRespContent = File.ReadAllText(appRespPath, new UTF8Encoding(false));

            var apiSender = new EfakturaApiOtpremnica(apiKey, pib, "");
            var response = apiSender.PosaljiApplicationResponseXml(appRespContent, documentNameXml, responseId, 3);
            // A null or unsuccessful response is returned unchanged, without polling.
            if (response != null && response.IsSuccessStatusCode)
            {
                try
                {
                    // .Result blocks the calling thread until the body has been read.
                    string resultContent = response.Content.ReadAsStringAsync().Result;
                    // Polling runs only when the success body is empty or shorter than 10
                    // characters; a longer body is returned without any status checks.
                    if (string.IsNullOrEmpty(resultContent) || resultContent.Length < 10)
                    {
                        // Gives at most 10 attempts, 2000 ms apart: about 20 seconds of sleeping
                        // plus the time of each API call.
                        const int MAX_ATTEMPTS = 10;
                        const int WAIT_MS = 2000;
                        int attempt = 0;
                        string eventId = null;
                        string status = null;

                        // The ApplicationResponse ID is used as the request id for status checks.
                        Log.Upis_u_log($"ApplicationResponse accepted. Using requestId={responseId} for status checks...", "API POZIV: ");

                        // Bolje: koristi CheckDocumentStatus i nađi 'Events/DocumentStatuses' prema request-id
                        while (attempt < MAX_ATTEMPTS)
                        {
                            attempt++;
                            // The sleep comes before each attempt, including the first one, so the
                            // first check happens after 2 seconds.
                            System.Threading.Thread.Sleep(WAIT_MS);

                            // eventId is replaced on each attempt, so after the loop it reflects
                            // only the last lookup.
                            eventId = EfakturaApiHelpers.FindLatestEventByRequestId(apiSender, responseId);
                            if (!string.IsNullOrEmpty(eventId))
                            {
                                Log.Upis_u_log($"Attempt {attempt}/{MAX_ATTEMPTS}: Found event ID: {eventId}", "API POZIV: ");
                                
                                // Check the status from CheckDocumentStatus result
                                try
                                {
                                    // Get the status result to check
                                    string statusResult = apiSender.CheckDocumentStatus(DateTime.Now.ToString("yyyy-MM-dd"), 0);
                                    if (!string.IsNullOrEmpty(statusResult))
                                    {
                                        // Expects a JSON object with an "items" array. An item
                                        // matches when its "id", or its data.documentId, equals
                                        // eventId.
                                        JObject root = JObject.Parse(statusResult);
                                        JToken items = root["items"];
                                        if (items != null)
                                        {
                                            foreach (JToken item in items)
                                            {
                                                string itemId = item["id"]?.ToString();
                                                if (itemId == eventId || item["data"]?["documentId"]?.ToString() == eventId)
                                                {
                                                    status = item["data"]?["status"]?.ToString();
                                                    string type = item["type"]?.ToString();
                                                    Log.Upis_u_log($"Status: {status}, Type: {type}", "API POZIV: ");
                                                    
                                                    // On "Pending", the inner scan stops with status
                                                    // still "Pending", so the outer check below lets the
                                                    // loop keep going.
                                                    if (string.Equals(status, "Pending", StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        // Still Pending - continue monitoring
                                                        break; // Break inner loop to continue outer loop
                                                    }
                                                    else if (type != null && type.IndexOf("Pending", StringComparison.OrdinalIgnoreCase) >= 0)
                                                    {
                                                        // Type contains Pending but status might be different - continue monitoring
                                                        status = null;
                                                        // Clearing status to null makes the outer check
                                                        // below treat this attempt as undecided, so polling
                                                        // continues.
                                                        break; // Break inner loop to continue outer loop
                                                    }
                                                    else
                                                    {
                                                        // Status is not Pending - we have the final status
                                                        Log.Upis_u_log($"Final status received: {status}", "API POZIV: ");
                                                        // A missing data.status also lands here with status
                                                        // null; the message is logged, but the outer check
                                                        // still continues polling.
                                                        break; // Break inner loop
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A parse error is logged and the loop simply moves on to its
                                    // next attempt.
                                    Log.Upis_u_log($"Error parsing status on attempt {attempt}: {ex.Message}", "API POZIV: ");
                                }
                                
                                // Only a definitive status ends monitoring - if status is null or Pending, continue
                                if (!string.IsNullOrEmpty(status) && !string.Equals(status, "Pending", StringComparison.OrdinalIgnoreCase))
                                {
                                    break; // Break outer loop - we have a definitive status
                                }
                            }
                            else
                            {
                                // With no event yet, the loop just waits for its next attempt.
                                Log.Upis_u_log($"Attempt {attempt}/{MAX_ATTEMPTS}: No event found yet for requestId={responseId}", "API POZIV: ");
                            }
                        }

                        // A non-null eventId means only that the last attempt found an event.
                        // status may still be null or "Pending" after all 10 attempts.
                        if (!string.IsNullOrEmpty(eventId))
                        {
                            Log.Upis_u_log($"Found latest event for ApplicationResponse: {eventId} (Status: {status ?? "Unknown"})", "API POZIV: ");
                            
                            // ApplicationResponse is sent via attachment/XML flow, so PosaljiEotpIdZaStatus is not used;
                            // the status was already found in the monitoring loop above
                            Log.Upis_u_log($"ApplicationResponse status retrieved from /changes endpoint (PosaljiEotpIdZaStatus not applicable)", "API POZIV: ");
                        }
                        else
                        {
                            // With the constants above, the logged wait is 10 × 2000 / 1000 = 20
                            // seconds.
                            Log.Upis_u_log($"No matching event found after {MAX_ATTEMPTS} attempts ({MAX_ATTEMPTS * WAIT_MS / 1000} seconds) for requestId={responseId}", "API POZIV: ");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors while polling are only logged; the original successful response is
                    // still returned.
                    Log.Upis_u_log($"Error checking ApplicationResponse status: {ex.Message}", "API POZIV: ");
                }
            }

            // Polling never changes the response returned, because the status it finds is only
            // logged.
            return response;
        }

        /// <summary>
        /// Builds TransportationStart extension XML with embedded PDF attachment.
        /// </summary>
        private static string BuildTransportationStartExtension(string pdfBase64Content, string originalDocumentId)
        {
            // Get current date and time in ISO format
            var now = DateTime.UtcNow;
            // Date and time both come from the same instant converted to local time, so the start
            // date and start time always describe the same local moment.
            string startDate = now.ToLocalTime().ToString("yyyy-MM-dd");
            
            // Format time with timezone offset (e.g., +02:00 or +01:00); the date above is the same local day
            var localNow = now.ToLocalTime();
            // The "zzz" part appends the local UTC offset, such as "+01:00", giving for example
            // "14:05:09+01:00".
            string startTime = localNow.ToString("HH:mm:sszzz");
            
            // Generate filename based on original document ID
            string filename = originalDocumentId + "-pocetak-voznje.pdf";
            
            var sb = new StringBuilder();
            // Namespaces are declared on the root so that the fragment can be parsed on its own by
            // XElement.Parse.
            sb.AppendLine("<sbt:SrbDtExt xmlns:sbt=\"http://mfin.gov.rs/srbdt/srbdtext\" xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\" xmlns:cac=\"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2\">");
            sb.AppendLine("  <sbt:TransportationStart>");
            sb.AppendLine("    <cac:SignedDocumentDA>");
            sb.AppendLine("      <cac:Attachment>");
            // originalDocumentId is placed in the attribute without escaping, and the resulting
            // filename has the form "{id}-pocetak-voznje.pdf".
            sb.AppendLine("        <cbc:EmbeddedDocumentBinaryObject mimeCode=\"application/pdf\" filename=\"" + filename + "\">");
            // The element text is the PDF content plus the surrounding line breaks and indentation
            // added by AppendLine.
            sb.AppendLine("          " + pdfBase64Content);
            sb.AppendLine("        </cbc:EmbeddedDocumentBinaryObject>");
            sb.AppendLine("      </cac:Attachment>");
            sb.AppendLine("    </cac:SignedDocumentDA>");
            sb.AppendLine("    <cbc:StartDate>" + startDate + "</cbc:StartDate>");
            sb.AppendLine("    <cbc:StartTime>" + startTime + "</cbc:StartTime>");
            sb.AppendLine("  </sbt:TransportationStart>");
            sb.AppendLine("</sbt:SrbDtExt>");
            
            string extensionXml = sb.ToString();
            // The complete extension, including the whole embedded PDF content, is passed to the
            // log.
            Log.Upis_u_log("Generated TransportationStart XML:", "XML DEBUG:");
            Log.Upis_u_log(extensionXml, "XML DEBUG:");
            return extensionXml;
        }

        /// <summary>
        /// Converts System.Xml.Linq.XElement to XmlElement for UBL extension content.
        /// </summary>
        private static XmlElement ConvertXElementToXmlElement(System.Xml.Linq.XElement xElement)
        {
            // The new XmlDocument only serves as the owner document of the returned element.
            var doc = new XmlDocument();
            using (var reader = xElement.CreateReader())
            {
                // ReadNode advances the freshly created reader to its first node and reads that
                // whole element subtree, so the cast to XmlElement holds for an XElement source.
                return (XmlElement)doc.ReadNode(reader);
            }
        }

    }
}
