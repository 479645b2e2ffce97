/*
 * Holds one purchase invoice record as string properties and turns a JSON array of such records
 * into an array of instances through Json.NET. The constructor fills only the invoice id; every
 * other value comes from the setters or from deserialization, which matches JSON keys to the
 * public properties.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EFaktureLinkRS
{
    internal class PurchaseInvoices
    {
        private string eventId;
        private string date;
        private string newInvoiceStatus;
        private string purchaseInvoiceId;
        private string comment;
        private string cirInvoiceId;
        private string subscriptionKey;

        public string EventId
        {
            get { return eventId; }
            set { eventId = value; }
        }
        public string Date
        {
            get { return date; }
            set { date = value; }
        }
        public string NewInvoiceStatus
        {
            get { return newInvoiceStatus; }
            set { newInvoiceStatus = value; }
        }
        public string PurchaseInvoiceId
        {
            get { return purchaseInvoiceId; }
            set { purchaseInvoiceId = value; }
        }
        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }
        public string CirInvoiceId
        {
            get { return cirInvoiceId; }
            set { cirInvoiceId = value; }
        }
        public string SubscriptionKey
        {
            get { return subscriptionKey; }
            set { subscriptionKey = value; }
        }

        /// <summary>
        /// Stores the numeric id in its decimal string form, so 42 becomes "42".
        /// </summary>
        public PurchaseInvoices(long id)
        {
            PurchaseInvoiceId = id.ToString();
        }

        /// <summary>
        /// Uses no state of the instance it is called on. It deserializes to a list, then copies
        /// each element into an array of the same length in list order, so a JSON array of two
        /// objects yields a two-element array.
        /// </summary>
        public PurchaseInvoices[] AddPurchaseInvoice(string json)
        {
            List<PurchaseInvoices> purchaseInvoiceList = JsonConvert.DeserializeObject<List<PurchaseInvoices>>(json);
            PurchaseInvoices[] purchaseInvoiceArray = new PurchaseInvoices[purchaseInvoiceList.Count];
            int i = 0;
            foreach (PurchaseInvoices purchaseInvoices in purchaseInvoiceList)
            {
                purchaseInvoiceArray[i++] = purchaseInvoices;
            }
            return purchaseInvoiceArray;
        }
    }
}
