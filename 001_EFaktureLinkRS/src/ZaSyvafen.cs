/*
 * Holds one record of 21 string values about a card, its holder and a delivery address, plus a
 * helper that replaces a fixed set of Serbian Latin and Cyrillic letters and two punctuation marks
 * with ASCII characters. Values enter either through the full constructor or one by one through
 * the properties, and nothing is validated, so any field may be null or empty.
 * zamenaNepozeljnihZnakova works only on the string passed to it and neither reads nor changes the
 * record's fields. ToString gives the type name, not the field contents.
 */
using System;
using System.CodeDom;


namespace EFaktureLinkRS
{
    class ZaSyvafen
    {

        /// <summary>
        /// Leaves every field null, so a property read before it is set returns null.
        /// </summary>
        public ZaSyvafen()
        {
        }


        /// <summary>
        /// Arguments are stored in the listed order with no checks or trimming, so swapping two
        /// arguments at a call site compiles but silently fills the wrong fields.
        /// </summary>
        public ZaSyvafen(string cardNumber, string cardNumber12, string product, string pin, string clientNumber, string title, string firstName, string lastName, string embosCompanyName, string city, string area, string pak, string zipCode, string country, string addressLine1, string addressLine2, string addressLine3, string addressLine4, string deliveryBranchCode, string cardID, string sve)
        {
            this.cardNumber = cardNumber;
            this.cardNumber12 = cardNumber12;
            this.product = product;
            this.pin = pin;
            this.clientNumber = clientNumber;
            this.title = title;
            this.firstName = firstName;
            this.lastName = lastName;
            this.embosCompanyName = embosCompanyName;
            this.city = city;
            this.area = area;
            this.pak = pak;
            this.zipCode = zipCode;
            this.country = country;
            this.addressLine1 = addressLine1;
            this.addressLine2 = addressLine2;
            this.addressLine3 = addressLine3;
            this.addressLine4 = addressLine4;
            this.deliveryBranchCode = deliveryBranchCode;
            this.cardID = cardID;
            this.sve = sve;

        }

        /// <summary>
        /// Backing store for the properties below; each property reads and writes exactly one of
        /// these fields with no conversion.
        /// </summary>
        private string cardNumber, cardNumber12, product, pin, clientNumber, title, firstName,
        lastName, embosCompanyName, city, area, pak, zipCode, country, addressLine1, addressLine2,
        addressLine3, addressLine4, deliveryBranchCode, cardID, sve;

        /// <summary>
        /// Plain get/set pair; every property below follows the same pattern, so adding a value
        /// means adding a field here, a constructor parameter and a property.
        /// </summary>
        public string CardNumber
        {
            get
            {
                return cardNumber;
            }

            set
            {
                cardNumber = value;
            }
        }

        public string CardNumber12
        {
            get
            {
                return cardNumber12;
            }

            set
            {
                cardNumber12 = value;
            }
        }

        public string Product
        {
            get
            {
                return product;
            }

            set
            {
                product = value;
            }
        }

        public string Pin
        {
            get
            {
                return pin;
            }

            set
            {
                pin = value;
            }
        }

        public string ClientNumber
        {
            get
            {
                return clientNumber;
            }

            set
            {
                clientNumber = value;
            }
        }

        public string Title
        {
            get
            {
                return title;
            }

            set
            {
                title = value;
            }
        }

        public string FirstName
        {
            get
            {
                return firstName;
            }

            set
            {
                firstName = value;
            }
        }

        public string LastName
        {
            get
            {
                return lastName;
            }

            set
            {
                lastName = value;
            }
        }

        public string EmbosCompanyName
        {
            get
            {
                return embosCompanyName;
            }

            set
            {
                embosCompanyName = value;
            }
        }

        public string City
        {
            get
            {
                return city;
            }

            set
            {
                city = value;
            }
        }

        public string Area
        {
            get
            {
                return area;
            }

            set
            {
                area = value;
            }
        }

        public string Pak
        {
            get
            {
                return pak;
            }

            set
            {
                pak = value;
            }
        }

        public string ZipCode
        {
            get
            {
                return zipCode;
            }

            set
            {
                zipCode = value;
            }
        }

        public string Country
        {
            get
            {
                return country;
            }

            set
            {
                country = value;
            }
        }

