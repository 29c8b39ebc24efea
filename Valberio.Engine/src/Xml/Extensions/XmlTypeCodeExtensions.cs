using System.Xml.Schema;

namespace Valberio.Engine.Xml.Extensions
{
    /// <summary>
    /// Default values of the XML schema built-in types, used when the schema manager creates a
    /// required attribute or a simple-typed element without a schema default.
    /// </summary>
    public static class XmlTypeCodeExtensions
    {
        /// <summary>
        /// The default value of the type as its XML text; an attribute writes it exactly as it
        /// would write the typed value (false, 0, 0001-01-01T00:00:00, PT0S, ...).
        /// </summary>
        public static object DefaultDecodedValue(this XmlTypeCode typeCode) => typeCode.DefaultEncodedValue();

        /// <summary>
        /// A default value valid for the type: "" for strings and other text types, 0 for numbers
        /// (1 / -1 for positive / negative integers), false for boolean, the minimal date and time
        /// for the date and time types and a zero duration.
        /// </summary>
        public static string DefaultEncodedValue(this XmlTypeCode typeCode)
        {
            switch (typeCode)
            {
                case XmlTypeCode.Boolean: return "false";
                case XmlTypeCode.Decimal:
                case XmlTypeCode.Integer:
                case XmlTypeCode.NonNegativeInteger:
                case XmlTypeCode.NonPositiveInteger:
                case XmlTypeCode.Long:
                case XmlTypeCode.Int:
                case XmlTypeCode.Short:
                case XmlTypeCode.Byte:
                case XmlTypeCode.UnsignedLong:
                case XmlTypeCode.UnsignedInt:
                case XmlTypeCode.UnsignedShort:
                case XmlTypeCode.UnsignedByte:
                case XmlTypeCode.Double:
                case XmlTypeCode.Float: return "0";
                case XmlTypeCode.PositiveInteger: return "1";
                case XmlTypeCode.NegativeInteger: return "-1";
                case XmlTypeCode.DateTime: return "0001-01-01T00:00:00";
                case XmlTypeCode.Date: return "0001-01-01";
                case XmlTypeCode.Time: return "00:00:00";
                case XmlTypeCode.GYearMonth: return "0001-01";
                case XmlTypeCode.GYear: return "0001";
                case XmlTypeCode.GMonthDay: return "--01-01";
                case XmlTypeCode.GDay: return "---01";
                case XmlTypeCode.GMonth: return "--01";
                case XmlTypeCode.Duration:
                case XmlTypeCode.DayTimeDuration: return "PT0S";
                case XmlTypeCode.YearMonthDuration: return "P0M";
                default: return string.Empty;
            }
        }
    }
}
