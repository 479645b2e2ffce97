/*
 * Carries one tax breakdown line as text. It holds the invoice's tax, net and gross amounts, the
 * same three for advances and the same three for the difference, next to rate, category, basis and
 * decision number. Nothing is computed: the difference values are stored as passed, not derived
 * from the others.
 */
using System;

namespace EFaktureLinkRS
{
    class Porez
    {
        public Porez()
        { }
        /// <summary>
        /// Values are stored unchanged; the default constructor instead leaves every property null.
        /// </summary>
        public Porez(string stopa, string porezRacuna, string kategorija, string osnov,
             string brojOdluke, string netoRacuna, string brutoRacuna,
             string porezAvansa, string netoAvansa, string brutoAvansa,
             string porezRazlika, string netoRazlika, string brutoRazlika)
        {
            Stopa = stopa;
            PorezRacuna = porezRacuna;
            Kategorija = kategorija;
            Osnov = osnov;
            BrojOdluke = brojOdluke;
            NetoRacuna = netoRacuna;
            BrutoRacuna = brutoRacuna;
            PorezAvansa = porezAvansa;
            NetoAvansa = netoAvansa;
            BrutoAvansa = brutoAvansa;
            PorezRazlika = porezRazlika;
            NetoRazlika = netoRazlika;
            BrutoRazlika = brutoRazlika;
        }
        /// <summary>
        /// The trailing numbers give each property's position in the constructor's parameter list.
        /// </summary>
        public String Stopa { get; set; }           //1
        public String PorezRacuna { get; set; }     //2
        public String Kategorija { get; set; }      //3
        public String Osnov { get; set; }           //4
        public String BrojOdluke { get; set; }      //5

        public String NetoRacuna { get; set; }      //6    
        public String BrutoRacuna { get; set; }     //7
        public String PorezAvansa { get; set; }     //8
        public String NetoAvansa { get; set; }      //9
        public String BrutoAvansa { get; set; }     //10
        public String PorezRazlika { get; set; }    //11
        public String NetoRazlika { get; set; }     //12
        public String BrutoRazlika { get; set; }    //13           
    }
}
