namespace EFaktureLinkRS.Models
{
    /// <summary>
    /// Kontakt strane otpremnice, kako ga drze KONTAKT linije OTP fajla: ime, email i telefon.
    /// </summary>
    public class Contact
    {
        public string Name { get; set; }
        public string ElectronicMail { get; set; }
        public string Telephone { get; set; }
    }
}