        public string AddressLine1
        {
            get
            {
                return addressLine1;
            }

            set
            {
                addressLine1 = value;
            }
        }

        public string AddressLine2
        {
            get
            {
                return addressLine2;
            }

            set
            {
                addressLine2 = value;
            }
        }

        public string AddressLine3
        {
            get
            {
                return addressLine3;
            }

            set
            {
                addressLine3 = value;
            }
        }

        public string AddressLine4
        {
            get
            {
                return addressLine4;
            }

            set
            {
                addressLine4 = value;
            }
        }

        public string DeliveryBranchCode
        {
            get
            {
                return deliveryBranchCode;
            }

            set
            {
                deliveryBranchCode = value;
            }
        }

        public string CardID
        {
            get
            {
                return cardID;
            }

            set
            {
                cardID = value;
            }
        }

        public string Sve
        {
            get
            {
                return sve;
            }

            set
            {
                sve = value;
            }
        }

        /// <summary>
        /// Returns a new string and leaves the record untouched, so callers must assign the result
        /// themselves. A null argument throws NullReferenceException at the first Replace.
        /// </summary>
        public string zamenaNepozeljnihZnakova(string zaZamenu)
        {
            string izlaz = zaZamenu;
            // zamena problematicnih karaktera karaktera
            izlaz = izlaz.Replace("&", "_");
            izlaz = izlaz.Replace(",", "_");
            // Each mapping turns one character into one or two ASCII characters, and no output
            // character is matched by any later Replace, so the order of these calls does not
            // change the result and the string never gets shorter.
            izlaz = izlaz.Replace("Š", "S");
            izlaz = izlaz.Replace("š", "s");
            izlaz = izlaz.Replace("Ž", "Z");
            izlaz = izlaz.Replace("ž", "z");
            izlaz = izlaz.Replace("Ć", "C");
            izlaz = izlaz.Replace("ć", "c");
            izlaz = izlaz.Replace("Æ", "C");
            izlaz = izlaz.Replace("Č", "C");
            izlaz = izlaz.Replace("È", "C");
            izlaz = izlaz.Replace("č", "c");
            // Two-letter results here and in the Cyrillic block add one character to the output
            // per occurrence.
            izlaz = izlaz.Replace("Đ", "DJ");
            izlaz = izlaz.Replace("đ", "dj");

            // Only the listed Cyrillic letters are replaced; others, such as Cyrillic а or е, pass
            // through unchanged.
            izlaz = izlaz.Replace("ж", "z");
            izlaz = izlaz.Replace("Ж", "Z");
            izlaz = izlaz.Replace("ш", "s");
            izlaz = izlaz.Replace("Ш", "S");
            izlaz = izlaz.Replace("ђ", "dj");
            izlaz = izlaz.Replace("Ђ", "DJ");
            izlaz = izlaz.Replace("ћ", "c");
            izlaz = izlaz.Replace("Ћ", "C");
            izlaz = izlaz.Replace("ч", "c");
            izlaz = izlaz.Replace("Ч", "C");
            izlaz = izlaz.Replace("Љ", "LJ");
            izlaz = izlaz.Replace("љ", "lj");
            izlaz = izlaz.Replace("њ", "nj");
            izlaz = izlaz.Replace("Њ", "NJ");
            izlaz = izlaz.Replace("џ", "dz");
            izlaz = izlaz.Replace("Џ", "DZ");


            // The kept length is the larger of the input length and the output length without
            // trailing whitespace. Example: "Đa" (2 characters) becomes "DJa" (3), which trims to
            // 3, so all 3 are kept. "Đ" followed by two spaces (3 characters) becomes "DJ" plus
            // two spaces (4), which trims to 2; the larger value is 3, so one trailing space is
            // dropped. With no expansion the output has the input length and is returned whole.
            // The kept length never exceeds the output length, so Substring cannot throw.
            izlaz = izlaz.Substring(0, Math.Max(zaZamenu.Length, izlaz.TrimEnd().Length)); // keeps the width, drops only trailing padding
            return izlaz;
        }


        /// <summary>
        /// Defers to object.ToString, which returns the full type name rather than field values;
        /// code that logs or displays a record must read the properties.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }
    }
}
