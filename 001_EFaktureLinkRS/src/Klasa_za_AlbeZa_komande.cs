/*
 * Defines two data holders: Klijenti, a set of string fields, and Komanda, the values of one
 * request plus a strict date parser. Komanda's full constructor rejects null for its five required
 * strings. The parameterless constructor leaves everything unset except the fields that start
 * empty.
 */
using System;
using System.Globalization;

namespace EFaktureLinkRS
{
    class Klijenti
    {
        public string id { get; set; }
        public string pib { get; set; }
        public string pecat_vremena { get; set; }
        public string licenca { get; set; }
        public string datum_licence { get; set; }
        public string datum_licence_sync { get; set; }
    }
    class Komanda
    {
        public Komanda() { }

        /// <summary>
        /// Throws ArgumentNullException naming the first null among the five required arguments,
        /// checked in parameter order; Komentar and Datum are not set here.
        /// </summary>
        public Komanda(string pIB, string tipKomProdNab, string brojDocumenta, string vrstaZahteva, string apiKey, string startDate = "")
        {
            PIB = pIB ?? throw new ArgumentNullException(nameof(pIB));
            TipKomProdNab = tipKomProdNab ?? throw new ArgumentNullException(nameof(tipKomProdNab));
            BrojDocumenta = brojDocumenta ?? throw new ArgumentNullException(nameof(brojDocumenta));
            VrstaZahteva = vrstaZahteva ?? throw new ArgumentNullException(nameof(vrstaZahteva));
            ApiKey = apiKey ?? throw new ArgumentNullException(nameof(apiKey));
            StartDate = startDate;
        }

        // Containt the infromation about the issuer and reciever.
        public string PIB { get; set; }
        public string TipKomProdNab { get; set; } //  tip komunikacije:  G - elektronska poruka (PEF / EPP)  P - PDF (PREVOD) / PRV   N - Papir / POP
        public string BrojDocumenta { get; set; }
        public string VrstaZahteva { get; set; }   // PDZ   PRV    EPP...
        public string ApiKey { get; set; }
        public string Komentar { get; set; }
        public string Datum { get; set; }
        public string StartDate { get; set; }

        /// <summary>
        /// These optional fields start as empty strings rather than null, so they can be read
        /// without a null check.
        /// </summary>
        public string pdf1 { get; set; } = string.Empty;
        public string ReceiverJbkjs { get; set; } = string.Empty;
        public string SenderJbkjs { get; set; } = string.Empty;

        // Status response
        public string eOtpId { get; set; } = string.Empty;


        // Get all documents by sync direction
        public string SyncDirection { get; set; } = string.Empty;

        // Date range for documents
        public string DateFrom { get; set; } = string.Empty;
        public string DateTo { get; set; } = string.Empty;

        /// <summary>
        /// Accepts only the exact yyyy-MM-dd layout under the invariant culture, so a one-digit
        /// month or day, extra spaces or a time part all fail; null or failed input throws a
        /// FormatException that quotes the input.
        /// </summary>
        public static DateTime ParseCommandDate(string dateString)
        {
            DateTime result;
            // Expects format: yyyy-MM-dd
            if (DateTime.TryParseExact(dateString, "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out result))
            {
                return result;
            }
            throw new FormatException($"Nepravilni format datuma: '{dateString}'. Očekivani format: yyyy-MM-dd (npr. 2024-01-15)");
        }

        
    }
}
