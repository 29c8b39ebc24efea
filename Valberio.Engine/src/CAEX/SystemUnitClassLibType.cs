using Valberio.Engine.CAEX.Commands;
using Valberio.Engine.Services.Interfaces;
using System;
using System.Xml.Linq;

namespace Valberio.Engine.CAEX
{
	/// <summary>
	/// Provides wrapper access to 
	/// <SystemUnitClassLib> CAEX element.
	/// </summary>
	public class SystemUnitClassLibType :
        CAEXLibrary<SystemUnitFamilyType>, ISystemUnitClassContainer, ISplitPoint
    {
        internal static Func<XElement, SystemUnitClassLibType> Constructor;

        /// <summary>
        /// Static constructor for CAEXCollection.
        /// </summary>
        static SystemUnitClassLibType()
        {
            Constructor = n => new SystemUnitClassLibType(n);
        }

        /// <summary>
        /// Constructor that only initializes an instance with
        /// a corresponding XML document/element node.
        /// </summary>
        /// <param name="systemUnitClassLibNode">
        /// Reference to CAEX element to build on.
        /// </param>
        /// <remarks>
        /// When called from the static property Constructor, the
        /// reference to XML document/element is passed to this c'tor.
        /// Do not make the c'tor private or protected.
        /// </remarks>
        public SystemUnitClassLibType(XElement systemUnitClassLibNode)
            : base(systemUnitClassLibNode)
        {
            // The sequence is created lazily for "SystemUnitClass" children and receives this
            // library as its owner, so items inserted through the sequence take this library as
            // their parent.
            CreateElementSequence = o => new CAEXSequenceOfCAEXObjectsWithReference<SystemUnitFamilyType>(
                o,
                "SystemUnitClass",
                SystemUnitFamilyType.Constructor,
                () => this);
        }

        /// <summary>
        /// Holds the collection of SystemUnitClass elements.
        /// </summary>
        public CAEXSequenceOfCAEXObjectsWithReference<SystemUnitFamilyType> SystemUnitClass
        {
            get { return LibraryElements; }
        }

        /// <summary>
        /// Returns a reference to the collection of the 
        /// following CAEXObjects:
        ///  - SystemUnitClass
        /// </summary>
        /// <param name="caexObject">The CAEXObject.</param>
        /// <returns>A reference to the collection. 
        /// If the CAEXObject isn't a child, null is returned</returns>
        public override ICAEXSequence CAEXSequence(ICAEXWrapper caexObject)
        {
            // Only direct children are served; an object belonging to another parent gets null
            // even if it is a SystemUnitFamilyType.
            return caexObject.CAEXParent != this
                       ? null
                       : caexObject is SystemUnitFamilyType ? SystemUnitClass : base.CAEXSequence(caexObject);
        }

        #region Overrides of CAEXWrapper

        /// <summary>
        /// Insert the SystemUnitClass part to the end of 
        /// an existing SystemUnitClassLib.
        /// </summary>
        /// <param name="caexObject">A reference to CAEXWrapper 
        /// object instance be added. Must not be null!</param>
        /// <param name="asFirst">Determines if element should be inserted as first
        /// child node of the current node context relative to the 
        /// element in the node this method is applied to.
        /// A value of true inserts the new element as first child node,
        /// whilst false will append it to the existing child nodes.
        /// Default value of this parameter is true.</param>
        /// <returns>
        /// true, if caexObject has been inserted, otherwise false.
        /// </returns>
        public override bool Insert(CAEXWrapper caexObject, bool asFirst = true)
        {
            // Success is judged by whether the sequence returned a non-null inserted item; other
            // object types go to the base library logic.
            return (caexObject is SystemUnitFamilyType item) ? SystemUnitClass.Insert(item, asFirst) != null : base.Insert(caexObject, asFirst);
        }

        /// <summary>
        /// Import an object by deep cloning an existing one like RoleClass or SystemUnitClass.
        /// </summary>
        /// <param name="caexObject">A reference to the CAEX object to be cloned.</param>
        /// <param name="name">Name of the imported object.</param>
        /// <param name="withSubclasses">In case of family classes, specify
        /// whether the base class should be copied, including or excluding 
        /// subclasses.</param>
        /// <returns>The processed object in case of success, otherwise null.</returns>
        public override CAEXWrapper Import(CAEXWrapper caexObject, string name, bool withSubclasses = false)
        {
            // System unit classes are deep-cloned into this library's sequence under the given
            // name; other object types use the base import.
            return (caexObject is SystemUnitFamilyType) ? 
                SystemUnitClass.Import((SystemUnitFamilyType)caexObject, name, withSubclasses) : 
                base.Import(caexObject, name, withSubclasses);
        }

        /// <summary>
        /// Insert the SystemUnitClass part to the SystemUnitClassLib
        /// at a certain position.
        /// </summary>
        /// <param name="pos">Zero-based insert position.
        ///  - Insert(0, object): Inserts at the beginning
        ///    (corresponding to Insert(object, false)).
        ///  - Insert(Count, object): Appends to the end
        ///    (corresponding to Insert(object, true)).</param>
        /// <param name="caexObject">A reference to CAEX object
        /// instance be added. Must not be null!</param>
        /// <returns>
        /// true, if caexObject has been inserted, otherwise false.
        /// </returns>
        public override bool Insert(int pos, CAEXWrapper caexObject)
        {
            // InsertAt places the item at the zero-based position pos; non-system-unit objects
            // keep the base positional behavior.
            return (caexObject is SystemUnitFamilyType item) ? SystemUnitClass.InsertAt(pos, item) != null : base.Insert(pos, caexObject);
        }

        #endregion Overrides of CAEXWrapper
    }
}
