using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Valberio.Engine.ValberioObjects;
using Valberio.Engine.CAEX.Commands;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Services;

namespace Valberio.Engine.CAEX
{
    public class RoleRequirementsType : CAEXBasicObject, IInstance<RoleFamilyType>, IObjectWithRoleReference, IObjectWithAttributes, IObjectWithExternalInterface
    {
        private AttributeSequence _attribute;
        private ExternalInterfaceSequence _externalInterface;


        /// <summary/>
        /// <param name="roleRequirementsNode">XML node which supports the CAEX RoleRequirements schema (e.g. 'RoleRequirements', 'RoleRequirement').</param>
        /// <exception cref="ArgumentNullException">Thrown when roleRequirementsNode is null</exception>
        public RoleRequirementsType(XElement roleRequirementsNode) : base(roleRequirementsNode)
        {
        }


        /// <summary>
        /// All unordered CAEX Attribute children nodes.
        /// </summary>
        public AttributeSequence Attribute
        {
            // The sequence wrapper is created on first access and reused after that; the callback
            // hands back this object as the owner of the child wrappers.
            get { return _attribute ?? (_attribute = new AttributeSequence(Node, AttributeType.Constructor, () => this)); }
        }

        /// <summary>
        /// Returns all attributes defined in this and all sup attributes
        /// </summary>
        public IEnumerable<AttributeType> AttributeAndDescendants =>
            Attribute.Concat(Attribute.SelectMany(a => a.AttributeAndDescendants));


        /// <summary>
        /// All unordered CAEX ExternalInterface children nodes.
        /// </summary>
        public ExternalInterfaceSequence ExternalInterface
        {
            get { return _externalInterface ?? (_externalInterface = new ExternalInterfaceSequence(Node, ExternalInterfaceType.Constructor, () => this)); }
        }

        /// <summary>
        /// Returns all external interfaces defined in this and all nested external interfaces
        /// </summary>
        public IEnumerable<ExternalInterfaceType> ExternalInterfaceAndDescendants =>
            ExternalInterface.Concat(ExternalInterface.SelectMany(a => a.ExternalInterfaceAndDescendants));

        /// <summary>
        /// Returns nested CAEX MappingObject Node. Set automatically if not existing.
        /// </summary>
        /// <remarks>Works only for some CAEX versions</remarks>
        public MappingType MappingObject
        {
            get
            {
                // A new wrapper is created on every access; when no MappingObject element exists,
                // the wrapper only records this node as owner so that it can be created later.
                var mapping = new MappingType(Element("MappingObject"));
                if (!mapping.Exists)
                    mapping.Owner = Node;
                return mapping;
            }
        }

        /// <summary>
        /// Returns the qualified attributes for the assigned role class referenced in the attribute name.
        /// </summary>
        public IEnumerable<AttributeType> QualifiedAttributes
        {
            get
            {
                // The qualifier list holds the further supported role classes, skipping the one
                // this requirement references and any unresolved reference. CAEXParent must be an
                // InternalElementType, otherwise the cast yields null and enumeration throws.
                var qualifiers = (CAEXParent as InternalElementType).SupportedRoleClass.Where(src => src.RoleClass!= null && src.RoleClass !=RoleClass).Select(s => s.RoleClass).ToList();
                foreach (var attribute in Attribute)
                {
                    // An attribute counts as qualified only when its name carries the name of one
                    // of those other role classes as a qualifier, so plain attributes of the
                    // referenced role are excluded.
                    if (!string.IsNullOrEmpty(ClassQualifier(qualifiers.Select(q => q.Name), attribute.Name)))
                    {
                        yield return attribute;
                    }
                }
            }
        }


        /// <summary>
        /// Returns the qualified external interfaces for the assigned role class referenced in the interface name.
        /// </summary>
        public IEnumerable<ExternalInterfaceType> QualifiedExternalInterfaces
        {
            get
            {
                var qualifiers = (CAEXParent as InternalElementType).SupportedRoleClass.Where(src => src.RoleClass != null && src.RoleClass !=RoleClass).Select(s => s.RoleClass).ToList();
                foreach (var externalInterface in ExternalInterface)
                {
                    if (!string.IsNullOrEmpty(ClassQualifier(qualifiers.Select(q => q.Name), externalInterface.Name)))
                    {
                        yield return externalInterface;
                    }
                }
            }
        }


