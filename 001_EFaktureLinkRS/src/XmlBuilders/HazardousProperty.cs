/*
 * Holds one extra hazardous-goods property as a name, a value and a comment, all text.
 * OtpremnicaTXT keeps a list of these.
 */
namespace EFaktureLinkRS.XmlBuilders
{
    /// <summary>
    /// Predstavlja npr. <cac:AdditionalHazardousProperty>
    /// </summary>
    public class HazardousProperty
    {
        public string Name { get; set; }    // npr. "Internal code"
        public string Value { get; set; }   // npr. "3737"
        public string Comment { get; set; }
    }
}
