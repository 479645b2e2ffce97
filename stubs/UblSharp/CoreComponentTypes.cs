/*
 * Stand-in for the UblSharp package (not served by the registry here): the date and time values of
 * UBL 2.1 documents, written as xs:date (yyyy-MM-dd) and xs:time (HH:mm:ss) text.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace UblSharp.CoreComponentTypes
{
    public class DateType
    {
        [XmlIgnore] public DateTime Value { get; set; }

        [XmlText]
        public string Text
        {
            get => Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            set => Value = DateTime.ParseExact(value.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static implicit operator DateType(string value) => value == null ? null : new DateType { Text = value };
        public override string ToString() => Text;
    }

    public class TimeType
    {
        [XmlText] public string Value { get; set; }

        public static implicit operator TimeType(string value) => value == null ? null : new TimeType { Value = value };
        public override string ToString() => Value;
    }
}
