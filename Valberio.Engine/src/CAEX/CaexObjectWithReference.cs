using System;
using System.Xml.Linq;

using Valberio.Engine.CAEX.Extensions;

namespace Valberio.Engine.CAEX;

/// <summary>
///     Represents a base class for CAEXObject-Instances that may contain references.
/// </summary>
/// <typeparam name="T">Determines the type of the referenced object.</typeparam>
public abstract class CaexObjectWithReference<T> : CAEXObject,
 IMultipleOccurrences<T> where T : CAEXObject
{
    /// <summary>
    ///     Base class for CAEXObject-Instances that may contain references.
    /// </summary>
    /// <param name="xmlNode">The underlying XML-element</param>
    /// <param name="refName">The value of the NodeName-Property of the referenced object.</param>
    protected CaexObjectWithReference(XElement xmlNode, string refName) : base(xmlNode)
    {
        ReferenceAttributeName = refName;
    }

    /// <summary>
    ///     Gets the CAEX object that is referenced in the value of the defined attribute of the current instance.
    /// </summary>
    /// <value>The reference to CAEX object or null</value>
    /// <exception cref="InvalidCastException">Thrown if the type of the result can not be cast into the given type.</exception>
    /// <exception cref="XmlNodeNotFoundException">Thrown if the value of the defined attribute references a non-existent object.</exception>
    public T Reference
    {
        get
        {
            // get linked object:
            var value = GetXAttributeValue(ReferenceAttributeName);

            // An empty or missing attribute yields null without a lookup. A path that resolves to
            // an object of another type also yields null through the "as" cast.
            if (!string.IsNullOrEmpty(value))
                return CAEXDocument.FindByPath(value, true) as T;

            return null;
        }
        set
        {
            // A null value, the instance itself, or a target that CanAddReference rejects leaves
            // the attribute unchanged without an error.
            if (CanAddReference(value))
                SetXAttributeValue(ReferenceAttributeName, value);
        }
    }

    /// <summary>
    ///     Attribute name that is used for referencing.
    /// </summary>
    public string ReferenceAttributeName { get; }

    /// <summary>
    ///     Method to append a new child to the current instance
    /// </summary>
    /// <param name="name">The Name</param>
    /// <returns>The appended child.</returns>
    public T AddChild(string name)
    {
        // The first matching case wins, so the order of the cases matters if one of these types
        // derives from another. Any other type yields null and appends nothing.
        return this switch
        {
            InternalElementType e          => e.InternalElement.Append(name) as T,
            SystemUnitFamilyType f         => f.SystemUnitClass.Append(name) as T,
            RoleFamilyType g               => g.RoleClass.Append(name) as T,
            ExternalInterfaceType h        => h.ExternalInterface.Append(name) as T,
            InterfaceFamilyType i          => i.InterfaceClass.Append(name) as T,
            AttributeFamilyType j          => j.Attribute.Append(name) as T,
            AttributeTypeType k            => k.Attribute.Append(name) as T,
            _                              => null
        };
    }

    /// <summary>
    ///     Tries to add a reference to the value attribute based on the given object.
    /// </summary>
    /// <param name="referencedClass">The CAEX-object to be referenced</param>
    /// <returns>true if the reference has been added successfully; otherwise false</returns>
    public bool AddReference(CAEXObject referencedClass)
    {
        if (!CanAddReference(referencedClass))
            return false;
        // The path is built relative to this instance and is only written after the check has
        // passed.
        SetXAttributeValue(ReferenceAttributeName, referencedClass.GetReferencePath(this));
        return true;
    }

    /// <summary>
    ///     Checks whether a referencepath can be added from current instance to the given target.
    ///     CanAddReference returns false, if current instance and target are equal.
    /// </summary>
    /// <param name="caexTarget">the referenced class</param>
    /// <returns>true if a reference can be added, otherwise false</returns>
    public bool CanAddReference(CAEXObject caexTarget)
    {
        // Self-reference is rejected so that an object never names itself as its reference.
        if ((caexTarget == null) || (Equals(caexTarget)))
            return false;

        var refThisPath = CAEXPath();

        var classWithBaseClass = caexTarget as IClassWithBaseClassReference;
        // A target whose base class is already this object's path is rejected, so two classes
        // cannot derive from each other. Family classes are accepted when BaseClassReference gives
        // a non-empty path from this object. Instance types are accepted only when this object is
        // the matching class family.
        return ((classWithBaseClass == null) || (classWithBaseClass.RefBaseClassPath != refThisPath)) && caexTarget switch
        {
            SystemUnitFamilyType suc => !string.IsNullOrEmpty(suc.BaseClassReference(refThisPath)),
            InterfaceFamilyType ic   => !string.IsNullOrEmpty(ic.BaseClassReference(refThisPath)),
            RoleFamilyType rc        => !string.IsNullOrEmpty(rc.BaseClassReference(refThisPath)),
            AttributeFamilyType ac   => !string.IsNullOrEmpty(ac.BaseClassReference(refThisPath)),

            InternalElementType     => this is SystemUnitFamilyType,
            ExternalInterfaceType   => this is InterfaceFamilyType,
            AttributeType           => this is AttributeFamilyType,
            _ => false
        };
    }

    /// <summary>
    ///     Adds a specified CAEX-Object that shall be appended directly after this instance.
    ///     NodeName of both CAEX-Objects has to be the same (e.g. Role, Attribute, ...)
    /// </summary>
    /// <param name="caexObject">CAEX-Object that should be appended.</param>
    /// <exception cref="System.ArgumentNullException">Thrown if argument is null.</exception>
    /// <exception cref="Exception">
    ///     Thrown when the given CAEX-Object has a different NodeName
    /// </exception>
    public virtual void InsertAfter(T caexObject)
    {
        if (caexObject == null)
            throw new ArgumentNullException(nameof(caexObject));
        // Only elements with the same XML name may be siblings, for example an Attribute next to
        // an Attribute.
        if (Node.Name != caexObject.Node.Name)
            throw new Exception("The provided object is not allowed to be a sibling of this instance.");

        // The final argument true places the new node after this node.
        Commands.AddCmd.AddSibling(Node, caexObject.Node, true);
    }

    /// <summary>
    ///     Adds a specified CAEX-Object that shall be appended directly before this instance.
    ///     NodeName of both CAEX-Objects has to be the same (e.g. Role, Attribute, ...)
    /// </summary>
    /// <param name="caexObject">CAEX-Object that should be appended.</param>
    /// <exception cref="System.ArgumentNullException">Thrown if argument is null.</exception>
    /// <exception cref="Exception">
    ///     Thrown when the given CAEX-Object has a different NodeName
    /// </exception>
    public virtual void InsertBefore(T caexObject)
    {
        if (caexObject == null)
            throw new ArgumentNullException("caexObject");
        if (Node.Name != caexObject.Node.Name)
            throw new Exception("The provided object is not allowed to be a sibling of this instance.");

        // The final argument false places the new node before this node.
        Commands.AddCmd.AddSibling(Node, caexObject.Node, false);
    }
}
