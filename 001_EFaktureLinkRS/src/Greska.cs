/*
 * Exception type whose text is held in PorukaGreske; the base Exception message is left at its
 * default.
 */
using System;

namespace EFaktureLinkRS
{
    class Greska:Exception
    {
        string porukaGreske = "";
        public Greska(string s)
        {
            porukaGreske = s;
        }

        public string PorukaGreske { get => porukaGreske; set => porukaGreske = value; }
    }
}
