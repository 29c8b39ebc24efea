/*
 * Handles ID-based CAEX references stored in an element's attribute. It reads the referenced ID
 * and name and rewrites the attribute value when an ID, attribute path or interface name changes.
 * Internal links in CAEX 2.15 and attribute references are parsed through CAEXPathBuilder; other
 * cases use the base reference. Each update method returns false only when it cleared the value
 * because the new text was blank, and true otherwise.
 */
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Xml.Extensions;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Valberio.Engine.Services.Lookup
{
    internal class IDReference : CAEXNodeReference
    {
        public IDReference(XElement element, string referenceAttributeName) : base(element, referenceAttributeName)
        {
        }

        public bool IsAttribute => Element.IsAttribute();
        internal bool IsInterfaceMirror
        {
            get
            {
                return Element.IsExternalInterface() && ReferenceAttributeName == "RefBaseClassPath";
            }

        }
        internal bool IsInternalElementMirror
        {
            get
            {
                return Element.IsInternalElement() && ReferenceAttributeName == "RefBaseSystemUnitPath";
            }
        }
        internal bool IsInternalLinkReference => Element.IsInternalLink();
        internal bool LinkReferenceHasInterface(string name) => 
            CAEXPathBuilder.ExternalInterfaceNameInInternalLinkReference(ReferenceAttributeValue,out var _) == name;


        /// <summary>
        /// Leaves the value unchanged unless the referenced element already carries newID and oldID
        /// is set. An empty value then becomes newID; otherwise each occurrence of oldID is
        /// replaced, so "x1/P" with old "x1" and new "y2" becomes "y2/P".
        /// </summary>
        internal override bool Update(XElement referencedElement,string oldID, string newID)
        {
            // A blank new ID clears the reference and reports false.
            if(string.IsNullOrWhiteSpace(newID))
            {
                SetValue(referencedElement, null);
                return false;
            }
            if (referencedElement.CAEXIDOfElement() == newID && oldID != null)
            {
                if (string.IsNullOrEmpty(ReferenceAttributeValue))
                    SetValue(referencedElement, newID);
                else
                    SetValue(referencedElement, ReferenceAttributeValue.Replace(oldID, newID));
            }
            return true;
        }
        internal override string ReferenceID
        {
            get
            {
                // Only CAEX 2.15 internal links are parsed for the ID here; links in other schemas
                // fall through to the attribute check and then the base.
                if (IsInternalLinkReference && Element.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15)
                {
                    return CAEXPathBuilder.InternalElementIDInInternalLinkReference(ReferenceAttributeValue, out var _);
                }
                else if (IsAttribute)
                    return CAEXPathBuilder.InstanceIDInAttributeReference(ReferenceAttributeValue, Element.CaexDocument(), out _);
                else
                    return base.ReferenceID;
            }
        }
        internal override string ReferenceName
        {
            get
            {
                if (IsInternalLinkReference && Element.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15)
                    return CAEXPathBuilder.ExternalInterfaceNameInInternalLinkReference(ReferenceAttributeValue, out _);
                else if (IsAttribute)
                    return CAEXPathBuilder.AttributePathInAttributeReference(ReferenceAttributeValue, Element.CaexDocument(), out _).LastOrDefault();
                else
                    return base.ReferenceName;
            }
        }
        internal bool UpdateAttributeReference(XElement referencedElement, string? oldPath, string? newPath)
        {
            // References that are not attribute references are left alone and report true.
            if (!IsAttribute)
                return true;

            if(oldPath != null)
            {
                // Matches the path itself or a path below it, so references to attributes nested
                // below the renamed path are rewritten too, and a sibling whose name only begins
                // with the same characters is not.
                if (ReferenceAttributeValue == oldPath || ReferenceAttributeValue.StartsWith(oldPath + "/"))
                {
                    if (string.IsNullOrWhiteSpace(newPath))
                    {
                        SetValue(referencedElement, null);
                        return false;
                    }
                    // For oldPath "A/B" and newPath "A/C", the value "A/B/x" becomes "A/C/x".
                    SetValue(referencedElement, ReferenceAttributeValue.Replace(oldPath,newPath));
                }
            }
            return true;
        }
        internal bool UpdateInternalLinkReference(XElement xElement, string? oldName, string? newName)
        {
            if (!IsInternalLinkReference)
                return true;

            // Acts only when the interface name parsed from the link equals oldName.
            if (LinkReferenceHasInterface(oldName))
            {
                if (string.IsNullOrWhiteSpace(newName))
                {
                    SetValue(xElement, null);
                    return false;
                }
                // Only the interface name after the ID part is replaced; the ID part may hold the
                // same text.
                if (!string.IsNullOrEmpty(oldName))
                {
                    // Cuts oldName.Length characters from the end, so it relies on the value
                    // ending with oldName; the value "id:Out" with old "Out" and new "In" yields
                    // "id:In".
                    SetValue(xElement, ReferenceAttributeValue[..^oldName.Length] + newName);
                }
            }
            return true;
        }
    }
}
