using Valberio.Engine.Resources;
using Valberio.Engine.XML;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Valberio.Engine.CAEX
{
    /// <summary>
    /// Members take positional values, so State is 0, Undefined is 4, and an unset field of this
    /// type reads as State. Inserting or reordering members shifts the numeric value of every
    /// member after it.
    /// </summary>
    public enum ChangeMode
    {
        State, Create, Delete, Change, Undefined
    }

    /// <summary>
    /// Base contract for every CAEX element wrapper. Children are selected by XML tag name, not by
    /// CLR type, so CAEXChild and CAEXChildren only find elements whose tag matches exactly.
    /// Calling Remove with no argument also removes relations; pass false to keep them.
    /// </summary>
    public interface ICAEXWrapper : IXMLWrapper
    {
        /// <summary>
        /// wrapper of the parent of this CAEX-element
        /// </summary>
        CAEXWrapper CAEXParent { get; }

        /// <summary>
        /// Gets the first child of the given type
        /// </summary>
        /// <param name="tagName">The tag name of the given type</param>
        /// <returns>Returns the first child of the given type</returns>
        CAEXWrapper CAEXChild(string tagName);

        /// <summary>
        /// Gets all children of the given type
        /// </summary>
        /// <param name="tagName">The tag name of the given type</param>
        /// <returns>Returns the children of the given type</returns>
        IEnumerable<CAEXWrapper> CAEXChildren(string tagName);

        /// <summary>
        /// Removes the CAEX Object
        /// </summary>
        /// <param name="removeRelations">If false, the object will be removed, but the relations will stay</param>
        void Remove(bool removeRelations = true);
    }

    public interface ICAEXBasicObject : ICAEXWrapper, IXMLWrapper
    {
        /// <summary>
        /// gets the element with the additional informations
        /// </summary>
        /// <value>All AdditionalInformationTypeElements</value>
        ValueSequence<object> AdditionalInformation { get; }

        /// <summary>
        /// gets or sets the mode of the changes
        /// </summary>
        ChangeMode ChangeMode { get; set; }

        /// <summary>
        /// gets or sets the copyright string
        /// </summary>
        string Copyright { get; set; }

        /// <summary>
        /// gets the copyright Element
        /// </summary>
        CopyrightType CopyrightElement { get; }

        /// <summary>
        /// gets or sets the description string
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// gets the Description element
        /// </summary>
        DescriptionType DescriptionElement { get; }

        /// <summary>
        /// gets the Revision elements
        /// </summary>
        CAEXSequence<RevisionType> Revision { get; }

        /// <summary>
        /// gets the elements with the informations on the used software during the creation
        /// </summary>
        /// <value>The SourceObjectInformation element</value>
        CAEXSequence<SourceObjectInformationType> SourceObjectInformation { get; }

        /// <summary>
        /// gets or sets the version string
        /// </summary>
        string Version { get; set; }

        /// <summary>
        /// gets the Version element
        /// </summary>
        VersionType VersionElement { get; }

        /// <summary>
        /// Returns a childsequence of the caexObject child
        /// </summary>
        /// <param name="caexObject">child caexObject</param>
        /// <returns>instance of the class implementing ICAEXSequence</returns>
        ICAEXSequence CAEXSequence(ICAEXWrapper caexObject);

        /// <summary>
        /// Returns an enumeration of the given type.
        /// </summary>
        /// <typeparam name="T">The type of the elements to be retrieved</typeparam>
        /// <returns>Returns an enumeration of the first given elements.</returns>
        CAEXSequence<T> Container<T>() where T : CAEXWrapper;

        /// <summary>
        /// Inserts a new object into this.
        /// </summary>
        /// <param name="caexObject">The object to insert.</param>
        /// <param name="asFirst">if true the first element of the caex csv will be replaced (default)</param>
        /// <returns>Returns true if it could be inserted.</returns>
        /// <exception cref="InvalidCastException">When the argument object is not allowed to be inserted.</exception>
        /// <exception cref="ArgumentException">When the argument object's document differs from this object's document.</exception>
        /// <exception cref="ArgumentNullException">When the argument object is null.</exception>
        bool Insert(CAEXWrapper caexObject, bool asFirst = true);

        /// <summary>
        /// Imports a new object with the provided name into this.
        /// </summary>
        /// <param name="caexObject">The object to import as a new object into this.</param>
        /// <param name="name">The name of the newly imported object.</param>
        /// <param name="withSubclasses">If caexObject is not abstract and this parameter is set to true, a SystemUnitClass of type caexObject will be imported. Otherwise a SystemUnitClass of type ExternalInterface will be imported</param>
        /// <returns>Returns the imported object as type T.</returns>
        /// <exception cref="InvalidCastException">When the argument object is not allowed to be inserted.</exception>
        /// <exception cref="ArgumentException">When the argument object's document differs from this object's document or if object of the argument name already exists within this object.</exception>
        /// <exception cref="ArgumentNullException">When the argument object is null.</exception>
        CAEXWrapper Import(CAEXWrapper caexObject, string name, bool withSubclasses = false);

        /// <summary>
        /// Inserts a new object at the specified index into this.
        /// </summary>
        /// <param name="pos">The index to insert at</param>
        /// <param name="caexObject">The object to insert.</param>
        /// <returns>Returns true if it could be inserted.</returns>
        /// <exception cref="InvalidCastException">When the argument object is not allowed to be inserted.</exception>
        /// <exception cref="ArgumentException">When the argument object's document differs from this object's document.</exception>
        /// <exception cref="ArgumentNullException">When the argument object is null.</exception>
        bool Insert(int pos, CAEXWrapper caexObject);

        /// <summary>
        /// Creates a new <see cref="RevisionType"/>-element inside this object.
        /// </summary>
        /// <param name="date">specifies the date of last modification of this element.</param>
        /// <param name="author">author of last change.</param>
        /// <returns></returns>
        RevisionType New_Revision(DateTime date, string author, bool asFirst = true);
    }

    /// <summary>
    /// Adds ID and Name on top of the basic object. CAEXPath is declared as a method with an
    /// explicit public modifier, which C# allows on interface members.
    /// </summary>
    public interface ICAEXObject : ICAEXBasicObject, ICAEXWrapper, IXMLWrapper
    {
        /// <summary>
        /// gets or sets the id string
        /// </summary>
        string ID { get; set; }

        /// <summary>
        /// gets or sets the name string
        /// </summary>
        string Name { get; set; }

        /// <summary>
        ///  Get the CAEX Path of the current object.
        /// </summary>
        public string CAEXPath();

    }

    /// <summary>
    /// Non-generic view of an ordered child sequence. This interface does not extend IEnumerable,
    /// so foreach works through the GetEnumerator pattern but LINQ operators are not available on
    /// it. The tuple indexer looks up by an XML attribute and its value, for example ("Name",
    /// "Pump1"), and takes string values only. Append and Prepend take (string, object) pairs. The
    /// documented failure modes differ: the int indexer returns null for an invalid index, while
    /// First throws when nothing is found. IndexOf returns -1 for an element not in the sequence.
    /// </summary>
    public interface ICAEXSequence
    {
        /// <summary>
        /// gets the first CAEXObjectType
        /// </summary>
        /// <returns>first element of the sequence</returns>
        /// <exception cref="InvalidOperationException">the first element not found or the element found is not a CAEXObject</exception>
        ICAEXWrapper First { get; }

        /// <summary>
        /// gets the last element of the CAEX-Sequence
        /// </summary>
        /// <returns>last element of the sequence, null if not found or the found element is not a CAEXOject</returns>
        /// <exception cref="InvalidOperationException">the first element not found</exception>
        ICAEXWrapper Last { get; }

        /// <summary>
        /// gets the CAEXObjectType by attribute value pair
        /// </summary>
        /// <param name="attributeValuePair">tupel with the attribut and value to exmine</param>
        /// <returns>the CAEXObjectType with the given attribute value pair if exist</returns>
        ICAEXWrapper this[(string, string) attributeValuePair] { get; }

        /// <summary>
        /// returns the element of the given index
        /// </summary>
        /// <param name="i">the index, it must be a valid index or else will return null</param>
        /// <returns>the element of the given index</returns>
        ICAEXWrapper this[int i] { get; set; }

        /// <summary>
        /// Appends a new object at the end, returns it
        /// </summary>
        /// <returns></returns>
        ICAEXWrapper Append();

        /// <summary>
        /// Appends a new object at the end, returns it
        /// </summary>
        /// <param name="attributeValueTuples"></param>
        /// <returns></returns>
        ICAEXWrapper Append(params (string, object)[] attributeValueTuples);

        /// <summary>
        /// get the element at the given position
        /// </summary>
        /// <param name="index">the index to query</param>
        /// <returns>the CAEXObjectType at the given index</returns>
        ICAEXWrapper At(int index);

        /// <summary>
        /// gets the IEnumerator of the CAEXSequence
        /// </summary>
        /// <returns>IEnumerator of the CAEXSequence</returns>
        IEnumerator<ICAEXWrapper> GetEnumerator();

        /// <summary>
        /// gets the index of an element
        /// </summary>
        /// <param name="caexObject">the element to examine</param>
        /// <returns>the index of the given element or -1 if not available within the sequence</returns>
        int IndexOf(ICAEXWrapper caexObject);

        /// <summary>
        /// inserts an CAEXObjectType
        /// </summary>
        /// <param name="caexObject">the element to insert</param>
        /// <param name="asFirst">if true the first element of the caex csv will be replaced (default)</param>
        void Insert(ICAEXWrapper caexObject, bool asFirst = true);

        /// <summary>
        /// insert the caexObject at the index pos
        /// </summary>
        /// <param name="index">the index where the element should be inserted</param>
        /// <param name="caexObject">the element to insert</param>
        void InsertAt(int index, ICAEXWrapper caexObject);

        /// <summary>
        /// Moves the element at the old index to the new index
        /// </summary>
        /// <param name="oldIndex"></param>
        /// <param name="newIndex"></param>
        void Move(int oldIndex, int newIndex);

        /// <summary>
        /// Prepends a new object at the beginning, returns it
        /// </summary>
        /// <returns></returns>
        ICAEXWrapper Prepend();

        /// <summary>
        /// Prepends a new object at the beginning, returns it
        /// </summary>
        /// <param name="attributeValueTuples"></param>
        /// <returns></returns>
        ICAEXWrapper Prepend(params (string, object)[] attributeValueTuples);

        /// <summary>
        /// remove caexObject
        /// </summary>
        /// <param name="caexObject">the element to remove</param>
        void RemoveElement(ICAEXWrapper caexObject);
    }
}
