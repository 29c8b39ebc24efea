/*
 * Turns enum values into display text. Converting to string returns the first DescriptionAttribute
 * text on the value's field when it is not empty, and the value's name otherwise. Any other target
 * type goes to the base EnumConverter.
 */
using System;
using System.ComponentModel;

namespace Valberio.Engine.Resources
{
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type) : base(type)
        {
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    var fi = value.GetType().GetField(value.ToString());
                    // No field matches a value outside the declared names, such as an undefined 42
                    // or a combined flags value, so these fall through to an empty string, as null
                    // does.
                    if (fi != null)
                    {
                        var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                        return ((attributes.Length > 0) && (!string.IsNullOrEmpty(attributes[0].Description))) ? attributes[0].Description : value.ToString();
                    }
                }

                return string.Empty;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