        /// <summary>
        /// Gets the qualified attributes for the assigned role class referenced in the attribute name.
        /// </summary>
        public IEnumerable<(RoleClassType roleClass, AttributeType attribute)> QualifiedRoleClassAttributes
        {
            get
            {
                // Qualified names are split with the CAEX 2.15 path syntax, so other schemas are
                // skipped unless a transformation is running.
                if (CAEXSchema() != CAEXDocument.CAEXSchema.CAEX2_15 && !CAEXDocument.IsTransformationActive) 
                    yield break;

                foreach (var attribute in QualifiedAttributes)
                {
                    // The first path part names the role class; the remaining parts form the
                    // attribute path inside it.
                    var pathParts = attribute.Name.PathPartObjectNames(CAEXDocument.CAEXSchema.CAEX2_15).ToArray();
                    var roleClass = (CAEXParent as InternalElementType).SupportedRoleClassWithName(pathParts[0]);

                    if (roleClass != null)
                    {
                        // The attribute in the tuple is null when the role class has no inherited
                        // attribute whose name chain matches the remaining parts.
                        yield return (roleClass, roleClass.GetInheritedAttributesAndDescendants(true).FirstOrDefault(a => a.AttributeNames.SequenceEqual(pathParts.Skip(1))));
                    }
                }
            }
        }


        /// <summary>
        /// Gets the qualified interfaces for the assigned role class referenced in the interface name.
        /// </summary>
        public IEnumerable<(RoleClassType roleClass, ExternalInterfaceType externalInterface)> QualifiedRoleClassInterfaces
        {
            get
            {
                if (CAEXSchema() != CAEXDocument.CAEXSchema.CAEX2_15 && !CAEXDocument.IsTransformationActive) 
                    yield break;

                foreach (var externalInterface in QualifiedExternalInterfaces)
                {
                    var pathParts = externalInterface.Name.PathPartObjectNames(CAEXDocument.CAEXSchema.CAEX2_15).ToArray();
                    var roleClass = (CAEXParent as InternalElementType).SupportedRoleClassWithName(pathParts[0]);

                    if (roleClass != null)
                    {
                        // The second path part names the interface, nested ones included, as
                        // assigned by AssignQualifiedRoleClassInterface; the interface is null
                        // when nothing matches.
                        yield return (roleClass, roleClass.GetInheritedInterfacesAndDescendants(true).FirstOrDefault(a => a.Name == pathParts[1]));
                    }
                }
            }
        }


        /// <summary>
        /// String containing a path to CAEX 2.15 role class reference.
        /// </summary>
        public string RefBaseRoleClassPath
        {
            get { return GetXAttributeValue("RefBaseRoleClassPath"); }
            set
            {
                // An unchanged value neither writes the XML attribute nor raises PropertyChanged.
                if (RefBaseRoleClassPath == value) return;
                SetXAttributeValue("RefBaseRoleClassPath", value);
                RaisePropertyChanged(nameof(RefBaseRoleClassPath));
            }
        }


        /// <summary/>
        internal static Func<XElement, RoleRequirementsType> Constructor => (n) => new RoleRequirementsType(n);

        /// <summary>
        /// Casts the class as an ObjectWithVALBERIOAttributes
        /// </summary>
        /// <param name="roleRequirement">The object to be cast as an ObjectWithVALBERIOAttributes</param>
        /// <returns>The ObjectWithVALBERIOAttributes</returns>
        public static implicit operator ObjectWithVALBERIOAttributes(RoleRequirementsType roleRequirement)
        {
            return roleRequirement == null ? null : new ObjectWithVALBERIOAttributes(roleRequirement);
        }


