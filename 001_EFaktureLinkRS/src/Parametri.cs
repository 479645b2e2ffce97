/*
 * Holds a set of settings as one object, with value equality over a chosen subset of them. The
 * constructor rejects null for six of the string settings and copies the flags and the
 * article-name length as given. Equals and GetHashCode ignore Barkod, VatPeriod, KatOznaka,
 * BrojDanaZaSinhronizacijuOdlaznih, LicencaBool and DuzinaNazivaArtikla. Instances that differ
 * only in those therefore compare equal.
 */
using System;
using System.Collections.Generic;

namespace EFaktureLinkRS
{
    // Parametri value of parameters to be stored in config file
    class Parametri
    {
        public Parametri(string apiKey, string pIB, string brojDanaZaSinhronizaciju, string licencaDo,
            string okruzenje, bool barkod, string vatPeriod, bool katOznaka, bool licObavestenje, string brojDanaZaSinhronizacijuOdlaznih, bool licBool, int duzinaNazivaArtikla)
        {
            // Each null check names its parameter, so the exception shows which setting was
            // missing.
            ApiKey = apiKey ?? throw new ArgumentNullException("apiKey");
            PIB = pIB ?? throw new ArgumentNullException("pIB");
            BrojDanaZaSinhronizaciju = brojDanaZaSinhronizaciju ?? throw new ArgumentNullException("brojDanaZaSinhronizaciju");
            BrojDanaZaSinhronizacijuOdlaznih = brojDanaZaSinhronizacijuOdlaznih ?? throw new ArgumentNullException("brojDanaZaSinhronizacijuOdlaznih");
            LicencaDo = licencaDo ?? throw new ArgumentNullException("licencaDo");
            Okruzenje = okruzenje ?? throw new ArgumentNullException("okruzenje");
            Barkod = barkod;
            VatPeriod = (vatPeriod.Length > 0) ? vatPeriod : "";
            KatOznaka = katOznaka;
            LicObavestenje = licObavestenje & licObavestenje;
            LicencaBool = licBool;
            DuzinaNazivaArtikla = duzinaNazivaArtikla;
        }
        /// <summary>
        /// Returns the base result, which is the type's full name rather than any setting value.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }
        /// <summary>
        /// Compares six members with string ==, which is ordinal and treats two nulls as equal;
        /// LicObavestenje takes part here but not in the hash.
        /// </summary>
        public override bool Equals(object obj)
        {
            var value = obj as Parametri;
            return value != null &&
            this.ApiKey == value.ApiKey &&
            this.PIB == value.PIB &&
            this.BrojDanaZaSinhronizaciju == value.BrojDanaZaSinhronizaciju &&
            this.LicencaDo == value.LicencaDo &&
            this.Okruzenje == value.Okruzenje &&
            this.LicObavestenje == value.LicObavestenje;
        }

        /// <summary>
        /// Multiply-and-add hash over five of the six members that Equals compares, so equal
        /// objects always get equal hashes. Null strings hash as 0, and overflow wraps in the
        /// default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -1508762748;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ApiKey);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(PIB);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(BrojDanaZaSinhronizaciju);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(LicencaDo);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Okruzenje);
            return hashCode;
        }

        public string ApiKey { get; set; }
        public string PIB { get; set; }
        public string BrojDanaZaSinhronizaciju { get; set; }
        public string BrojDanaZaSinhronizacijuOdlaznih { get; set; }
        public string LicencaDo { get; set; }
        public string Okruzenje { get; set; } //PROD / TEST
        public bool Barkod { get; set; }
        public string VatPeriod { get; set; }
        public bool KatOznaka { get; set; }
        public bool LicObavestenje { get; set; }
        public bool LicencaBool { get; set; }
        public int DuzinaNazivaArtikla { get; set; }
    }
}
