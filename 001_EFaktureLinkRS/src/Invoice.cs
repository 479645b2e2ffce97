/*
 * Pairs an invoice number with its status text; the parameterless constructor leaves both null.
 */
namespace EFaktureLinkRS
{
    class Invoice
    {
        public Invoice(string invoiceNumber, string status)
        {
            InvoiceNumber = invoiceNumber;
            Status = status;
        }

        public Invoice() { }

        public string InvoiceNumber { get; set; }
        public string Status { get; set; }
    }
}