        public RoleFamilyType RoleClass
        {
            // The reference path is resolved through the query service on every read, so the
            // result is null when the path cannot be found or points to something that is not a
            // RoleFamilyType.
            get { return ServiceLocator.QueryService.FindByPath( CAEXDocument, RoleReference) as RoleFamilyType; }
            // Assigning null stores a null path.
            set { RoleReference = value?.GetReferencePath(this); }
        }
        public RoleFamilyType Class
        {
            get { return RoleClass; }
            set { RoleClass = value;}
        }

        public string RoleReference
        {
            get { return RefBaseRoleClassPath; }
            set { RefBaseRoleClassPath = value; }
        }

        /// <summary>
        /// Gets copies of the attributes of the further supported role classes which are not yet
        /// assigned as qualified attributes to this instance.
        /// </summary>
        public IEnumerable<AttributeType> UnAssignedQualifiedRoleClassAttributesOfMultipleRoles
        {
            get
            {
                if (CAEXSchema() != CAEXDocument.CAEXSchema.CAEX2_15)
                    yield break;

                var roleClasses = (CAEXParent as InternalElementType).SupportedRoleClass.Where(src => src.RoleClass != null && src.RoleClass != RoleClass).Select(s => s.RoleClass).ToList();
                foreach (var roleClass in roleClasses)
                {
                    foreach (var attribute in roleClass.GetInheritedAttributesAndDescendants(true))
                    {
                        // The qualified name is the role class name, a dot and the attribute path,
                        // for example "Motor" and "Power" give "Motor.Power"; an attribute already
                        // stored under that name is not offered again.
                        var qualifiedName = roleClass.Name + "." + attribute.AttributePath;
                        if (Attribute[qualifiedName] != null) continue;

                        // Copies are detached and returned without being inserted, so reading this
                        // property leaves the document unchanged.
                        if (attribute.Copy(false, false, false) is not AttributeType copy) continue;

                        copy.Name = qualifiedName;
                        yield return copy;
                    }
                }
            }
        }

        /// <summary>
        /// Gets copies of the external interfaces of the further supported role classes which are not yet
        /// assigned as qualified interfaces to this instance.
        /// </summary>
        public IEnumerable<ExternalInterfaceType> UnAssignedQualifiedRoleClassInterfacesOfMultipleRoles
        {
            get
            {
                if (CAEXSchema() != CAEXDocument.CAEXSchema.CAEX2_15)
                    yield break;

                var roleClasses = (CAEXParent as InternalElementType).SupportedRoleClass.Where(src => src.RoleClass != null && src.RoleClass != RoleClass).Select(s => s.RoleClass).ToList();
                foreach (var roleClass in roleClasses)
                {
                    foreach (var externalInterface in roleClass.GetInheritedInterfacesAndDescendants(true))
                    {
                        var qualifiedName = roleClass.Name + "." + externalInterface.Name;
                        if (ExternalInterface[qualifiedName] != null) continue;

                        if (externalInterface.Copy(false, false, false) is not ExternalInterfaceType copy) continue;

                        // Interface copies get a new ID so that they never share an ID with the
                        // interface in the role class.
                        copy.ID = CAEXObject.NewGUID;
                        copy.Name = qualifiedName;
                        yield return copy;
                    }
                }
            }
        }

        
        public AttributeType AssignQualifiedRoleClassAttribute(AttributeType attribute)
        {
            if (CAEXSchema() != CAEXDocument.CAEXSchema.CAEX2_15) return null;

            foreach (var roleClass in (CAEXParent as InternalElementType).SupportedRoleClass.Where(src => src.RoleClass!= null && src.RoleClass !=RoleClass).Select(s => s.RoleClass).ToList())
            {
                foreach (var at in roleClass.GetInheritedAttributesAndDescendants(true))
                {
                    // Matching is by object equality against the inherited attributes of each
                    // further role class, so an attribute taken from another source is never
                    // assigned.
                    if (at != attribute) continue;
                    
                    var assignedAttributeName = roleClass.Name + "." + attribute.AttributePath;
                    // A name already in use skips this match and the search goes on, so null is
                    // returned both when nothing matches and when every match is already assigned.
                    if (Attribute[assignedAttributeName] != null) continue;
                    
                    var value = attribute.Copy(false, false, false) as AttributeType;
                    if (value == null) continue;
                    
                    value.Name = assignedAttributeName;
                    // The copy is appended rather than put first.
                    return Attribute.Insert(value , false);
                }
            }
            return null;
        }


