using System;
using System.Linq;
using System.Xml;
using Valberio.Engine.Services;
using Valberio.Engine.Xml;
using System.Xml.Linq;
using System.IO;

namespace Valberio.Engine.CAEX.Extensions;

/// <summary>
/// provides extensions for ObjectWithAttributes classes
/// </summary>
public static class ObjectWithAttributes
{
    /// <summary>
    /// adds an Attribute to the given object
    /// </summary>
    /// <param name="ObjectWithAttribute">ObjectWithAttribute which has to contain the new Attribute</param>
    /// <param name="attributeClass">Reference to the AttributeType in the AttributeClassLib.</param>
    /// <param name="addUnique">adds an Attribute if an Attribute with the same name and refenced type not already exists.</param>
    /// <param name="addInstance">if false, there will be just a reference to the attribute type, avoid transcribing.</param>
    /// <param name="name">name of the attribute instance</param>
    /// <returns>The new <see cref="AttributeType"/>; or null if addUnique is true and attribute already exists.</returns>
    public static AttributeType AddAttributeTypeReference(this IObjectWithAttributes ObjectWithAttribute,
        AttributeFamilyType attributeClass, bool addUnique = true, bool addInstance = false, string name = "")
    {
        // Null is rejected before the uniqueness check, because the Equals comparison below would
        // otherwise match nothing.
        if (attributeClass == null)
        {
            throw new ArgumentNullException(nameof(attributeClass));
        }

        // Uniqueness is decided by the referenced class alone, not by name. Any attribute already
        // referencing attributeClass makes this return null.
        if (addUnique && ObjectWithAttribute.Attribute.Any(rrq => rrq.AttributeTypeReference?.Equals(attributeClass) == true))
        {
            return null;
        }

        // An empty name is replaced by the class name, made unique among the owner's attributes by
        // the unique-name service; without the service it may repeat an existing attribute name.
        if (string.IsNullOrEmpty(name))
        {
            name = ServiceLocator.UniqueNameService?.UniqueCAEXName(ObjectWithAttribute.Node, "Attribute", attributeClass.Name) ?? attributeClass.Name;
        }

        AttributeType newAttribute;
        if (addInstance)
        {
            // An instance copy brings over the class's content. A plain reference only points at
            // the class.
            newAttribute = attributeClass.CreateClassInstance();
            ObjectWithAttribute.Attribute.Insert(newAttribute, true);
        }
        else
        {
            newAttribute = ObjectWithAttribute.Attribute.Append();
            newAttribute.AttributeTypeReference = attributeClass;
        }

        newAttribute.Name = name;

        return newAttribute;
    }

    /// <summary>
    /// Adds an Attribute to the ObjectWithAttribute.
    /// </summary>
    /// <param name="ObjectWithAttribute">The <see cref="IObjectWithAttributes"/>.</param>
    /// <param name="attributeClassReference">Reference to the AttributeType in the AttributeClassLib.</param>
    /// <param name="addUnique">Adds an Attribute if an Attribute with the same name and refenced type does not already exists</param>
    /// <param name="addInstance">if false, there will be just a reference to the attribute type, avoid transcribing.</param>
    /// <param name="name">name of the attribute instance</param>
    /// <returns>The new <see cref="AttributeType"/>; or null if addUnique is true and attribute already exists.</returns>
    public static AttributeType AddAttributeTypeReference(this IObjectWithAttributes ObjectWithAttribute,
        string attributeClassReference, bool addUnique = true, bool addInstance = false, string name = "")
    {
        if (string.IsNullOrEmpty(attributeClassReference))
        {
            // An empty string is reported as ArgumentNullException, the same as null.
            throw new ArgumentNullException(nameof(attributeClassReference));
        }

        // The comparison is ordinal and case-sensitive on the raw path string. A different
        // spelling of the same path is treated as a new attribute.
        if (addUnique &&
            ObjectWithAttribute.Attribute.Any(ext => string.Equals(ext.RefAttributeType, attributeClassReference)))
        {
            return null;
        }

        if (string.IsNullOrEmpty(name))
        {
            // The last path segment becomes the name, made unique among the owner's attributes by
            // the service. For example, "Lib/Class/Length" gives "Length".
            var defaultName = Path.GetFileName(attributeClassReference);
            name = ServiceLocator.UniqueNameService?.UniqueCAEXName(ObjectWithAttribute.Node, "Attribute", defaultName) ?? defaultName;
        }

        AttributeType newAttribute = null;
        if (addInstance)
        {
            // When the path does not resolve to an AttributeFamilyType, addInstance silently falls
            // back to a plain reference.
            var newValberioClass = ObjectWithAttribute.CAEXDocument().FindByPath(attributeClassReference) as AttributeFamilyType;
            if (newValberioClass != null)
            {
                newAttribute = newValberioClass.CreateClassInstance();
                ObjectWithAttribute.Attribute.Insert(newAttribute, true);
            }
        }

        if (newAttribute == null)
        {
            newAttribute = ObjectWithAttribute.Attribute.Append();
            newAttribute.RefAttributeType = attributeClassReference;
        }

        newAttribute.Name = name;
        return newAttribute;
    }

