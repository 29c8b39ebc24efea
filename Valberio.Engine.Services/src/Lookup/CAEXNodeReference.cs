/*
 * A reference held in an attribute of a CAEX element; Update writes the new value and reports
 * success, and subclasses may override it to refuse an update.
 */
using System;
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Xml.Extensions;
using static Valberio.Engine.Services.LookupService;

namespace Valberio.Engine.Services.Lookup
{
    internal class CAEXNodeReference : CAEXReference
    {
        public CAEXNodeReference(XElement element, string referenceAttributeName)
        :base(element, referenceAttributeName)
        {
        }

        /// <summary>
        /// The XAttribute named ReferenceAttributeName, or null if the element or the attribute is
        /// absent.
        /// </summary>
        internal XObject Attribute => this.Element?.Attribute(this.ReferenceAttributeName);
        
        internal virtual bool Update(XElement referencedElement, string oldValue, string newValue)
        {
            SetValue(referencedElement, newValue);
            return true;
        }

        internal virtual string ReferenceID => this.ReferenceAttributeValue;
        internal virtual string ReferenceName => this.ReferenceAttributeValue;

        /// <summary>
        /// Does nothing, not even the write, when auto update is disabled. A "Value" attribute
        /// pointing at a non-attribute element is reported against that element's parent.
        /// </summary>
        internal void SetValue(XElement referencedElement, string value)
        {
            if (LookUpService.IsAutoUpdateEnabled)
            {
                var oldValue = this.ReferenceAttributeValue;
                this.SetValue(value);
                if (referencedElement != null)
                {
                    if (ReferenceAttributeName == "Value" && referencedElement.IsAttribute() == false)
                        referencedElement = referencedElement.Parent;
                    LookUpService.OnReferenceUpdate(referencedElement, this, oldValue, value);
                }
            }

        }
    }
}
