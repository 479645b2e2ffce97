/*
 * Builds a semicolon-delimited dispatch-note (OTPREMNICA) text file from an invoice text file. It
 * merges in two optional parameter files, read from a parametri folder one level above the working
 * directory. KreirajOTPFajl first loads transport settings into a dictionary and excise mappings
 * into a list of AkciznoMapiranje. It then scans the invoice for OPERATER, DOKUMENT, UGOVOR,
 * POSILJAOC, KUPAC and ARTIKAL records and buffers the rewritten article lines. Finally it writes
 * the blocks in a fixed order from POCETAK to KRAJ, each after a '#' header line, and throws after
 * logging when the shipping address, sender or recipient data are missing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace EFaktureLinkRS
{
    /// <summary>
    /// Keeps no fields; each call works only with its own locals and the files it reads and writes.
    /// </summary>
    internal static class OtpFajlGenerator
    {
        /// <summary>
        /// Reads targetTxtPath fully before opening otpFilePath, then overwrites otpFilePath with
        /// UTF-8 text. Every failure, both the validation exceptions thrown below and I/O errors,
        /// is logged once by the outer catch and rethrown, so callers must handle exceptions
        /// themselves.
        /// </summary>
        public static void KreirajOTPFajl(string targetTxtPath, string otpFilePath)
        {
            try
            {
                Log.Upis_u_log($"Pocinje kreiranje OTP fajla iz: {targetTxtPath}", "OTP KREIRANJE: ");
                
                // Učitaj parametre iz parametri/podaci_za_transport.txt fajla
                string transportParamsFile = Path.Combine("..", "parametri", "podaci_za_transport.txt");
                // Stays empty when the file is missing; every lookup below then takes its default,
                // except ADRESA_OTPREMANJA, whose absence throws.
                Dictionary<string, string> transportParams = new Dictionary<string, string>();
                
                if (File.Exists(transportParamsFile))
                {
                    var transportLines = File.ReadAllLines(transportParamsFile, Encoding.UTF8);
                    foreach (var line in transportLines)
                    {
                        // A line counts as a comment only when '#' is its very first character;
                        // leading spaces before '#' make it a data line.
                        if (!string.IsNullOrWhiteSpace(line) && !line.StartsWith("#"))
                        {
                            // The split is limited to two parts so the value may itself contain
                            // ';', e.g. 'KEY; a;b;c' yields key KEY and value 'a;b;c'.
                            var parts = line.Split(new char[] { ';' }, 2);
                            if (parts.Length == 2)
                            {
                                // Keys are compared case-sensitively by the default string
                                // comparer, and a later line with the same key overwrites an
                                // earlier one, so the last occurrence wins.
                                transportParams[parts[0].Trim()] = parts[1].Trim();
                            }
                        }
                    }
                    Log.Upis_u_log($"Ucitano {transportParams.Count} parametara iz podaci_za_transport.txt", "OTP KREIRANJE: ");
                }
                else
                {
                    Log.Upis_u_log($"UPOZORENJE: Fajl {transportParamsFile} ne postoji!", "OTP KREIRANJE: ");
                }
                
                // Učitaj mapiranje za akciznu robu iz parametri/podaci_za_akciznu_robu.txt
                string akciznoMappingFile = Path.Combine("..", "parametri", "podaci_za_akciznu_robu.txt");
                List<AkciznoMapiranje> akciznoMappings = new List<AkciznoMapiranje>();
                
                if (File.Exists(akciznoMappingFile))
                {
                    var akciznoLines = File.ReadAllLines(akciznoMappingFile, Encoding.UTF8);
                    foreach (var line in akciznoLines)
                    {
                        if (!string.IsNullOrWhiteSpace(line) && !line.StartsWith("#"))
                        {
                            // Unlimited split: the fields are pattern, category, packaging and an
                            // optional brand code; anything past the fourth field is ignored.
                            var parts = line.Split(new char[] { ';' });
                            // Lines with fewer than three fields are skipped without a log entry.
                            if (parts.Length >= 3)
                            {
                                // Pattern and category are uppercased here so that matching
                                // against the uppercased article name is case-insensitive, while
                                // packaging and brand keep their case. List order follows the file
                                // and matters, because the first matching pattern wins.
                                akciznoMappings.Add(new AkciznoMapiranje
                                {
                                    NazivPattern = parts[0].Trim().ToUpper(),
                                    KategorijaAkcize = parts[1].Trim().ToUpper(),
                                    PakovanjeParametar = parts[2].Trim(),
                                    SifraBranda = parts.Length > 3 ? parts[3].Trim() : ""
                                });
                            }
                        }
                    }
                    Log.Upis_u_log($"Ucitano {akciznoMappings.Count} mapiranja za akciznu robu", "OTP KREIRANJE: ");
                }
                else
                {
                    // Without this file only the POR KAT column of the invoice can mark an article
                    // as excise goods.
                    Log.Upis_u_log($"UPOZORENJE: Fajl {akciznoMappingFile} ne postoji! Akcizna roba neće biti automatski prepoznata.", "OTP KREIRANJE: ");
                }
                
                // Učitaj podatke iz target TXT fajla
                var lines = File.ReadAllLines(targetTxtPath, Encoding.UTF8);
                
                // These stay empty when the matching record is absent; later code tests for empty
                // text to pick defaults or to throw.
                string operaterId = "";
                string dokument = "";
                string datumDokumenta = "";
                string ugovorFakt = "";
                string posiljaocLine = "";
                string kupacLine = "";
                // Holds finished output lines for the ARTIKAL block in invoice order; its count is
                // also the default BROJ PAKETA.
                var artikli = new List<string>();
                
                // Parsira target fajl
                foreach (var line in lines)
                {
                    // The StartsWith checks below are case-sensitive and need the tag at column
                    // zero with ';' right after it.
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    
                    // Split once for the simple records; the KUPAC branch splits its own line
                    // again.
                    var parts = line.Split(new char[] { ';' });
                    
                    if (line.StartsWith("OPERATER;"))
                    {
                        // Reads field index 2, the third field; a later OPERATER line overwrites
                        // this value.
                        operaterId = parts.Length > 2 ? parts[2].Trim() : "";
                    }
                    else if (line.StartsWith("DOKUMENT;"))
                    {
                        dokument = parts.Length > 2 ? parts[2].Trim() : "";
                        // A DOKUMENT line with fewer than four fields gets today's date here;
                        // without any DOKUMENT line the date stays empty and is replaced after the
                        // loop.
                        datumDokumenta = parts.Length > 3 ? parts[3].Trim() : DateTime.Now.ToString("yyyy-MM-dd");
                    }
                    else if (line.StartsWith("UGOVOR;"))
                    {
                        // Unlike OPERATER and DOKUMENT, UGOVOR reads field index 1; the value
                        // fills the third slot of PARAMETRI OTPREMNICE.
                        ugovorFakt = parts.Length > 1 ? parts[1].Trim() : "";
                    }
                    else if (line.StartsWith("POSILJAOC;"))
                    {
                        // Čitaj POSILJAOC liniju iz TXT fajla da ostane ista i u OTP
                        posiljaocLine = line;
                        // Stored verbatim, tag included, so it can be written unchanged as
                        // POSILJAOC and, after renaming the tag, as PREVOZNIK; the log shows at
                        // most its first 50 characters.
                        Log.Upis_u_log($"Ucitan POSILJAOC iz TXT fajla: {posiljaocLine.Substring(0, Math.Min(50, posiljaocLine.Length))}...", "OTP KREIRANJE: ");
                    }
                    else if (line.StartsWith("KUPAC;"))
                    {
                        // Čitaj KUPAC liniju iz TXT fajla da ostane kao PRIMALAC u OTP
                        // Proveri da li JBKJS (CRF) postoji u koloni 15, pa ga prebaci u kolonu 14
                        var kupacParts = line.Split(new char[] { ';' });
                        // Field index 15 takes priority over 14. With 16 or more fields and a
                        // non-blank field 15, that value with its prefix removed replaces field
                        // 14, and the line is cut to its first 15 fields counting the tag. E.g.
                        // 'KUPAC;…;old;JBKJS:12345;x' ends in ';12345'.
                        if (kupacParts.Length > 15 && !string.IsNullOrWhiteSpace(kupacParts[15]))
                        {
                            // Prebaci JBKJS iz kolone 15 u kolonu 14
                            string jbkjsValue = kupacParts[15].Trim();
                            
                            // Ukloni "JBKJS:" prefix ako postoji
                            if (jbkjsValue.StartsWith("JBKJS:", StringComparison.OrdinalIgnoreCase))
                            {
                                // Six is the length of 'JBKJS:', so only the text after the prefix
                                // remains; the prefix test ignores case.
                                jbkjsValue = jbkjsValue.Substring(6);
                            }
                            
                            // Primeni samo jbkjsValue na kolonu 14
                            kupacParts[14] = jbkjsValue;
                            
                            // Linija se rekonstruiše bez kolone 15 i kolona posle nje
                            kupacLine = string.Join(";", kupacParts, 0, 15);
                            
                            Log.Upis_u_log($"KUPAC JBKJS prebačen iz kolone 15 u kolonu 14: {jbkjsValue}", "OTP KREIRANJE: ");
                        }
                        else if (kupacParts.Length > 14 && !string.IsNullOrWhiteSpace(kupacParts[14]))
                        {
                            // Proveri da kolona 14 sadrži JBKJS i da nije prazna
                            string jbkjsValue = kupacParts[14].Trim();
                            
                            // Ukloni "JBKJS:" prefix ako postoji
                            if (jbkjsValue.StartsWith("JBKJS:", StringComparison.OrdinalIgnoreCase))
                            {
                                // Field 14 is rewritten only when it carried the prefix; otherwise
                                // the trimmed value is only logged, and the line is rebuilt with
                                // the original, untrimmed field.
                                jbkjsValue = jbkjsValue.Substring(6);
                                // Ažuriraj deo u parts nizu
                                kupacParts[14] = jbkjsValue;
                            }
                            
                            // Rekonstruiši originalnu liniju sa očišćenim JBKJS
                            // Zadrži sve ostale kolone
                            kupacLine = string.Join(";", kupacParts);
                            
                            Log.Upis_u_log($"KUPAC JBKJS pronađen u koloni 14: {jbkjsValue}", "OTP KREIRANJE: ");
                        }
                        else
                        {
                            // Ako kolona 14 ne postoji ili je prazna, koristi linija kao što je
                            kupacLine = line;
                            // Lines with 14 or fewer fields, or with both fields 14 and 15 blank,
                            // pass through untouched.
                            Log.Upis_u_log($"KUPAC nema JBKJS podatak", "OTP KREIRANJE: ");
                        }
                    }
                    else if (line.StartsWith("ARTIKAL;"))
                    {
                        // ARTIKAL lines with fewer than eight fields are dropped without a log
                        // entry and add nothing to the package count.
                        if (parts.Length >= 8)
                        {
                            // Input layout read here: 1 row number, 2 product code, 3 barcode, 4
                            // name, 5 quantity, 7 unit; index 6 is not read.
                            string rb = parts[1].Trim();
                            string actCode = parts[2].Trim();
                            string barcode = parts[3].Trim();
                            string name = parts[4].Trim();
                            string quantity = parts[5].Trim();
                            string unitMeasure = parts[7].Trim();
                            
                            // Ako barkod nije popunjen, koristi aktivni kod ili sintentički barkod
                            if (string.IsNullOrWhiteSpace(barcode))
                            {
                                // Fallback order is the product code, then 'ART' plus the row
                                // number, e.g. row 3 with blank code and barcode gets ART3.
                                barcode = string.IsNullOrWhiteSpace(actCode) ? "ART" + rb : actCode;
                                Log.Upis_u_log($"Artikal {rb} - '{name}' nema barkod. Koristi se zamena: {barcode}", "OTP KREIRANJE: ");
                            }
                            
                            // Proveri da li je akcizna roba
                            string categoria = "";
                            string akciznoPakovanje = "";
                            string sifraBranda = "";
                            
                            // Mapiranje: koristi učitani fajl prvo, zatim POR KAT kolonu iz TXT fajla
                            string artikleNaziv = name.ToUpper();
                            
                            // Tražim u učitanom fajlu
                            foreach (var mapping in akciznoMappings)
                            {
                                // Substring test on the uppercased name, e.g. pattern 'CIGARETE'
                                // matches 'CIGARETE LUX 20'. The first mapping in file order wins,
                                // and an empty pattern matches every name because Contains("") is
                                // true.
                                if (artikleNaziv.Contains(mapping.NazivPattern))
                                {
                                    categoria = mapping.KategorijaAkcize;
                                    akciznoPakovanje = mapping.PakovanjeParametar;
                                    sifraBranda = mapping.SifraBranda;
                                    Log.Upis_u_log($"Artikal '{name}' prepoznat kao akcizna roba: {categoria}, pakovanje: {akciznoPakovanje}", "OTP KREIRANJE: ");
                                    break;
                                }
                            }
                            
                            // Ako nije pronađen u fajlu i ima POR KAT u koloni 16-17
                            if (string.IsNullOrEmpty(categoria))
                            {
                                // Runs only when no mapping matched; the column value must equal
                                // one of these five names exactly after trimming and uppercasing.
                                string[] validCategories = new[] { "DUVAN", "KAFA", "ALKOHOL", "NAFTA", "NIKOTIN" };
                                
                                // Proveri da li kolona 17 (indeks 16) nije prazna i kategorija je prepoznatljiva
                                if (parts.Length > 16 && !string.IsNullOrWhiteSpace(parts[16]))
                                {
                                    // Index 16 is the 17th field of the invoice ARTIKAL line.
                                    string porKat = parts[16].Trim().ToUpper();
                                    // A value outside the list leaves categoria empty, so the
                                    // article is written with blank excise fields.
                                    if (System.Array.IndexOf(validCategories, porKat) >= 0)
                                    {
                                        categoria = porKat;
                                        // Packaging comes from index 18, or is empty when the line
                                        // is shorter; no brand code is taken on this path, so
                                        // sifraBranda stays empty.
                                        akciznoPakovanje = parts.Length > 18 ? parts[18].Trim() : ""; // TIP PAKOVANJA kolona 19 (indeks 18)
                                        Log.Upis_u_log($"Artikal '{name}' označen kao akcizna roba iz POR KAT kolone: {categoria}", "OTP KREIRANJE: ");
                                    }
                                    else
                                    {
                                        Log.Upis_u_log($"Nevažeća akcizna kategorija '{porKat}' za artikal {rb} - {name}. Artikal će biti obrađen kao neakcizni.", "OTP KREIRANJE: ");
                                    }
                                }
                            }
                            
                            // Always empty, so field 10 of every output article line is blank.
                            string litraza = "";
                            
                            // This field order differs from the invoice ARTIKAL line. Quantity
                            // comes before the unit of measure here, as the header comment
                            // written below lists KOLICINA before JM. Every field is followed by
                            // "; ", and the line ends with a trailing ";".
                            string artiklData = $"ARTIKAL; {rb}; {actCode}; {quantity}; {unitMeasure}; {name}; {categoria}; {akciznoPakovanje}; {sifraBranda}; {barcode}; {litraza};";
                            // Lines are only buffered here; nothing is written until the output
                            // file is opened after parsing.
                            artikli.Add(artiklData);
                        }
                    }
                }
                
                // Postavi vremena otpremanja i isporuke
                // Datum otpremnice je datum fakture
                // Vreme otpremanja je trenutno vreme +30 minuta
                // Vreme prijema je trenutno vreme +60 minuta
                DateTime now = DateTime.Now;
                DateTime fakturnaDatum;
                // DateTime.TryParse uses the current culture, so whether a date is accepted
                // depends on the machine's regional settings. On success datumDokumenta keeps its
                // original text and is not reformatted.
                if (!string.IsNullOrWhiteSpace(datumDokumenta) && DateTime.TryParse(datumDokumenta, out fakturnaDatum))
                {
                    // Koristi datum fakture za otpremnicu
                    Log.Upis_u_log($"Koristi datum iz fakture za OTPREMNICA: {datumDokumenta}", "OTP KREIRANJE: ");
                }
                else
                {
                    // Fallback na današnji datum
                    fakturnaDatum = now;
                    // Only this fallback path normalises the date to yyyy-MM-dd.
                    datumDokumenta = fakturnaDatum.ToString("yyyy-MM-dd");
                }
                // Both times derive from the same 'now', so receipt is exactly 30 minutes after
                // dispatch. E.g. now at 23:50 gives dispatch at 00:20 and receipt at 00:50 on the
                // next day, so these dates can differ from datumDokumenta.
                DateTime otpremanjeVreme = now.AddMinutes(30); // Planirano otpremanje
                DateTime isporukaVreme = now.AddMinutes(60);   // Planirano prijem
                
                // HH is the 24-hour clock; these four strings feed the dispatch and receipt blocks
                // below.
                string datumOtpremanja = otpremanjeVreme.ToString("yyyy-MM-dd");
                string timeOtpremanja = otpremanjeVreme.ToString("HH:mm");
                string datumIsporuke = isporukaVreme.ToString("yyyy-MM-dd");
                string timeIsporuke = isporukaVreme.ToString("HH:mm");
                
                Log.Upis_u_log($"Generisana vremena - Datum otpremnice: {datumDokumenta}, Stvarno/Planirano otpremanje: {datumOtpremanja} {timeOtpremanja}, Planirano prijem: {datumIsporuke} {timeIsporuke}", "OTP KREIRANJE: ");
                
                // Kreira OTP fajl
                using (var writer = new StreamWriter(otpFilePath, false, Encoding.UTF8))
                {
                    // Opening with append false truncates any existing file. If a validation below
                    // throws, the using block disposes the writer, and the file keeps only the
                    // blocks written up to that point.
                    writer.WriteLine("POCETAK");
                    writer.WriteLine();
                    
                    // OTPREMNICA master broj
                    string otpNumber = !string.IsNullOrWhiteSpace(dokument) ? dokument.Replace("ROBF", "OTP") : "OTP-" + DateTime.Now.ToString("yyyyMMdd");
                    // otpNumber, computed just above, replaces every 'ROBF' in the invoice number
                    // with 'OTP', e.g. 'ROBF-0042' becomes 'OTP-0042'. Without a DOKUMENT number
                    // it is 'OTP-' plus today's yyyyMMdd, and it is reused as INTERNI_ID and the
                    // first parameter.
                    writer.WriteLine("#OTPREMNICA;broj;datum izdavanja");
                    writer.WriteLine("OTPREMNICA; " + otpNumber + "; " + datumDokumenta);
                    writer.WriteLine();
                    
                    // TIP OTPREMNICE (eksterni odnosno interni)
                    writer.WriteLine("#TIP OTPREMNICE;moze biti interni ili eksterni;");
                    // The type is fixed to Ext for every note.
                    writer.WriteLine("TIP OTPREMNICE; Ext");
                    writer.WriteLine();
                    
                    // INTERNI_ID
                    writer.WriteLine("INTERNI_ID; " + otpNumber);
                    writer.WriteLine();
                    
                    // PARAMETRI OTPREMNICE
                    writer.WriteLine("#PARAMETRI OTPREMNICE; 1 interni broj; 2 interni broj zapisnika o predaji posiljke; 3 broj ugovora; 4 interni broj narudzbenice; 5 referenca kupovine; 6 povracaj robe (DA ili NE); 7 opasne materije (DA ili NE);");
                    // Without a ZAPISNIK parameter the record number becomes 'zapisnik ' followed
                    // by the note number.
                    string zapisnikBroj = transportParams.ContainsKey("ZAPISNIK") ? transportParams["ZAPISNIK"] : "zapisnik " + otpNumber;
                    // Slots 4 and 5 are left empty and slots 6 and 7 are fixed to NE; an empty
                    // ugovorFakt leaves slot 3 empty.
                    writer.WriteLine("PARAMETRI OTPREMNICE; " + otpNumber + "; " + zapisnikBroj + "; " + ugovorFakt + ";;;; NE; NE");
                    writer.WriteLine();
                    
                    // ADRESA OTPREMANJA
                    writer.WriteLine("#ADRESA OTPREMANJA; 1 ulica; 2 dodatni naziv ulice; 3 broj; 4 grad; 5 postanski broj; 6 region; 7 drzava");
                    // The only transport parameter whose absence stops creation outright.
                    if (!transportParams.ContainsKey("ADRESA_OTPREMANJA"))
                    {
                        string error = "GREŠKA: Fajl 'parametri/podaci_za_transport.txt' ne sadrži ADRESA_OTPREMANJA! Dodajte red u formatu: ADRESA_OTPREMANJA; ulica;;; grad; ptt; region; RS";
                        Log.Upis_u_log(error, "OTP KREIRANJE: ");
                        throw new Exception(error);
                    }
                    
                    string adresaOtpremanja = transportParams["ADRESA_OTPREMANJA"];
                    // Case-sensitive suffix test on the whole value. Values were trimmed on load,
                    // so trailing spaces pass but a trailing ';' fails; the value is then written
                    // verbatim.
                    if (!adresaOtpremanja.EndsWith("RS"))
                    {
                        string error = $"GREŠKA: ADRESA_OTPREMANJA u 'parametri/podaci_za_transport.txt' mora završavati sa 'RS'! Trenutna vrednost: '{adresaOtpremanja}'. Ispravite red na format: ADRESA_OTPREMANJA; ulica;;; grad; ptt; region; RS";
                        Log.Upis_u_log(error, "OTP KREIRANJE: ");
                        throw new Exception(error);
                    }
                    
                    writer.WriteLine("ADRESA OTPREMANJA; " + adresaOtpremanja);
                    writer.WriteLine();
                    
                    // ADRESA PRIJEMA (iz KUPAC linije)
                    writer.WriteLine("#ADRESA PRIJEMA; 1 ulica; 2 dodatni naziv ulice; 3 broj; 4 grad; 5 postanski broj; 6 region; 7 drzava");
                    // kupacLine already carries the JBKJS adjustment; only fields 3 to 5 are used
                    // here.
                    if (!string.IsNullOrWhiteSpace(kupacLine))
                    {
                        // Parsira KUPAC za adresu
                        var kupacParts = kupacLine.Split(new char[] { ';' });
                        // KUPAC holds street at 3, postal code at 4 and city at 5, while the
                        // output wants city before postal code; the city also fills the region
                        // slot.
                        string kupacUlica = kupacParts.Length > 3 ? kupacParts[3].Trim() : "";
                        string kupacGrad = kupacParts.Length > 5 ? kupacParts[5].Trim() : "";
                        string kupacPTT = kupacParts.Length > 4 ? kupacParts[4].Trim() : "";
                        
                        writer.WriteLine("ADRESA PRIJEMA; " + kupacUlica + ";;; " + kupacGrad + "; " + kupacPTT + "; " + kupacGrad + "; RS");
                    }
                    else
                    {
                        // Without a KUPAC line an empty address is written here, but the PRIMALAC
                        // block later throws, so this branch always ends in an exception.
                        writer.WriteLine("ADRESA PRIJEMA; ;;;;;;RS");
                    }
                    writer.WriteLine();
                    
                    // INSTRUKCIJE ISPORUKE
                    writer.WriteLine("#INSTRUKCIJE ISPORUKE; tekst;");
                    writer.WriteLine("INSTRUKCIJE ISPORUKE;");
                    writer.WriteLine();
                    
                    // KURIR (iz podaci_za_transport.txt)
                    writer.WriteLine("#KURIR; 1 ime; 2 prezime; 3 telefon; 4 email; 5 broj vozacke dozvole;");
                    string kurirIme = transportParams.ContainsKey("KURIR_IME") ? transportParams["KURIR_IME"] : "";
                    string kurirPrezime = transportParams.ContainsKey("KURIR_PREZIME") ? transportParams["KURIR_PREZIME"] : "";
                    string kurirTelefon = transportParams.ContainsKey("KURIR_TELEFON") ? transportParams["KURIR_TELEFON"] : "";
                    string kurirEmail = transportParams.ContainsKey("KURIR_EMAIL") ? transportParams["KURIR_EMAIL"] : "";
                    string kurirDozvola = transportParams.ContainsKey("KURIR_DOZVOLA") ? transportParams["KURIR_DOZVOLA"] : "";
                    // Missing courier keys become empty fields; the same five values are reused in
                    // KONTAKT PREVOZNIKA.
                    writer.WriteLine("KURIR; " + kurirIme + "; " + kurirPrezime + "; " + kurirTelefon + "; " + kurirEmail + "; " + kurirDozvola + ";");
                    writer.WriteLine();
                    
                    // NAPOMENA
                    writer.WriteLine("#NAPOMENA; tekst;");
                    writer.WriteLine("NAPOMENA;");
                    writer.WriteLine();
                    
                    // REFERENCA NA OTPREMNICU TRECE STRANE
                    writer.WriteLine("#REFERENCA NA OTPREMNICU TRECE STRANE; 1 tekst;");
                    writer.WriteLine("REFERENCA NA OTPREMNICU TRECE STRANE;;");
                    writer.WriteLine();
                    
                    // STVARNO I PLANIRANO VREME OTPREMANJA
                    writer.WriteLine("#STVARNO VREME OTPREMANJA; GGGG-MM-DD; SS:MM;");
                    // Actual and planned dispatch receive identical date and time.
                    writer.WriteLine("STVARNO VREME OTPREMANJA; " + datumOtpremanja + "; " + timeOtpremanja + ";");
                    writer.WriteLine();
                    
                    writer.WriteLine("#PLANIRANO VREME OTPREMANJA; GGGG-MM-DD; SS:MM;");
                    writer.WriteLine("PLANIRANO VREME OTPREMANJA; " + datumOtpremanja + "; " + timeOtpremanja + ";");
                    writer.WriteLine();
                    
                    // PLANIRANO VREME PRIJEMA
                    writer.WriteLine("#PLANIRANO VREME PRIJEMA; GGGG-MM-DD; SS:MM;");
                    writer.WriteLine("PLANIRANO VREME PRIJEMA; " + datumIsporuke + "; " + timeIsporuke + ";");
                    writer.WriteLine();
                    
                    // BRUTO TEZINA POSILJKE
                    writer.WriteLine("#BRUTO TEZINA POSILJKE; 1 jedinica mere GRM,KGM,LTN; 2 vrednost;");
                    // Defaults when the keys are missing: weight 10 and volume 1. The units KGM
                    // and MTQ are fixed, whatever value is supplied.
                    string bruto = transportParams.ContainsKey("BRUTO_TEZINA") ? transportParams["BRUTO_TEZINA"] : "10";
                    writer.WriteLine("BRUTO TEZINA POSILJKE;KGM;" + bruto + ";");
                    writer.WriteLine();
                    
                    // BRUTO ZAPREMINA POSILJKE (od podaci_za_transport.txt)
                    writer.WriteLine("#BRUTO ZAPREMINA POSILJKE; 1 jedinica mere LTR, MTQ; 2 vrednost;");
                    string zapremina = transportParams.ContainsKey("BRUTO_ZAPREMINA") ? transportParams["BRUTO_ZAPREMINA"] : "1";
                    writer.WriteLine("BRUTO ZAPREMINA POSILJKE;MTQ;" + zapremina + ";");
                    writer.WriteLine();
                    
                    // BROJ PAKETA
                    writer.WriteLine("#BROJ PAKETA; kolicina");
                    // Without BROJ_PAKETA the count equals the number of accepted article lines,
                    // e.g. three valid ARTIKAL lines give 3, and none gives 0.
                    string brojPaketa = transportParams.ContainsKey("BROJ_PAKETA") ? transportParams["BROJ_PAKETA"] : artikli.Count.ToString();
                    writer.WriteLine("BROJ PAKETA; " + brojPaketa + ";");
                    writer.WriteLine();
                    
                    // POSILJAOC - pošalji liniju kao što je iz TXT fajla
                    writer.WriteLine("#POSILJAOC; 1 interna oznaka; 2 naziv; 3 ulica; 4 ptt broj; 5 grad; 6 pib; 7 maticni broj; 8 drzava oznaka; 9 drzava naziv; 10 inter broj drzave; 11 dva slova drzave; 12 fiksno 9948; 13 email; 14 CRF-JBKJS;");
                    // The invoice's POSILJAOC line takes priority over the POSILJAOC transport
                    // parameter; creation fails only when both are absent.
                    if (!string.IsNullOrWhiteSpace(posiljaocLine))
                    {
                        writer.WriteLine(posiljaocLine);
                    }
                    else if (transportParams.ContainsKey("POSILJAOC"))
                    {
                        writer.WriteLine("POSILJAOC; " + transportParams["POSILJAOC"]);
                    }
                    else
                    {
                        string error = "GREŠKA: TXT faktura ne sadrži POSILJAOC red i 'parametri/podaci_za_transport.txt' ne sadrži POSILJAOC! Dodajte POSILJAOC red u TXT fakturu ili dodajte red u podaci_za_transport.txt: POSILJAOC; oznaka; naziv; ulica; ptt; grad; pib; maticni; SRB; Srbija; 381; RS; 9948; email; jbkjs";
                        Log.Upis_u_log(error, "OTP KREIRANJE: ");
                        throw new Exception(error);
                    }
                    writer.WriteLine();
                    
                    // KONTAKT POSILJAOCA (od podaci_za_transport.txt)
                    writer.WriteLine("#KONTAKT POSILJAOCA; 1 ime i prezime; 2 email; 3 telefon;");
                    // The default ';;' yields three empty contact fields after the tag.
                    string kontaktPosiljaoca = transportParams.ContainsKey("KONTAKT_POSILJAOCA") ? transportParams["KONTAKT_POSILJAOCA"] : ";;";
                    writer.WriteLine("KONTAKT POSILJAOCA; " + kontaktPosiljaoca);
                    writer.WriteLine();
                    
                    // PRIMALAC - pošalji liniju kao što je iz TXT fajla
                    writer.WriteLine("#PRIMALAC; 1 interna oznaka; 2 naziv; 3 ulica; 4 ptt broj; 5 grad; 6 pib; 7 maticni broj; 8 drzava oznaka; 9 drzava naziv; 10 inter broj drzave; 11 dva slova drzave; 12 fiksno 9948; 13 email; 14 CRF-JBKJS;");
                    if (!string.IsNullOrWhiteSpace(kupacLine))
                    {
                        // Replace renames every 'KUPAC;' occurrence in the line, not only the
                        // leading tag.
                        writer.WriteLine(kupacLine.Replace("KUPAC;", "PRIMALAC;"));
                    }
                    else
                    {
                        string error = "GREŠKA: TXT faktura ne sadrži KUPAC red (koji se koristi kao PRIMALAC)! TXT faktura mora sadržati red koji počinje sa 'KUPAC;' sa podacima o kupcu.";
                        Log.Upis_u_log(error, "OTP KREIRANJE: ");
                        throw new Exception(error);
                    }
                    writer.WriteLine();
                    
                    // KONTAKT PRIMAOCA (prazno po zahtevu - primalac se ručno unese na borderou)
                    writer.WriteLine("#KONTAKT PRIMAOCA; 1 ime i prezime; 2 email; 3 telefon;");
                    // Recipient contact is written blank for every note.
                    writer.WriteLine("KONTAKT PRIMAOCA;;; ;");
                    writer.WriteLine();
                    
                    // NACIN PREVOZA
                    writer.WriteLine("#NACIN PREVOZA; tekst;");
                    // Transport mode defaults to '1' when NACIN_PREVOZA is missing.
                    string nacinPrevoza = transportParams.ContainsKey("NACIN_PREVOZA") ? transportParams["NACIN_PREVOZA"] : "1";
                    writer.WriteLine("NACIN PREVOZA; " + nacinPrevoza + ";");
                    writer.WriteLine();
                    
                    // PREVOZNIK - pošalji liniju kao što je POSILJAOC
                    writer.WriteLine("#PREVOZNIK; 1 interna oznaka; 2 naziv; 3 ulica; 4 ptt broj; 5 grad; 6 pib; 7 maticni broj; 8 drzava oznaka; 9 drzava naziv; 10 inter broj drzave; 11 dva slova drzave; 12 fiksno 9948; 13 email; 14 CRF-JBKJS;");
                    if (!string.IsNullOrWhiteSpace(posiljaocLine))
                    {
                        // The carrier is the sender's line with the tag renamed, so the PREVOZNIK
                        // parameter is consulted only when the invoice lacks POSILJAOC. With a
                        // POSILJAOC parameter but no PREVOZNIK parameter, the sender block
                        // succeeds and this one throws.
                        writer.WriteLine(posiljaocLine.Replace("POSILJAOC;", "PREVOZNIK;"));
                    }
                    else if (transportParams.ContainsKey("PREVOZNIK"))
                    {
                        writer.WriteLine("PREVOZNIK; " + transportParams["PREVOZNIK"]);
                    }
                    else
                    {
                        string error = "GREŠKA: TXT faktura ne sadrži POSILJAOC red (koji se koristi kao PREVOZNIK) i 'parametri/podaci_za_transport.txt' ne sadrži PREVOZNIK! Dodajte POSILJAOC red u TXT fakturu ili dodajte red u podaci_za_transport.txt: PREVOZNIK; oznaka; naziv; ulica; ptt; grad; pib; maticni; SRB; Srbija; 381; RS; 9948; email; jbkjs";
                        Log.Upis_u_log(error, "OTP KREIRANJE: ");
                        throw new Exception(error);
                    }
                    writer.WriteLine();
                    
                    // KONTAKT PREVOZNIKA (treba da bude POPUNJEN - polje UNOS OBAVEZNO)
                    // Koristi vozačku dozvolu i informacije kurira
                    writer.WriteLine("#KONTAKT PREVOZNIKA; 1 ime i prezime; 2 email; 3 telefon; 4 broj vozacke dozvole;");
                    // First and last name are joined by one space, so both missing gives a single
                    // space in field 1. Email comes before phone here, the reverse of the KURIR
                    // block.
                    writer.WriteLine("KONTAKT PREVOZNIKA; " + kurirIme + " " + kurirPrezime + "; " + kurirEmail + "; " + kurirTelefon + "; " + kurirDozvola + ";");
                    writer.WriteLine();

                    // VOZILO
                    writer.WriteLine("#VOZILO; 1 registracija; 2 lokacija otpremanja; 3 lokacija istovara;");
                    // Missing vehicle keys become empty fields; unlike most records, VOZILO is
                    // written without a trailing ';'.
                    string vozilo = transportParams.ContainsKey("REGISTRACIJA") ? transportParams["REGISTRACIJA"] : "";
                    string lokacijaOtpremanja = transportParams.ContainsKey("LOKACIJA_OTPREMANJA") ? transportParams["LOKACIJA_OTPREMANJA"] : "";
                    string lokacijaIstovara = transportParams.ContainsKey("LOKACIJA_ISTOVARA") ? transportParams["LOKACIJA_ISTOVARA"] : "";
                    writer.WriteLine("VOZILO; " + vozilo + "; " + lokacijaOtpremanja + "; " + lokacijaIstovara);
                    writer.WriteLine();

                    // ARTIKAL - Uključi sve artikle iz TXT fajla
                    writer.WriteLine("#ARTIKAL; 1 RB; 2 PRODAJNA SIFRA ARTIKLA; 3 KOLICINA; 4 JM; 5 NAZIV; 6 KATEGORIJA AKCIZE; 7 TIP PAKOVANJA; 8 SIFRA BRANDA DUVANSKOG PROIZVODA; 9 BARKOD; 10 DODATNO");
                    writer.WriteLine("#AKCIZNA ROBA: Kategorija akcize (kolona 6) moze biti: DUVAN, KAFA, ALKOHOL, NAFTA, NIKOTIN");
                    writer.WriteLine("#  - DUVAN: TIP_PAKOVANJA (kolona 7) = PAKLICA, BOKS, MASTERKEJS, PALETA; SIFRA_ROBNE_MARKE (kolona 8)");
                    writer.WriteLine("#  - KAFA: GRAMAZA (kolona 7) = decimalna vrednost");
                    writer.WriteLine("#  - ALKOHOL: LITRAZA (kolona 7) = decimalna vrednost");
                    writer.WriteLine("#  - NAFTA: GUSTINA (kolona 7) = decimalna vrednost");
                    writer.WriteLine("#  - NIKOTIN: TIP_PAKOVANJA (kolona 7) = tekstualni opis");
                    
                    // Buffered lines go out in the order their ARTIKAL lines appeared in the
                    // invoice.
                    foreach (var artikal in artikli)
                    {
                        writer.WriteLine(artikal);
                    }
                    writer.WriteLine();
                    
                    // Fixed closing records; KRAJ is the last line of every file that is created
                    // without error.
                    writer.WriteLine("PDF1;;PDF1");
                    writer.WriteLine();
                    writer.WriteLine("KRAJ");
                }
                
                Log.Upis_u_log($"OTP fajl uspešno kreiran: {otpFilePath}", "OTP KREIRANJE: ");
            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace; the bare throw rethrows the
                // original exception with its stack intact.
                Log.Upis_u_log($"Greška pri kreiranju OTP fajla: {ex.Message}", "OTP KREIRANJE: ");
                throw;
            }
        }
    }
    
    // Klasa za čuvanje mapiranja akcizne robe
    internal class AkciznoMapiranje
    {
        /// <summary>
        /// Stored uppercased by the loader and matched as a substring of the uppercased article
        /// name.
        /// </summary>
        public string NazivPattern { get; set; }
        public string KategorijaAkcize { get; set; }
        /// <summary>
        /// Written unchanged into field 7 of the output article line.
        /// </summary>
        public string PakovanjeParametar { get; set; }
        /// <summary>
        /// Empty string when the mapping line has only three fields; written into field 8 of the
        /// output article line.
        /// </summary>
        public string SifraBranda { get; set; }
    }
}
