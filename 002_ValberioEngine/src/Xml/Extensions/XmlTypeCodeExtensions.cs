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
        /// A default CLR value of the type: "" for strings and other text types, 0 for numbers
        /// (1 / -1 for positive / negative integers), false for boolean, DateTime for dateTime and
        /// TimeSpan for duration. Date and time parts (date, time, gYear, …) give their XML text,
        /// because an XAttribute would write a DateTime as a full dateTime.
        /// </summary>
        public static object DefaultDecodedValue(this XmlTypeCode typeCode)
        {
            switch (typeCode)
            {
                case XmlTypeCode.Boolean: return false;
                case XmlTypeCode.Decimal:
                case XmlTypeCode.Integer:
                case XmlTypeCode.NonNegativeInteger:
                case XmlTypeCode.NonPositiveInteger: return 0m;
                case XmlTypeCode.PositiveInteger: return 1m;
                case XmlTypeCode.NegativeInteger: return -1m;
                case XmlTypeCode.Long: return 0L;
                case XmlTypeCode.Int: return 0;
                case XmlTypeCode.Short: return (short)0;
                case XmlTypeCode.Byte: return (sbyte)0;
                case XmlTypeCode.UnsignedLong: return 0UL;
                case XmlTypeCode.UnsignedInt: return 0U;
                case XmlTypeCode.UnsignedShort: return (ushort)0;
                case XmlTypeCode.UnsignedByte: return (byte)0;
                case XmlTypeCode.Double: return 0d;
                case XmlTypeCode.Float: return 0f;
                case XmlTypeCode.DateTime: return default(DateTime);
                case XmlTypeCode.Duration:
                case XmlTypeCode.DayTimeDuration: return TimeSpan.Zero;
                default: return typeCode.DefaultEncodedValue();
            }
        }

        /// <summary>
        /// The XML text of <see cref="DefaultDecodedValue"/>, valid for the type.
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
