/*
 * Holds one advance payment as text: its document ID, date, gross, net and tax amounts, tax rate,
 * category and basis, all stored as given by the full constructor.
 */
using System;


namespace EFaktureLinkRS
{
    class Avans
    {
        public Avans()
        { }
        public Avans(string documentID, string datum, string brutoIznos, string poreskaStopa, string iznosPoreza,
         string netoIznos, string poreskaKategorija, string porezOsnov)
        {

            DocumentID = documentID;
            Datum = datum;
            BrutoIznos = brutoIznos;
            PoreskaStopa = poreskaStopa;
            IznosPoreza = iznosPoreza;
            NetoIznos = netoIznos;
            PoreskaKategorija = poreskaKategorija;
            PorezOsnov = porezOsnov;


        }
        public String DocumentID { get; set; }
        public String Datum { get; set; }
        public String BrutoIznos { get; set; }
        public String PoreskaStopa { get; set; }
        public String IznosPoreza { get; set; }
        public String NetoIznos { get; set; }
        public String PoreskaKategorija { get; set; }
        public String PorezOsnov { get; set; }
        /// <summary>
        /// These overrides only call the base versions, so two instances are equal only when they
        /// are the same object, and ToString returns the type name.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public override string ToString()
        {
            return base.ToString();
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

}
