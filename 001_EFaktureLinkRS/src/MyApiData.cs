/*
 * Holds a plain Id/Name data class and an extension method that looks up the newest status event
 * for a request ID. The method fetches today's status feed through the API object, parses it as
 * JSON and keeps only the items whose requestId matches. It sorts those items newest first and
 * returns the document ID of the first one, or its event ID when there is no document ID. Every
 * failure path writes a log line and returns null, so callers only have to check for null.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Data.SqlClient;
using System.Data;

namespace EFaktureLinkRS
{
    // Moja API klasa
    public class MyApiData
    {
        public int Id
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
    }

    // Helper extension methods for EfakturaApiOtpremnica
    internal static class EfakturaApiHelpers
    {
        // Find the latest event by requestId
        internal static string FindLatestEventByRequestId(this EfakturaApiOtpremnica api, string requestId)
        {
            // A blank or whitespace requestId returns null before any API call is made.
            if (string.IsNullOrWhiteSpace(requestId))
            {
                Log.Upis_u_log("FindLatestEventByRequestId: requestId is empty", "DEBUG STATUS: ");
                return null;
            }
            try
            {
                // Only events listed under the current local date are searched, so an event from
                // an earlier day returns null.
                string today = DateTime.Now.ToString("yyyy-MM-dd");
                string statusResponse = api.CheckDocumentStatus(today, 0);
                if (string.IsNullOrEmpty(statusResponse))
                {
                    Log.Upis_u_log("FindLatestEventByRequestId: No status response for requestId=" + requestId, "DEBUG STATUS: ");
                    return null;
                }
                var statusData = JObject.Parse(statusResponse);
                var items = statusData["items"];
                if (items == null || !items.HasValues)
                {
                    Log.Upis_u_log("FindLatestEventByRequestId: No items in status response", "DEBUG STATUS: ");
                    return null;
                }
                // Matching compares exact strings, and items with no requestId are dropped because
                // null never equals a non-empty requestId.
                var matchingItems = items.Children()
                    .Where(item => item["requestId"]?.ToString() == requestId)
                    .OrderByDescending(item =>
                    {
                        DateTime eventDate;
                        // A missing or unparseable date sorts as DateTime.MinValue, so such items
                        // fall behind every dated event.
                        if (DateTime.TryParse(item["date"]?.ToString(), out eventDate))
                            return eventDate;
                        return DateTime.MinValue;
                    })
                    .ToList();
                if (matchingItems.Count == 0)
                {
                    Log.Upis_u_log("FindLatestEventByRequestId: No events found for requestId=" + requestId, "DEBUG STATUS: ");
                    return null;
                }
                var latestItem = matchingItems.First();
                string documentId = latestItem["data"]?["documentId"]?.ToString();
                string eventId = latestItem["id"]?.ToString();
                string eventType = latestItem["type"]?.ToString();
                string eventStatus = latestItem["data"]?["status"]?.ToString();
                string eventDate2 = latestItem["date"]?.ToString();
                Log.Upis_u_log($"FindLatestEventByRequestId: Found {matchingItems.Count} event(s) for requestId={requestId}", "DEBUG STATUS: ");
                Log.Upis_u_log($"Latest event: eventId={eventId}, documentId={documentId}, type={eventType}, status={eventStatus}, date={eventDate2}", "DEBUG STATUS: ");
                // For example, if the newest event has data.documentId "" and id "e7", the method
                // returns "e7".
                return !string.IsNullOrEmpty(documentId) ? documentId : eventId;
            }
            catch (Exception ex)
            {
                // Malformed JSON and API exceptions are caught here, so none of them reach the
                // caller.
                Log.Upis_u_log("FindLatestEventByRequestId error: " + ex.Message, "DEBUG STATUS: ");
                return null;
            }
        }
    }
}
