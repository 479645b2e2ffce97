/*
 * Holds an invoice number and a token. With default serializer settings, the lowercase property
 * names become the JSON keys as they are.
 */
using Newtonsoft.Json;

namespace EFaktureLinkRS.Models
{
    internal class SpecificationPayload
    {
        public string invoiceNumber { get; set; }

        public string token { get; set; }
    }
}
