/*
 * Holds one invoice as plain string fields plus three lists of items, taxes and advances, with no
 * parsing or validation of its own. The seller and buyer blocks mirror each other field for field,
 * and the PDF path and name describe one attached file.
 */
using System.Collections.Generic;

namespace EFaktureLinkRS
{
    // Podaci fakture procitani iz TXT fajla (DOKUMENT, OPERATER, UGOVOR, NAPOMENA, POSILJAOC, KUPAC,
    // ARTIKAL, POREZ, AVANS, PDF1); FirmA je prodavac, FirmB kupac.
    class FakturaTXT
    {
        /// <summary>
        /// All header values, dates included, are kept as raw strings; nothing in this class
        /// converts or checks them.
        /// </summary>
        public string VrstaDokumenta { get; set; }
        public string BrojDokumenta { get; set; }
        public string DatumIzdavanja { get; set; }
        public string DatumPrometa { get; set; }
        public string DatumDospeca { get; set; }
        public string Valuta { get; set; }
        public string PozivNaBroj { get; set; }
        public string TekuciRacun { get; set; }
        public string SifraDatumaPDV { get; set; }
        public string Operater { get; set; }
        public string OperaterId { get; set; }
        public string BrojUgovora { get; set; }
        public string Napomena { get; set; }

        public string ApiKey { get; set; }
        public string FirmA { get; set; }
        public string FirmAAddressLine { get; set; }
        public string FirmAPostalCode { get; set; }
        public string FirmACityName { get; set; }
        public string FirmAPIB { get; set; }
        public string FirmAMB { get; set; }
        public string FirmACountryCode { get; set; }
        public string FirmAEmail { get; set; }
        public string FirmAJBKJS { get; set; }

        public string FirmB { get; set; }
        public string FirmBAddressLine { get; set; }
        public string FirmBPostalCode { get; set; }
        public string FirmBCityName { get; set; }
        public string FirmBPIB { get; set; }
        public string FirmBMB { get; set; }
        public string FirmBCountryCode { get; set; }
        public string FirmBEmail { get; set; }
        public string FirmBJBKJS { get; set; }

        /// <summary>
        /// The three lists start empty, not null, so lines can be added at once and loops over them
        /// work when there are none.
        /// </summary>
        public List<Artikal> Artikli { get; set; } = new List<Artikal>();
        public List<Porez> Porezi { get; set; } = new List<Porez>();
        public List<Avans> Avansi { get; set; } = new List<Avans>();
        public string Pdf1Putanja { get; set; }
        public string Pdf1Naziv { get; set; }
    }
}