        /// <summary>
        /// Searches the interface matching to this interface in a attached class and appends a new interface with same
        /// interfaceDescription and attribute values to this.
        /// </summary>
        /// <param name="externalInterface">The interface which is to be assigned to this node</param>
        /// <returns>The appended interface or null in case no matching interface has been found in attached classes</returns>
        public ExternalInterfaceType AssignQualifiedRoleClassInterface(ExternalInterfaceType externalInterface)
        {
            if (CAEXSchema() != CAEXDocument.CAEXSchema.CAEX2_15) return null;

            foreach (var  roleClass in (CAEXParent as InternalElementType).SupportedRoleClass.Where(src => src.RoleClass!= null && src.RoleClass !=RoleClass).Select(s => s.RoleClass).ToList())
            {
                foreach (var inheritedInterface  in roleClass.GetInheritedInterfacesAndDescendants(true))
                {
                    // Matching is by object equality with interfaces inherited from the further
                    // supported role classes.
                    if (inheritedInterface != externalInterface) continue;
    
                    var assignedInterfaceName = roleClass.Name + "." + externalInterface.Name;
                    if (ExternalInterface[assignedInterfaceName] != null) continue;
                    
                    var value = externalInterface.Copy(false, false, false) as ExternalInterfaceType;
                    if (value == null) continue;
                    
                    // The inserted copy gets a fresh ID so that it differs from the source
                    // interface.
                    value.ID = CAEXObject.NewGUID;
                    value.Name = assignedInterfaceName;
                    return ExternalInterface.Insert(value , false);
                }
            }
            
            return null;
        }

        public override ICAEXSequence CAEXSequence(ICAEXWrapper caexObject)
        {
            // Only direct children are handled here; for an object owned by another parent this
            // returns null.
            if (caexObject.CAEXParent != this) return null;
            return caexObject switch
            {
                AttributeType => Attribute,
                ExternalInterfaceType => ExternalInterface,
                _ => base.CAEXSequence(caexObject)
            };
        }


        /// <summary>
        /// Returns a value indicating whether the attribute provided through the parameter
        /// is assignable to this instance.
        /// </summary>
        /// <param name="attribute">the attribute object</param>
        /// <returns>true if the passed attribute object is assignable, otherwise false</returns>
        public  bool IsAssignableRoleClassAttribute(AttributeType attribute)
        {
            if (CAEXSchema() != CAEXDocument.CAEXSchema.CAEX2_15) return false;
            
            return (CAEXParent as InternalElementType).SupportedRoleClass.Where(src => src.RoleClass!= null && src.RoleClass !=RoleClass).Select(s => s.RoleClass).ToList().SelectMany(roleClass => roleClass.GetInheritedAttributesAndDescendants(true)).Any(at => at == attribute);
        }

        /// <summary>
        /// Returns a value indicating whether the interfaceDescription provided through the parameter
        /// is assignable behind the interfaceDescription of this instance.
        /// </summary>
        /// <param name="externalInterface">the interfaceDescription object</param>
        /// <returns>true if the passed interfaceDescription object is assigned, otherwise false</returns>
        public  bool IsAssignableRoleClassInterface(ExternalInterfaceType externalInterface)
        {
            if (CAEXSchema() != CAEXDocument.CAEXSchema.CAEX2_15) return false;
            return (CAEXParent as InternalElementType).SupportedRoleClass.Where(src => src.RoleClass!= null && src.RoleClass !=RoleClass).Select(s => s.RoleClass).ToList().SelectMany(roleClass => roleClass.GetInheritedInterfacesAndDescendants(true)).Any(at => at == externalInterface);
        }


        /// <summary>
        /// Returns true if role reference directly or indirectly references the
        /// given role class depending on the regardInheritance parameter.
        /// </summary>
        /// <param name="roleClass">Reference class</param>
        /// <param name="regardInheritance">Regard inheritance chain if true</param>
        public bool HasRoleClassReference(RoleFamilyType roleClass, bool regardInheritance = false)
        {
            return HasRoleClassReference(roleClass, this, regardInheritance);
        }

