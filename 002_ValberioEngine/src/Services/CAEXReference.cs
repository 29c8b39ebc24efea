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


			if (Element.Attribute(ReferenceAttributeName) == null)
			{
				if (ReferenceAttributeName == "Value")
				{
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
