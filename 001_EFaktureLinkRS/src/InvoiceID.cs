/*
 * Holds three long invoice identifiers. The constructor sets only the purchase and sales ids, each
 * defaulting to 0, and InvoiceId stays 0 until assigned.
 */
namespace EFaktureLinkRS
{
    class InvoiceID
    {
        private long purchaseInvoiceId;
        private long salesInvoiceId;
        private long invoiceId;

        public long PurchaseInvoiceId { get => purchaseInvoiceId; set => purchaseInvoiceId = value; }
        public long SalesInvoiceId { get => salesInvoiceId; set => salesInvoiceId = value; }
        public long InvoiceId { get => invoiceId; set => invoiceId = value; }

        public InvoiceID(long pidPu = 0, long pidSa = 0)
        {
            this.PurchaseInvoiceId = pidPu;
            this.SalesInvoiceId = pidSa;
        }
    }
}