    /// <summary>
    /// Copies the Attributes from This Object To targetObject.
    /// </summary>
    /// <param name="targetObject">The target object.</param>
    /// <param name="sourceObject">The source object.</param>
    /// <param name="includingValues">By setting true all Values of the attributes will be also copied. Otherwise false.</param>
    public static void CopyAttributesFrom(this IObjectWithAttributes targetObject,
        IObjectWithAttributes sourceObject, bool includingValues)
    {
        //Insert copies of all attributes into the target object, with values only if requested
        foreach (var attribute in sourceObject.Attribute)
        {
            // Each source attribute is copied, so the source object is never changed.
            var newAtt = attribute.Copy() as AttributeType;
            if (!includingValues && newAtt != null)
            {
                // Clearing only Value keeps Unit, DefaultValue and the other settings of the copy.
                newAtt.Value = null;
            }

            // Attributes are added even when the target already has one with the same name, so
            // names can repeat.
            targetObject.Attribute.Insert(newAtt, false);
        }
    }

    /// <summary>
    /// Gets the first attribute with the specified name.
    /// </summary>
    /// <param name="caexObject">The CAEX object.</param>
    /// <param name="name">The name of the requested attribute.</param>
    /// <returns>The first attribute with the specified name or null.</returns>
    [Obsolete("Use the Indexer")]
    public static AttributeType GetAttribute(this IObjectWithAttributes caexObject, string name)
    {
        if (caexObject != null)
        {
            // The indexer returns the first match or null, and it never throws for an unknown
            // name.
            return caexObject.Attribute[name];
        }

        throw new ArgumentNullException(nameof(caexObject));
    }

    /// <summary>
    /// Return a new attribute instance added to a caex element attribute collection with the name passed in
    /// </summary>
    /// <param name="caexObject">The CAEX object.</param>
    /// <param name="name">The name for the new attribute.</param>
    /// <returns>The new AttributeType element with the new attribute</returns>
    public static AttributeType New_Attribute(this IObjectWithAttributes caexObject, string name)
    {
        if (caexObject != null)
        {
            return caexObject.Attribute.NewElement<AttributeType>(name);
        }

        throw new ArgumentNullException(nameof(caexObject));
    }

    /// <summary>
    /// The quick way to set an Attribute value, careful about the attribute's data type
    /// </summary>
    /// <param name="objWithAttr">An IObjectWithAttributes interface</param>
    /// <param name="attName">The attribute name</param>
    /// <param name="attValue">The attribute value</param>
    /// <returns>The attribute has been set</returns>
    public static AttributeType SetAttributeValue(this IObjectWithAttributes objWithAttr, string attName, string attValue)
    {
        // A null owner returns null, unlike New_Attribute, which throws.
        if (objWithAttr == null)
        {
            return null;
        }
        //return an existing attribute if it is already there, otherwise append a new one with that attribute name
        var att = objWithAttr.Attribute[attName] ?? objWithAttr.Attribute.Append(attName);
        att.Value = attValue;
        return att;
    }

    /// <summary>
    /// The quick way to set an Attribute value, serializes the value to it's string (Impemented via ToString on U or X elements)
    /// </summary>
    /// <param name="objWithAttr">The object with attributes.</param>
    /// <param name="attName">Name of the att.</param>
    /// <param name="attValue">The att value.</param>
    /// <returns>The attribute has been set</returns>
    public static AttributeType SetAttributeValue<T>(this IObjectWithAttributes objWithAttr, string attName, T attValue)
    {
        if (objWithAttr == null)
        {
            return null;
        }

        var att = objWithAttr.Attribute[attName] ?? objWithAttr.Attribute.Append(attName);
        // The value is stored through AttributeValue, which serializes it, and not as raw text.
        att.AttributeValue = attValue;
        return att;
    }

