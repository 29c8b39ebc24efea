using Valberio.Engine.Services;
using System;
using System.Xml.Linq;

namespace Valberio.Engine.CAEX
{
	/// <summary>
	/// Provides wrapper access to 
	/// <SupportedRoleClass> CAEX element.
	/// </summary>
	public class SupportedRoleClassType : CAEXBasicObject, IObjectWithRoleReference, IInstance<RoleFamilyType>, IInstance
    {
        /// <summary>
        /// Assigned once in the static constructor so that collections can create wrappers without
        /// reflection.
        /// </summary>
        internal static Func<XElement, SupportedRoleClassType> Constructor;

        /// <summary>
        /// Static constructor for CAEXCollection.
        /// </summary>
        static SupportedRoleClassType()
        {
            Constructor = n => new SupportedRoleClassType(n);
        }

        /// <summary>
        /// Constructor that only initializes an instance with
        /// a corresponding XML document/element node.
        /// </summary>
        /// <param name="supportedRoleClassNode">
        /// Reference to CAEX element to build on.
        /// </param>
        /// <remarks>
        /// When called from the static property Constructor, the
        /// reference to XML document/element is passed to this c'tor.
        /// Do not make the c'tor private or protected.
        /// </remarks>
        public SupportedRoleClassType(XElement supportedRoleClassNode)
            : base(supportedRoleClassNode)
        { }

        /// <summary>
		/// The mapping object describe the mapping to EclassApdidInterface.
		/// </summary>
        public MappingType MappingObject
        {
            // When no MappingObject child exists, the wrapper is returned anyway with Owner set,
            // so a later InsertNew knows which element to attach the new child to.
            get
            {
                MappingType mappingObject = new MappingType(Element("MappingObject"));
                if (!mappingObject.Exists)
                    mappingObject.Owner = Node;
                return mappingObject;
            }
        }

        /// <summary>
		/// The RoleClassLibAttribute is used to reference a RoleClassLib.
		/// </summary>
        public string RefRoleClassPath
        {
            get { return GetXAttributeValue("RefRoleClassPath"); }
            set
            {
                if (RefRoleClassPath == value)
                    return;
                SetXAttributeValue("RefRoleClassPath", value);
                RaisePropertyChanged("RefRoleClassPath");
            }
        }

        /// <summary>
        /// The RoleClass object referenced by the attribute RefRoleClassPath.
        /// </summary>
        public RoleFamilyType RoleClass
        {
            // Resolves the path stored in RefRoleClassPath within this document; the result is
            // null when the path does not resolve to a RoleFamilyType.
            get { return ServiceLocator.QueryService.FindByPath(CAEXDocument, RoleReference, true) as RoleFamilyType; }
            // Assigning null clears the reference path; otherwise the path is computed relative to
            // this object.
            set { RoleReference = value?.GetReferencePath(this); }
        }

        #region IObjectWithRoleReference Member

        /// <summary>
        /// Holds the value of the role reference (attribute RefRoleClassPath)
        /// </summary>
        /// <remarks>Same as RefRoleClassPath, but with an explicit property name for interface implementation.</remarks>
        public string RoleReference
        {
            get { return RefRoleClassPath; }
            set { RefRoleClassPath = value; }
        }

        #endregion IObjectWithRoleReference Member

        /// <summary>
        /// Owner is supposed to be an instance of SystemUnitFamilyType.
        /// </summary>
        public SystemUnitClassType SystemUnitClass
        {
            // Chooses the wrapper type from the owner's element name: an InternalElement owner
            // gets an instance wrapper, and any other owner is treated as a system unit class.
            get { return Owner.Name.LocalName == "InternalElement" ? (SystemUnitClassType)new InternalElementType(Owner) : new SystemUnitFamilyType(Owner); }
        }

        /// <summary>
        /// Alias for RoleClass property.
        /// </summary>
        public RoleFamilyType Class
        {
            get { return RoleClass; }
            set { RoleClass = value; }
        }

        /// <summary>
        /// Append a FROM part to an existing SupportedRoleClass
        /// which is created on the fly.
        /// </summary>
        /// <param name="caexObject">
        /// A reference to the CAEXWrapper to be inserted.
        /// </param>
        /// <param name="asFirst">
		/// true,  the new object will be inserted as first child node.
		/// false, the new object will be inserted as last child node.
		/// </param>
        public override bool Insert(CAEXWrapper caexObject, bool asFirst = true)
        {
            // Only one MappingObject is handled specially; if one already exists the object falls
            // through to the base insert, and asFirst is ignored for the mapping case.
            if (caexObject is MappingType && !MappingObject.Exists)
            {
                Commands.InsertCmd.InsertElement(Node, caexObject.Node);
                // The property always returns a wrapper, so this comparison is never false once
                // the insert has run.
                return MappingObject != null;
            }
            return base.Insert(caexObject, asFirst);
        }

        /// <inheritdoc />
        public override CAEXWrapper Import(CAEXWrapper caexObject, string name, bool withSubclasses = false)
        {
            // A mapping is attached directly instead of being cloned by the base import, and the
            // name argument is not used.
            if (caexObject is MappingType && !MappingObject.Exists)
            {
                Commands.InsertCmd.InsertElement(Node, caexObject.Node);
                return MappingObject;
            }
            return base.Import(caexObject, name, withSubclasses);
        }

        /// <summary>
        /// Append a FROM part to an existing SupportedRoleClass
        /// which is created on the fly.
        /// </summary>
        /// <param name="pos">
        /// Zero-based insert position.
        /// </param>
        /// <param name="caexObject">
        /// A reference to the CAEXWrapper to be inserted.
        /// </param>
        public override bool Insert(int pos, CAEXWrapper caexObject)
        {
            if (caexObject is MappingType && !MappingObject.Exists)
            {
                Commands.InsertCmd.InsertElement(Node, caexObject.Node);
                // Reports success only if the re-read MappingObject equals the object passed in;
                // the pos argument is ignored for mappings.
                return MappingObject == caexObject;
            }
            return base.Insert(pos, caexObject);
        }

        /// <summary>
        /// Create/Insert a new MappingObject element to the SupportedRoleClass element.
        /// </summary>
        /// <returns>
        /// A reference to the new object (it's initialized without any attributes!).
        /// </returns>
        public MappingType New_MappingObject()
        {
            // The wrapper must be backed by a real element, because the new child is attached to
            // this node.
            if (!Exists)
                throw new ArgumentException("A SupportedRoleClass object doesn't exist!");

            // This yields the existing mapping when one is present, so InsertNew acts on that
            // wrapper and does not add a second MappingObject to the wrapper returned by the
            // getter.
            MappingType newObject = MappingObject;
            newObject.InsertNew();
            return newObject;
        }

        #region IInstance

        /// <summary>
        /// Updates the instance; nothing needs to be updated here.
        /// </summary>
        public bool UpdateInstance()
        {
            return true;
        }

        #endregion IInstance
    }
}
