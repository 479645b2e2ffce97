/*
 * Supplies the fixed list of VAT label codes, each with a name, a rate in percent and a
 * description. Nothing is loaded from outside: the list is built in code on every call.
 */
using System.Collections.Generic;

namespace EFaktureLinkRS.Models
{
    /// <summary>
    /// Stopa is a percentage, not a fraction, so dividing by 100 is needed. For example, a 1000
    /// base under the 20 rate gives 1000 × 20 / 100 = 200 VAT.
    /// </summary>
    public class PoreskaOznaka
    {
        /// <summary>
        /// Kod poreske oznake (A-И)
        /// </summary>
        public string Oznaka { get; set; }

        /// <summary>
        /// Naziv poreske oznake
        /// </summary>
        public string Naziv { get; set; }

        /// <summary>
        /// Stopa PDV u procentima
        /// </summary>
        public decimal Stopa { get; set; }

        /// <summary>
        /// Opis poreske oznake
        /// </summary>
        public string Opis { get; set; }

        /// <summary>
        /// Vraća standardne poreske oznake prema važećim propisima u Srbiji
        /// </summary>
        public static List<PoreskaOznaka> GetSveOznake()
        {
            // Each call builds a new list, so a caller can change it without affecting other
            // callers. The order is fixed and holds ten entries, only two of them with a nonzero
            // rate (20 and 10).
            return new List<PoreskaOznaka>
            {
                new PoreskaOznaka
                {
                    // The codes are Cyrillic letters. String comparison works on character codes,
                    // so a Latin letter that looks the same, such as "A", will not match "А".
                    Oznaka = "А",
                    Naziv = "Oslobođeno PDV (član 24)",
                    Stopa = 0m,
                    Opis = "Oslobođenje za izvoz i slične transakcije"
                },
                new PoreskaOznaka
                {
                    Oznaka = "Б",
                    Naziv = "Oslobođeno PDV (član 25)",
                    Stopa = 0m,
                    Opis = "Oslobođenje za promet u međunarodnom saobraćaju"
                },
                new PoreskaOznaka
                {
                    Oznaka = "В",
                    Naziv = "Oslobođeno PDV (član 26)",
                    Stopa = 0m,
                    Opis = "Oslobođenje za finansijske i osiguravajuće usluge"
                },
                new PoreskaOznaka
                {
                    Oznaka = "Г",
                    Naziv = "Oslobođeno PDV (član 27)",
                    Stopa = 0m,
                    Opis = "Oslobođenje za promet dobara u državnim organima"
                },
                new PoreskaOznaka
                {
                    Oznaka = "Д",
                    Naziv = "Oslobođeno PDV (član 28)",
                    Stopa = 0m,
                    Opis = "Oslobođenje za promet u oblasti zdravstva, obrazovanja itd."
                },
                new PoreskaOznaka
                {
                    Oznaka = "Ђ",
                    Naziv = "Opšta stopa PDV",
                    Stopa = 20m,
                    Opis = "Standardna PDV stopa za većinu dobara i usluga"
                },
                new PoreskaOznaka
                {
                    Oznaka = "Е",
                    Naziv = "Snižena stopa PDV",
                    Stopa = 10m,
                    Opis = "Niža PDV stopa za osnovne životne namirnice, lekove itd."
                },
                new PoreskaOznaka
                {
                    Oznaka = "Ж",
                    Naziv = "Neoporezivo",
                    Stopa = 0m,
                    Opis = "Stavke koje nisu predmet oporezivanja (npr. depozit, avans)"
                },
                new PoreskaOznaka
                {
                    Oznaka = "З",
                    Naziv = "Izuzeće od PDV",
                    Stopa = 0m,
                    Opis = "Izuzeće iz specifičnih razloga (npr. diplomatske misije)"
                },
                new PoreskaOznaka
                {
                    Oznaka = "И",
                    Naziv = "Interna isporuka",
                    Stopa = 0m,
                    Opis = "Interni promet koji se ne oporezuje"
                }
            };
        }
    }
}
