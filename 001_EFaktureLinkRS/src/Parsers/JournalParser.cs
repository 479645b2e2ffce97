/*
 * Turns the raw text of a fiscal receipt journal into a JournalData holding the item lines, the
 * bill total and the total tax. The text is first converted to Latin script and split into
 * non-empty lines. Items are read only after the header line containing "Naziv", as pairs of a
 * name line and a line of numbers, until a dashed separator line. The two totals are then taken
 * from the last lines labelled "Ukupan iznos:" and "Ukupan iznos poreza:", and any failure comes
 * back as a plain Exception carrying only the message.
 */
using EFaktureLinkRS.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace EFaktureLinkRS.Parsers
{
    public static class JournalParser
    {
        public static JournalData Parse(string journalRaw)
        {
            try
            {
                // Pretvaranje ćiriličnog teksta u latinicu
                string latinJournal = CyrillicToLatinConverter.Convert(journalRaw);
                Console.WriteLine(latinJournal);

                // Definicija JournalData strukture
                var journal = new JournalData
                {
                    Items = new List<Item>()
                };

                // Podela teksta na linije
                string[] lines = latinJournal.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                // Indikatori početka stavki
                bool startParsingItems = false;

                // Prolazimo kroz svaku liniju
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i].Trim();

                    // Preskačemo linije koje sadrže opšte informacije
                    if (line.Contains("Naziv"))
                    {
                        // The flag is never reset, and the "Naziv" test runs before the item
                        // branch, so an item name containing "Naziv" is taken as a header instead
                        // and the line after it is skipped.
                        startParsingItems = true;
                        i++; // Preskačemo sledeću liniju (sadrži Cena i Kol.)
                        continue;
                    }

                    // Kada se pojave detalji stavki, parsiramo ih
                    if (startParsingItems)
                    {
                        // Naziv stavke
                        if (line.StartsWith("----------------")) // Kraj stavki
                            break;

                        // Every line after the header that is not the separator is treated as a
                        // name, so item parsing relies on names and number lines strictly
                        // alternating.
                        string name = line.Trim();

                        // Parsiranje količine, cene i ukupno (npr. "120,00   2,00  240,00")
                        if (i + 1 < lines.Length)
                        {
                            string quantityPriceTotalLine = lines[i + 1].Trim();
                            var parts = Regex.Split(quantityPriceTotalLine, @"\s+"); // Odvajanje delova linije

                            // With fewer than three tokens, no item is added and the extra skip
                            // does not happen, so the following iteration reads that number line
                            // as if it were a new item name.
                            if (parts.Length >= 3)
                            {
                                // The numbers use a dot for thousands and a comma for decimals, so
                                // "1.240,50" becomes "1240.50". A token that fails to parse leaves
                                // 0 in that field instead of stopping the parse. For "120,00 2,00
                                // 240,00" the result is price 120, quantity 2 and total 240.
                                decimal.TryParse(parts[0].Replace(".", "").Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal price);
                                decimal.TryParse(parts[1].Replace(".", "").Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal quantity);
                                decimal.TryParse(parts[2].Replace(".", "").Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal total);

                                journal.Items.Add(new Item
                                {
                                    Name = name,
                                    UnitPrice = (double)price,
                                    Quantity = (double)quantity,
                                    Total = (double)total
                                });

                                // Together with the loop's own increment, this moves past the
                                // number line, so the next iteration starts at the next item name.
                                i++; // Preskakanje sledeće linije (koja je već obrađena)
                            }
                        }
                    }
                }

                // Parsiranje ukupnog iznosa računa
                journal.TotalAmount = decimal.Parse(lines
                    .LastOrDefault(line => line.Contains("Ukupan iznos:"))
                    .Split(':')[1]
                    .Trim().Replace(".", "").Replace(",", "."), CultureInfo.InvariantCulture);

                // Parsiranje ukupnog poreza
                journal.TaxAmount = decimal.Parse(lines
                    .LastOrDefault(line => line.Contains("Ukupan iznos poreza:"))
                    .Split(':')[1]
                    .Trim().Replace(".", "").Replace(",", "."), CultureInfo.InvariantCulture);

                return journal;
            }
            catch (Exception ex)
            {
                // A missing total line (LastOrDefault yields null) or a total that decimal.Parse
                // rejects ends up here. The caller gets a new Exception with only the message
                // text, losing the original exception type and stack trace.
                throw new Exception(ex.Message);
            }
        }
    }
}
