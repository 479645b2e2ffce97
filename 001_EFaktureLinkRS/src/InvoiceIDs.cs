namespace EFaktureLinkRS
{
    // Lista ID-jeva faktura koju vracaju SEF pozivi sales-invoice/ids i purchase-invoice/ids
    class InvoiceIDs
    {
        public long[] SalesInvoiceIds { get; set; }
        public long[] PurchaseInvoiceIds { get; set; }
    }
}
