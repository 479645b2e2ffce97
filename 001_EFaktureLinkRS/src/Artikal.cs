/*
 * Holds one invoice line item as text and, in the full constructor, normalizes some of it. The
 * item name is cut to a maximum length. The free-text unit of measure is mapped to a short unit
 * code by a chain of substring checks that run in order, each match overwriting the code set
 * before, so the last matching rule wins. An empty tax category or exemption basis is filled in
 * from the tax rate. Amounts, quantities and prices are stored as given, with no parsing or
 * rounding.
 */
using System;

namespace EFaktureLinkRS
{
    class Artikal
    {
        /// <summary>
        /// Leaves every property null; callers using this constructor set the properties themselves
        /// and get none of the normalization below.
        /// </summary>
        public Artikal()
        { }
        public Artikal(
         string rbr, string internaSifraArtikla,
         string barKod, string nazivArtikla, string opisJediniceMereDomaci,
         string opisJediniceMereMedjunarodni, string kolicina,
         string vrednostArtiklaPreOdbitkaRabata, string iznosRabata,
         string vrednostArtiklaPoOdbitkuRabata, string cenaArtiklaPoOdbitkuRabataBezPDV, string poreskaStopa,
         string iznosPoreza, string ukupnaCenaSaRabatomIPDV, string jedinicnaCenaSaRabatomIPDV
            , string poreskaKategorijaArtikla, string poreskaKategorijaSifraOsnova,
            string kataloskaOznaka,
            int duzinaNazivaArtikla
    )
        {
            Rbr = rbr;
            InternaSifraArtikla = internaSifraArtikla;
            BarKod = barKod;
            // A limit of zero or less disables truncation; otherwise a longer name keeps only its
            // first characters, e.g. limit 5 turns "Jabuka crvena" into "Jabuk". When the limit is
            // positive the name must not be null, because its Length is read.
            NazivArtikla = duzinaNazivaArtikla > 0 && nazivArtikla.Length > duzinaNazivaArtikla ? nazivArtikla.Substring(0, duzinaNazivaArtikla) : nazivArtikla;
            // The unit text must not be null because Trim is called on it; trimming makes " kom "
            // and "kom" map alike.
            opisJediniceMereDomaci = opisJediniceMereDomaci.Trim();
            string zadataJedinicaMere = opisJediniceMereDomaci;
            OpisJediniceMereDomaci = zadataJedinicaMere; // a unit none of the patterns below names (e.g. an international code) stays as given
            // From here on the lowercase copy is matched, so "KOM", "Kom" and "kom" all reach the
            // same rule; only the single-letter month check below reads the original casing.
            opisJediniceMereDomaci = opisJediniceMereDomaci.ToLowerInvariant();
            if ((opisJediniceMereDomaci.Length == 1 && opisJediniceMereDomaci.IndexOf("g") >= 0) || (opisJediniceMereDomaci.IndexOf("gr") >= 0))
            {
                OpisJediniceMereDomaci = "GRM";
            }
            if (opisJediniceMereDomaci.Length == 1 && opisJediniceMereDomaci.IndexOf("m") >= 0)
            {
                OpisJediniceMereDomaci = "MTR";
            }
            // Reads the trimmed original casing, so a lone uppercase "M" overrides the MTR just
            // set above and becomes MON, while a lone lowercase "m" stays MTR.
            if (zadataJedinicaMere.Length == 1 && zadataJedinicaMere.IndexOf("M") >= 0)
            {
                OpisJediniceMereDomaci = "MON";
            }
            if ((opisJediniceMereDomaci.Length == 1 && opisJediniceMereDomaci.IndexOf("l") >= 0) || (opisJediniceMereDomaci.IndexOf("lit") >= 0 || opisJediniceMereDomaci.IndexOf("litar") >= 0))
            {
                OpisJediniceMereDomaci = "LTR";
            }
            if ((opisJediniceMereDomaci.Length == 1 && opisJediniceMereDomaci.IndexOf("L") >= 0) || (opisJediniceMereDomaci.IndexOf("LIT") >= 0 || opisJediniceMereDomaci.IndexOf("LITAR") >= 0))
            {
                OpisJediniceMereDomaci = "LTR";
            }
            if ((opisJediniceMereDomaci.Length == 1 && opisJediniceMereDomaci.IndexOf("t") >= 0) || opisJediniceMereDomaci.IndexOf("ton") >= 0)
            {
                OpisJediniceMereDomaci = "TNE";
            }
            if ((opisJediniceMereDomaci.Length == 1 && opisJediniceMereDomaci.IndexOf("h") >= 0) || opisJediniceMereDomaci.IndexOf("sat") >= 0)
            {
                OpisJediniceMereDomaci = "HUR";
            }
            if ((opisJediniceMereDomaci.Length == 1 && opisJediniceMereDomaci.IndexOf("H") >= 0) || opisJediniceMereDomaci.IndexOf("SAT") >= 0)
            {
                OpisJediniceMereDomaci = "HUR";
            }
            if ((opisJediniceMereDomaci.Length == 1 && opisJediniceMereDomaci.IndexOf("d") >= 0) || (opisJediniceMereDomaci.IndexOf("dan") >= 0 || opisJediniceMereDomaci.IndexOf("DAN") >= 0))
            {
                OpisJediniceMereDomaci = "DAY";
            }
            // An empty unit (after trimming) falls back to H87, as does any text containing "kom";
            // with the pak, gar, set and kut rules below, counted items all map to this one code.
            if (opisJediniceMereDomaci.IndexOf("kom") >= 0 || opisJediniceMereDomaci.IndexOf("KOM") >= 0 || opisJediniceMereDomaci.Length == 0)
            {
                OpisJediniceMereDomaci = "H87";
            }
            if (opisJediniceMereDomaci.IndexOf("pak") >= 0 || opisJediniceMereDomaci.IndexOf("PAK") >= 0)
            {
                OpisJediniceMereDomaci = "H87";
            }
            if (opisJediniceMereDomaci.IndexOf("gar") >= 0 || opisJediniceMereDomaci.IndexOf("GAR") >= 0)
            {
                OpisJediniceMereDomaci = "H87";
            }
            if (opisJediniceMereDomaci.IndexOf("set") >= 0 || opisJediniceMereDomaci.IndexOf("SET") >= 0)
            {
                OpisJediniceMereDomaci = "H87";
            }
            if (opisJediniceMereDomaci.IndexOf("kg") >= 0 || opisJediniceMereDomaci.IndexOf("KG") >= 0)
            {
                OpisJediniceMereDomaci = "KGM";
            }
            if (opisJediniceMereDomaci.IndexOf("km") >= 0 || opisJediniceMereDomaci.IndexOf("KM") >= 0)
            {
                OpisJediniceMereDomaci = "KMT";
            }
            // Square and cubic meters are told apart by the digit: "m2" gives MTK and "m3" gives
            // MTQ; a plain "m" is handled only by the single-letter rule above.
            if (opisJediniceMereDomaci.IndexOf("m2") >= 0 || opisJediniceMereDomaci.IndexOf("M2") >= 0)
            {
                OpisJediniceMereDomaci = "MTK";
            }
            if (opisJediniceMereDomaci.IndexOf("m3") >= 0 || opisJediniceMereDomaci.IndexOf("M3") >= 0)
            {
                OpisJediniceMereDomaci = "MTQ";
            }
            if (opisJediniceMereDomaci.IndexOf("min") >= 0 || opisJediniceMereDomaci.IndexOf("minut") >= 0)
            {
                OpisJediniceMereDomaci = "MIN";
            }
            if (opisJediniceMereDomaci.IndexOf("mes") >= 0 || opisJediniceMereDomaci.IndexOf("mon") >= 0)
            {
                OpisJediniceMereDomaci = "MON";
            }
            // Year texts such as "godina" or "year" become ANN; "godina" contains neither "dan"
            // nor "gr", so no earlier rule competes for it.
            if (opisJediniceMereDomaci.IndexOf("god") >= 0 || opisJediniceMereDomaci.IndexOf("year") >= 0)
            {
                OpisJediniceMereDomaci = "ANN";
            }
            if (opisJediniceMereDomaci.IndexOf("kut") >= 0 || opisJediniceMereDomaci.IndexOf("KUT") >= 0)
            {
                OpisJediniceMereDomaci = "H87";
            }

            if (opisJediniceMereDomaci.IndexOf("HUR") >= 0)
            {
                OpisJediniceMereDomaci = "HUR";
            }
            // As the last rule, a lowered text containing "kwh", e.g. "kWh", ends as KWH even
            // though it holds an "h"; the single-letter rules only fire for one-character units.
            if (opisJediniceMereDomaci.IndexOf("KWH") >= 0
                || opisJediniceMereDomaci.IndexOf("kwh") >= 0
                || opisJediniceMereDomaci.IndexOf("KWh") >= 0
                || opisJediniceMereDomaci.IndexOf("Kwh") == 0)
            {
                OpisJediniceMereDomaci = "KWH";
            }
            // The international unit argument is stored unchanged; it is not derived from the
            // normalized domestic code above.
            OpisJediniceMereMedjunarodni = opisJediniceMereMedjunarodni;
            Kolicina = kolicina;
            VrednostArtiklaPreOdbitkaRabata = vrednostArtiklaPreOdbitkaRabata;
            IznosRabata = iznosRabata;
            VrednostArtiklaPoOdbitkuRabata = vrednostArtiklaPoOdbitkuRabata;
            CenaArtiklaPoOdbitkuRabataBezPDV = cenaArtiklaPoOdbitkuRabataBezPDV;
            PoreskaStopa = poreskaStopa;
            IznosPoreza = iznosPoreza;
            UkupnaCenaSaRabatomIPDV = ukupnaCenaSaRabatomIPDV;
            JedinicnaCenaSaRabatomIPDV = jedinicnaCenaSaRabatomIPDV;
            // A category that is non-empty after trimming is kept untrimmed; otherwise the rate
            // string decides by exact comparison: "0" gives SS, and any other text, including
            // "0.00", gives S.
            PoreskeKategorije = poreskaKategorijaArtikla.Trim().Length > 0 ?
                poreskaKategorijaArtikla : (poreskaStopa == "0" ? "SS" : "S");
            // This length test does not trim, so a basis made only of spaces is kept as is; an
            // empty one becomes PDV-RS-33 only for rate "0" and stays empty otherwise.
            PoreskeKategorijeSifraOsnova = poreskaKategorijaSifraOsnova.Length > 0 ?
                poreskaKategorijaSifraOsnova : (poreskaStopa == "0" ? "PDV-RS-33" : "");
            // The argument must not be null; an empty string stays empty.
            KataloskaOznaka = kataloskaOznaka.Length > 0 ? kataloskaOznaka : "";
        }

        public string Rbr { get; set; }
        public string InternaSifraArtikla { get; set; }
        public string BarKod { get; set; }
        public string NazivArtikla { get; set; }
        /// <summary>
        /// Holds the normalized unit code set by the full constructor, or the trimmed input when no
        /// rule matched, not the raw text passed in.
        /// </summary>
        public string OpisJediniceMereDomaci { get; set; }
        public string OpisJediniceMereMedjunarodni { get; set; }
        /// <summary>
        /// The quantity and every amount below are kept as text exactly as passed in.
        /// </summary>
        public string Kolicina { get; set; }
        public string VrednostArtiklaPreOdbitkaRabata { get; set; }
        public string IznosRabata { get; set; }
        public string VrednostArtiklaPoOdbitkuRabata { get; set; }
        public string CenaArtiklaPoOdbitkuRabataBezPDV { get; set; }
        public string PoreskaStopa { get; set; }
        public string IznosPoreza { get; set; }
        public string UkupnaCenaSaRabatomIPDV { get; set; }
        public string JedinicnaCenaSaRabatomIPDV { get; set; }
        public string PoreskeKategorije { get; set; }
        public string PoreskeKategorijeSifraOsnova { get; set; }
        public string KataloskaOznaka { get; set; }

    }
}
