namespace Valberio.Engine.Services
{
    using System;

    /// <summary>
    /// RepairTypeEnum reperesents the different types of repair.
    /// </summary>
    [Flags]
    public enum RepairTypeEnum
    {
        /// <summary>
        ///   The Errors of this type have no repairs.
        /// </summary>
        None = 0,

        /// <summary>
        ///   The error of this type can be repaired by generating a unique ID for the element with missing ID.
        /// </summary>
        GenerateUniqueIDWhenEmpty = 0x1,

        /// <summary>
        ///   The Errors of this type can be repaired by assigning a new value to the ID of the second element in the document
        ///   order.
        /// </summary>
        GenerateUniqueIDForDoubles = 0x4,

        /// <summary>
        ///   Errors of this type can be repaired by generating a unique name for the element with missing name using GUID
        /// </summary>
        GenerateNameWhenEmpty = 0x8,

        /// <summary>
        ///   The error of this type can be repaired by setting the empty reference to null as defined in Essential Valberio format
        /// </summary>
        RemoveEmptyReference = 0x10,

        /// <summary>
        ///   The error of this type can be repaired by setting the id reference to null as defined in Essential Valberio format
        /// </summary>
        RemoveUnresolvedIDReference = 0x20,

        /// <summary>
        ///   The error of this type can be repaired by setting the path reference to null as defined in Essential Valberio format
        /// </summary>
        RemoveUnresolvedPathReference = 0x40,

        /// <summary>
        ///   The errors of this type can be repaired by assigning a new value to the paths of the second element in the document
        ///   order.
        /// </summary>
        RenameClassPathForDoubles = 0x80,

        /// <summary>
        ///   The error of this type can be repaired by Creating a fully valid QuaviFen Writer header
        /// </summary>
        CreateWriterHeader = 0x100,

        /// <summary>
        ///   The error of this type can be repaired by Creating a fully valid QuaviFen Version and Schema Version
        /// </summary>
        CreateQuaviFenVersion = 0x200,

        /// <summary>
        ///   The error of this type can be repaired by generating a unique name for the element with missing name.
        /// </summary>
        GenerateUniqueName = 0x400,

        /// <summary>
        ///   The error of this type can be repaired by Setting a fully valid QuaviFen Schema Version
        /// </summary>
        SetSchemaVersion = 0x800,

        /// <summary>
        ///   The error of this type can be repaired by Setting the xml element name based on the value of attributes
        /// </summary>
        GenerateXmlName = 0x1000,

        /// <summary>
        ///   The error of this type can be repaired by generating a valid GUID and insert it into the element ID.
        /// </summary>
        GenerateValidGUID = 0x2000,

        /// <summary>
        ///   The error of this type can be repaired by Removing externals alias definition from the valberio file.
        /// </summary>
        RemoveAlias = 0x8000,

        /// <summary>
        ///   The error of this type can be repaired by Setting the alias attribute of the alias reference to the most likely
        ///   alias name in the document.
        /// </summary>
        CheckAliasInExternalReference = 0x10000,

        /// <summary>
        ///   The error of this type can be repaired by Creating a valid QuaviFen Writer header SourcedocumentInformation
        /// </summary>
        CreateSourceDocumentInformation = 0x20000,

        /// <summary>
        ///   The error of this type can be repaired by removing the element from the valberio document.
        /// </summary>
        RemoveElement = 0x40000,

        /// <summary>
        ///   The error of this type can be repaired by removing an element which is not in scope from the valberio document.
        /// </summary>
        RemoveElementNotInScope = 0x80000,

        /// <summary>
        ///   The error of this type can be repaired by properly encoding special characters in the file URL
        /// </summary>
        ChangeFileURL = 0x100000,

        /// <summary>
        ///   The error of this type can be repaired by removing the unresolved name reference from the valberio element.
        /// </summary>
        RemoveUnresolvedNameReference = 0x200000,

        /// <summary>
        ///   The error of this type can be repaired by changing the root document, so that the path containing an alias can be resolved.
        /// </summary>
        ChangeRootDocument = 0x400000,

        /// <summary>
        ///   The Errors of this type have no repairs.
        /// </summary>
        NotRepairable = 0x800000,
        
        /// <summary>
        ///   The error of this type can be repaired by generating a unique or valid ID for the element.
        /// </summary>
        IDDefinitionOption = GenerateUniqueIDWhenEmpty | GenerateValidGUID | GenerateUniqueIDForDoubles,

        /// <summary>
        ///   The Errors of this type can be repaired by generating a unique name for the element.
        /// </summary>
        NameDefinitionOption = GenerateNameWhenEmpty | GenerateUniqueName | RenameClassPathForDoubles | GenerateXmlName,

        /// <summary>
        ///   The Errors of this type can be repaired by removing the unresolved ID reference.
        /// </summary>
        IDReferenceOption = RemoveUnresolvedIDReference,

        /// <summary>
        ///   The Errors of this type can be repaired by removing the unresolved path reference.
        /// </summary>
        PathReferenceOption = RemoveUnresolvedPathReference
    }
}
