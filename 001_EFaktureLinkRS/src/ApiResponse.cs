/*
 * Maps the licensing reply's JSON keys onto string properties through Newtonsoft.Json attributes,
 * so every field, dates and flags included, arrives as raw text for callers to parse.
 */
using Newtonsoft.Json;

namespace EFaktureLinkRS
{
    class ApiResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("pib")]
        public string Pib { get; set; }

        [JsonProperty("pecat_vremena")]
        public string PecatVremena { get; set; }

        [JsonProperty("licenca")]
        public string Licenca { get; set; }

        [JsonProperty("datum_licence")]
        public string DatumLicence { get; set; }

        /// <summary>
        /// Held as a string rather than a bool, so whatever text the service sends is kept as is.
        /// </summary>
        [JsonProperty("sinhronizacija")]
        public string Sinhronizacija { get; set; }

        [JsonProperty("datum_licence_sync")]
        public string DatumLicenceSync { get; set; }
    }
}
