using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Commands;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Services;

namespace Valberio.Engine.Xml.Extensions
{
    public static class XmlOperation
    {
        /// <summary>
        /// Creates and returns the wrapper for the specified XElement.
        /// </summary>
        /// <returns>The created wrapper or null if it does not exist.</returns>
        public static CAEXWrapper CreateCAEXWrapper(this XElement element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));

            if (CAEXTypeDictionary.Instance.TryGetCreator(element.Name.LocalName, out var create))
            {
                return create(element);
            }
            else
            {
                return null; //No wrapper available
            }
        }

        #region Helpers

        private static bool UpdateReferences = true;
        private static int RefCount = 0;


        #region Elements() Extensions
        /// <summary>
        /// Gets all elements from base classes and itself for a class.
        /// </summary>
        /// <typeparam name="T">The type of the <see cref="CAEXObject"/> that is a class</typeparam>
        /// <param name="caexClass">class element</param>
        /// <param name="tagName">Name of Elements to fetch</param>
        /// <param name="elementsAreEqual">Equality comparer for two elements.
        /// Default is to check they are the same element object.</param>
        /// <returns>The found elements from the base class hierarchy and the specified class.</returns>
        internal static IEnumerable<XElement> AllElementsFromBaseClassAndSelf<
            [SuppressMessage("Critical Bug", "S2326:Unused type parameters should be removed", 
                    Justification = "T guarantees that is using only with subclasses of CAEXObject")]
                T>(this IClassWithBaseClassReference<T> caexClass, string tagName,
                    IEqualityComparer<XElement> elementsAreEqual)
            where T : CAEXObject
        {
            var reference = caexClass.BaseClass as IClassWithBaseClassReference<T>;
            if (reference == null)
            {
                return caexClass.Node.Elements(XmlCAEXSchema.XName(caexClass.Node, tagName));
            }

            IEnumerable<XElement> superClassElements = elementsAreEqual != null
                                                ? reference.AllElementsFromBaseClassAndSelf(tagName, elementsAreEqual)
                                                : reference.AllElementsFromBaseClassAndSelf(tagName, null);

            List<XElement> self = caexClass.Node.Elements(XmlCAEXSchema.XName(caexClass.Node, tagName)).ToList();

            return elementsAreEqual != null
                                ? superClassElements.Except(self, elementsAreEqual).Concat(self)
                                : superClassElements.Concat(self);
        }

        /// <summary>
        /// Gets all existing elements from base classes and the specified one.
        /// </summary>
        /// <param name="tagName">Name of Elements to fetch</param>
        /// <param name="elementsAreEqual">Equality comparer for two elements.
        /// Default is to check they are the same element object.</param>
        /// <returns>The existing elements from the base class hierarchy and the specified class.</returns>
        internal static IEnumerable<XElement> ExistingElementsFromBaseClassAndSelf<T>(
            this IClassWithBaseClassReference<T> caexClass, string tagName,
            IEqualityComparer<XElement> elementsAreEqual)
            where T : CAEXObject
        {
            return caexClass.AllElementsFromBaseClassAndSelf(tagName, elementsAreEqual)
                .Where(e => e.Attribute("ChangeMode")?.Value != "delete");
        }
	    #endregion
		#region FirstElement() Extensions
        /// <summary>
        /// Returns the first element.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns>XElement.</returns>
        internal static XElement FirstElement(this XElement parent)
        {
            return parent.FirstNode is XElement element ? element : parent.FirstNode?.ElementsAfterSelf().FirstOrDefault();
        }

        /// <summary>
        /// Returns the first element with the specified name.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="localName">The local name.</param>
        /// <returns>XElement.</returns>
        internal static XElement FirstElement(this XElement parent, string localName)
        {
            XNode firstNode = parent.FirstNode;
            if (firstNode != null)
            {
                if (firstNode is XElement element && element.Name.LocalName.Equals(localName))
                {
                    return element;
                }

                return parent.FirstNode.ElementsAfterSelf().FirstOrDefault(n=>n.Name.LocalName.Equals(localName));
            }

            return null;
        }
        #endregion

        /// <summary>
	    /// Gets the or append a child element if the content is not null.
	    /// </summary>
	    /// <param name="owner">The owner.</param>
	    /// <param name="elementName">Name of the element.</param>
	    /// <param name="content">The content.</param>
	    /// <param name="isDeleted">if set to <c>true</c> it is already deleted.</param>
	    /// <returns>XElement.</returns>
		internal static XElement GetOrAppendChildIfContentNotNull(XElement owner, XName elementName, 
							object content, out bool isDeleted)
	    {
		    isDeleted = false;
		    if (owner == null) throw new ArgumentNullException(nameof(owner));
		    var child = owner.Element(elementName);
		    if (content == null)
		    {
			    if (child == null ||
			        XmlCAEXSchema.SchemaManager(child).MinOccurrence(owner.Name, child.Name) != 0)
			    {
				    return child;
			    }
			    isDeleted = true;
			    RemoveCmd.RemoveElement(child);
			    return null;
		    }
		    if (child == null)
		    {
			    child = AddNewCmd.AddNewElement(owner, elementName, content);
		    }
		    return child;
	    }

	    	    /// <summary>
	    /// Gets the interface element from the internal link attribute. 
	    /// </summary>
		/// <param name="internalLinkAttribute">The internal link attribute.</param>
		/// <param name="nameReference">The name reference.</param>
		/// <returns></returns>
	    internal static XElement InterfaceFromInternalLinkAttribute(this XAttribute internalLinkAttribute, string nameReference = null)
	    {
		    if (internalLinkAttribute == null) throw new ArgumentNullException(nameof(internalLinkAttribute));
			if (internalLinkAttribute.Parent == null)
			{
				return null;
			}

		    var nameOfReference = internalLinkAttribute.Value;
		    if (!string.IsNullOrEmpty(nameReference))
		    {
			    nameOfReference = nameReference;
		    }

		    var pathParts = CAEXPathBuilder.PathNameArray(nameOfReference,
			    XmlCAEXSchema.CAEXSchema(internalLinkAttribute.Parent));
		    switch (pathParts.Length)
			{
				case 1:
			    {
				    return ServiceLocator.QueryService
					    .FindByID(CAEXDocument.Document(internalLinkAttribute.Parent), pathParts[0])?.Node;
			    }
				case 2:
			    {
				    var parent = ServiceLocator.QueryService.FindByID(CAEXDocument.Document(internalLinkAttribute.Parent), 
					    pathParts[0]);
				    if (parent == null)
				    {
					    return null;
				    }

				    return parent.Node.Elements(XmlCAEXSchema.XName(parent.Node, "ExternalInterface"))
					    .FirstOrDefault(n => n.CAEXNameOfElement() == pathParts[1]);
			    }
				default:
				    return null;
			}
		}

		/// <summary>
	    /// Gets the wrapper element object from the attribute with a reference.
	    /// </summary>
	    /// <param name="refAttribute">The reference attribute.</param>
	    /// <param name="nameReference">The name reference.</param>
	    /// <returns>XElement.</returns>
	    internal static XElement MasterAttribute(this XAttribute refAttribute, string nameReference = null)
	    {
		    var nameOfReference = refAttribute?.Value;
		    if (!string.IsNullOrEmpty(nameReference))
		    {
			    nameOfReference = nameReference;
		    }

		    if (refAttribute != null)
		    {
			    return refAttribute.Parent == null ? null : 
					        ServiceLocator.QueryService.FindByPath(
						        CAEXDocument.Document(refAttribute.Parent), nameOfReference)?.Node;
		    }
		    throw new ArgumentNullException(nameof(refAttribute));
	    }

	    /// <summary>
	    /// Gets the last element. 
	    /// </summary>
	    /// <param name="parent">The parent.</param>
	    /// <returns>XElement.</returns>
	    internal static XElement LastElement(this XElement parent)
	    {
		    return parent.LastNode is XElement element ? element : parent.Elements().LastOrDefault();
	    }

	    /// <summary>
	    /// Gets the last element. 
	    /// </summary>
	    /// <param name="parent">The parent.</param>
	    /// <param name="name">The name of the element.</param>
	    /// <returns>XElement.</returns>
	    internal static XElement LastElement(this XElement parent, XName name)
	    {
		    if (parent.LastNode is XElement element && element.Name.Equals(name))
		    {
			    return element;
		    }
		  
		    return parent.LastNode == null ? null : parent.Elements(name).LastOrDefault();
	    }
	    #endregion

	    #region VALBERIO Operations


	    internal static void SetUpdateReference(bool updateReference)
	    {
		    if (updateReference)
		    {
			    RefCount--;
		    }
		    else
		    {
			    RefCount++;
		    }

		    if (updateReference && RefCount == 0)
		    {
			    XmlOperation.UpdateReferences = true;
			    Xml.Extensions.XmlOperation.IDMap = null;
		    }
		    else if(!updateReference && RefCount == 1)
		    {
			    XmlOperation.UpdateReferences = false;
			    Xml.Extensions.XmlOperation.IDMap = new Dictionary<string, string>();
		    }
	    }
	    
	    internal static Dictionary<string, string> IDMap = null;

	    /// <summary>
	    /// Makes all <see cref="CAEXObject"/> found in this element unique.
	    /// </summary>
	    internal static void MakeUnique(this XElement copied)
		{
			if (!UpdateReferences && RefCount == 0)
			{
				UpdateReferences = true;
			}

			Dictionary<string, string> idMap = UpdateReferences ? new Dictionary<string, string>() : IDMap;
			List<(XAttribute attribute, string idRef)> referenceAttributes = new List<(XAttribute attribute, string idRef)>();

			foreach (var element in copied.DescendantsAndSelf())
			{
				var idValue = element.Attribute("ID")?.Value;
				if (!string.IsNullOrEmpty(idValue))
				{
					idMap[idValue] = CAEXObject.NewGUID;

					element.SetAttributeValue("ID",idMap[idValue]);
				}
				else if (XmlCAEXSchema.IsElementWithMandatoryID(element))
				{
						element.SetAttributeValue("ID", CAEXObject.NewGUID);
				}

				if (UpdateReferences && XmlCAEXSchema.IsElementWithIDReference(element))
				{
					element.ChangeIDRef(idMap, XmlCAEXSchema.IDReferenceAttributes(element), referenceAttributes);
				}
			}

			if (!UpdateReferences)
			{
				return;
			}

			//Change reference attributes
			foreach (var refToChange in referenceAttributes)
			{
				if (idMap.TryGetValue(refToChange.idRef, out string newReference))
				{
					refToChange.attribute.Value = refToChange.attribute.Value.Replace(refToChange.idRef, newReference);
				}
				else //Not existing: remove the reference if it's an InternalLink
				{
					if (XmlCAEXSchema.IsInternalLink(refToChange.attribute.Parent) &&
					    refToChange.attribute.Parent?.Parent != null)
					{
						refToChange.attribute.Parent?.Remove();
					}
				}
			}
		}

		private static void ChangeIDRef(this XElement element, Dictionary<string, string> idMap, string[] refAttributeName, 
									List<(XAttribute attribute, string idRef)> referenceAttributes)
		{
			for (int refAttrIndex = 0; refAttrIndex < refAttributeName.Length; refAttrIndex++)
			{
				var refAttribute = element.Attribute(refAttributeName[refAttrIndex]);
				var refValue = refAttribute?.Value;
				if (string.IsNullOrEmpty(refValue))
				{
					continue;
				}

				string attValue;
				if (XmlCAEXSchema.IsInternalLink(element) &&
				    XmlCAEXSchema.CAEXSchema(element) == CAEXDocument.CAEXSchema.CAEX2_15)
				{
					var InternalLinkID = CAEXPathBuilder.InternalElementIDInInternalLinkReference(refValue, out var _);
					if (string.IsNullOrEmpty(InternalLinkID))
					{
						continue; //no ID inside the reference
					}

					attValue = InternalLinkID;
				}
				else if(refAttributeName[refAttrIndex] == "RefAttributeType")
				{
					attValue = element.AttributeMasterID(); //Special case because Value is an path and not an id
				}
				else
				{
					attValue = refValue;

					//normal
					if (idMap.TryGetValue(attValue, out string newTargetId))
					{
						refAttribute.Value = newTargetId;
					}
					else
					{
						referenceAttributes.Add((refAttribute, attValue));
					}
					continue;
				}

				if (!string.IsNullOrEmpty(attValue))
				{
					if (idMap.TryGetValue(attValue, out string newTargetId))
					{
						refAttribute.Value = refValue.Replace(attValue, newTargetId);
					}
					else
					{
						referenceAttributes.Add((refAttribute, attValue));
					}

				}
			}
		}
		#endregion
	}
}
