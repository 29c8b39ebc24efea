/*
 * Wraps an XML element together with the name of the attribute that holds its reference, so the
 * reference can be read and written through one object. If the name is empty or "Value", the
 * element's own text is the reference; otherwise the named attribute is.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Services.Interfaces;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.Services
{
    public class CAEXReference : ICAEXReference
	{
		public CAEXReference(XElement element, string referenceAttributeName)
		{
			Element = element;
			ReferenceAttributeName = referenceAttributeName;
		}

		public CAEXBasicObject CaexObject => Element.CreateCAEXWrapper() as CAEXBasicObject;

		public XElement Element { get; }

		public string ReferenceAttributeName { get; }

		public string ReferenceAttributeValue
		{
			get
			{
				// A missing named attribute gives null, not an empty string.
				return string.IsNullOrEmpty(ReferenceAttributeName) || ReferenceAttributeName == "Value"
					? Element.Value
					: Element.Attribute(ReferenceAttributeName)?.Value;
			}
		}

		public virtual void SetValue([AllowNull]string value)
		{
			if (Element == null)
			{
				return;
			}


			// An empty name stands for the element value, as in the getter.
			if (string.IsNullOrEmpty(ReferenceAttributeName) || Element.Attribute(ReferenceAttributeName) == null)
			{
				if (string.IsNullOrEmpty(ReferenceAttributeName) || ReferenceAttributeName == "Value")
				{
					// The write goes through the parent by element name, so it needs
					// Element.Parent to be set. A null value is stored as an empty string.
					Element.Parent.SetStringValue(Element.Name, value ?? "");
				}
				else
				{
					CaexObject?.SetXAttributeValue(ReferenceAttributeName, value);

				}
			}
			else
			{
				CaexObject?.SetXAttributeValue(ReferenceAttributeName, value);
			}
		}
	}
}