    /// <summary>
    /// The quick way to set an Attribute value, careful about the attribute's data type. Also lets you set its unit and AttributeDataType
    /// </summary>
    /// <param name="objWithAttr">An IObjectWithAttributes interface</param>
    /// <param name="attName">The attribute name</param>
    /// <param name="attValue">The attribute value</param>
    /// <param name="attUnit">The attribute units</param>
    /// <param name="attAttributeDataType">The attribute data type</param>
    /// <returns>The attribute has been set</returns>
    public static AttributeType SetAttributeValue(this IObjectWithAttributes objWithAttr,
        string attName, string attValue, string attUnit,
        string attAttributeDataType)
    {
        if (objWithAttr == null)
        {
            return null;
        }

        var att = objWithAttr.Attribute[attName] ?? objWithAttr.Attribute.Append(attName);
        // Unit and data type are overwritten even when passed as null.
        att.Value = attValue;
        att.Unit = attUnit;
        att.AttributeDataType = attAttributeDataType;
        return att;
    }

    /// <summary>
    /// The quick way to set an Attribute value, careful about the attribute's data type. Also lets you set its default value, description, unit and AttributeDataType
    /// </summary>
    /// <param name="objWithAttr">An IObjectWithAttributes interface</param>
    /// <param name="attName">The attribute name</param>
    /// <param name="attValue">The attribute value</param>
    /// <param name="defaultValue">The default value</param>
    /// <param name="description">The attribute description</param>
    /// <param name="attUnit">The attribute units</param>
    /// <param name="attAttributeDataType">The attribute data type</param>
    /// <returns>The attribute has been set</returns>
    public static AttributeType SetAttributeValue(this IObjectWithAttributes objWithAttr,
        string attName, string attValue, string defaultValue, string description, string attUnit,
        string attAttributeDataType)
    {
        if (objWithAttr == null)
        {
            return null;
        }

        var att = objWithAttr.Attribute[attName] ?? objWithAttr.Attribute.Append(attName);
        att.Value = attValue;
        // Every field is assigned unconditionally, so null arguments clear existing settings.
        att.DefaultValue = defaultValue;
        att.Unit = attUnit;
        att.AttributeDataType = attAttributeDataType;
        att.Description = description;
        return att;
    }

    /// <summary>
    /// Helper method for setting a double attribute value
    /// </summary>
    /// <param name="objWithAttr">The object with attributes.</param>
    /// <param name="attName">The attribute name</param>
    /// <param name="attValue">The attribute value</param>
    /// <returns>The attribute has been set</returns>
    public static AttributeType SetAttributeValue(this IObjectWithAttributes objWithAttr, string attName, double attValue)
    {
        if (objWithAttr == null)
        {
            return null;
        }

        //return an existing attribute if it is already there, otherwise append a new one with that attribute name
        var att = objWithAttr.Attribute[attName] ?? objWithAttr.Attribute.Append(attName);
        // SetDouble is used instead of a plain string, so the stored text follows the library's
        // double format.
        att.SetDouble(attValue);
        return att;
    }

    /// <summary>
    /// Sets the attribute value.
    /// </summary>
    /// <param name="objWithAttr">The object with the attributes.</param>
    /// <param name="attName">Name of the attribute.</param>
    /// <param name="attValue">The attribute value.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <param name="description">The description.</param>
    /// <param name="attUnit">The attribute unit.</param>
    /// <returns>The attribute has been set</returns>
    public static AttributeType SetAttributeValue(this IObjectWithAttributes objWithAttr,
                 string attName, double attValue,
                 double defaultValue,
                 string description,
                 string attUnit)
    {
        if (objWithAttr == null)
        {
            return null;
        }

        //return an existing attribute if it is already there, otherwise append a new one with that attribute name
        var att = objWithAttr.Attribute[attName] ?? objWithAttr.Attribute.Append(attName);
        att.SetDouble(attValue);
        // XmlConvert gives culture-invariant text. For example, 2.5 is always written "2.5", never
        // "2,5".
        att.DefaultValue = XmlConvert.ToString(defaultValue);
        att.Unit = attUnit;
        att.Description = description;
        return att;
    }
}