        internal static bool HasRoleClassReference(RoleFamilyType roleClass, IObjectWithRoleReference roleReference,
            bool regardInheritance = false)
        {
            if (roleClass == null)
                throw new ArgumentNullException("roleClass");
            
            // A requirement without a resolvable role class gives false. With inheritance, a null
            // result from the derivation check counts as false; without inheritance the classes
            // must be equal.
            return regardInheritance ?
                roleReference.RoleClass!.ClassIsDerivedFrom(roleClass) ?? false :
                roleReference.RoleClass?.Equals(roleClass) ?? false;
        }

        public override bool Insert(CAEXWrapper caexObject, bool asFirst = true)
        {
            switch (caexObject)
            {
                case AttributeType attribute:
                    return Attribute.Insert(attribute, asFirst) is not null;
                case ExternalInterfaceType extInterface:
                    return ExternalInterface.Insert(extInterface, asFirst) is not null;
            }

            // Outside CAEX 2.15 a MappingObject that does not exist yet is added as a direct child
            // element; every other case, including a second MappingObject or any 2.15 document,
            // falls through to the base class.
            if (CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15 || !(caexObject is MappingType) || MappingObject.Exists)
                return base.Insert(caexObject, asFirst); 
            
            InsertCmd.InsertElement(Node, caexObject.Node);
            // The result tells whether a MappingObject wrapper was returned after the insertion,
            // not whether it is the inserted object.
            return MappingObject != null;
        }

        public override CAEXWrapper Import(CAEXWrapper caexObject, string name, bool withSubclasses = false)
        {
            switch (caexObject)
            {
                case AttributeType attribute:
                    return Attribute.Import(attribute, name, withSubclasses);
                case ExternalInterfaceType extInterface:
                    return ExternalInterface.Import(extInterface, name, withSubclasses);
            }
            
            if (CAEXSchema() ==  CAEXDocument.CAEXSchema.CAEX2_15 || !(caexObject is MappingType) || MappingObject.Exists) 
                return base.Import(caexObject, name, withSubclasses);

            InsertCmd.InsertElement(Node, caexObject.Node);
            return MappingObject;

        }
        public override  bool Insert(int pos, CAEXWrapper caexObject)
        {
            switch (caexObject)
            {
                case AttributeType attribute:
                    return Attribute.InsertAt(pos, attribute) is not null;
                case ExternalInterfaceType extInterface:
                    return ExternalInterface.InsertAt(pos, extInterface) is not null;
            }

            if (CAEXSchema() ==  CAEXDocument.CAEXSchema.CAEX2_15 || !(caexObject is MappingType) || MappingObject.Exists) 
                return base.Insert(pos, caexObject);
                
            InsertCmd.InsertElement(Node, caexObject.Node);
            // This compares the new wrapper with the inserted object and so depends on the
            // equality the wrapper types define.
            return MappingObject == caexObject;
        }

        public MappingType New_MappingObject()
        {
            // A mapping cannot be created below a RoleRequirements node that is not in the
            // document.
            if (!Exists)
                throw new ArgumentException("A RoleRequirements object doesn't exist!");
            
            // CAEX 2.15 does not allow a MappingObject under a RoleRequirement, so creating one
            // throws there.
            if (CAEXSchema() ==  CAEXDocument.CAEXSchema.CAEX2_15)
                throw new Exception("A MappingObject node is node allowed for a RoleRequirement for the currently assigned CAEX schema.");

            var mapping = MappingObject;
            mapping.InsertNew();
            return mapping;
        }
        
        /// <summary>
        /// Update the complete instance regarding added and removed attributes.
        /// </summary>
        public bool UpdateInstance()
        { 
            // Without a resolvable role class nothing is updated and false is returned.
            if (RoleClass == null) return false;
            
            // Attributes are updated before external interfaces.
            this.UpdateWithAddedAttributes(RoleClass);
            this.UpdateWithAddedExternalInterfaces(RoleClass);
            return true;            
        }
    }
}
