namespace Valberio.Engine.Services
{
    /// <summary>
    /// ValidationTypeEnum reperesents the different types of validation error.
    /// </summary>
    public enum ValidationTypeEnum
    {
        /// <summary>
        ///   Validation error e.g.
        ///     ID is null, Id is duplicated.
        /// </summary>
        IDValidation = 0, 

        /// <summary>
        /// Error e.g. Class path is null, Class path is unresolved, Class path is ambiguous.
        /// </summary>
        ClassPathValidation = 1, 

        /// <summary>
        /// Error e.g. Attribute path is null, Attribute path is unresolved, Attribute path is ambiguous.
        /// </summary>
        AttributePathValidation = 2, 

        /// <summary>
        /// Error e.g. Path is unresolved, Path is ambiguous, Path is not relative because it contains alias.
        /// </summary>
        PathReferenceValidation = 3, 

        /// <summary>
        /// Name is null.
        /// </summary>
        NameValidation = 4, 

        /// <summary>
        ///   Error  e.g.
        ///     ID is unresolved, ID is ambiguous, ID is empty.
        /// </summary>
        IDReferenceValidation = 5,

        /// <summary>
        /// Alias is not unique.
        /// </summary>
        AliasValidation = 6, 

        /// <summary>
        /// Alias of alias reference appears in an external reference but is not according to the QuaviFen 2.0 file specification.
        /// </summary>
        MergableAliasReferenceValidation = 7,

        /// <summary>
        /// AliasReference is not allowed in external reference.
        /// </summary>
        MissingAliasReferenceValidation = 8,

        /// <summary>
        /// Error  e.g.
        ///     File URI is invalid.
        /// </summary>
        FileReferenceValidation = 9, 

        /// <summary>
        /// Error e.g.
        ///     RoleAttribute name is unresolved, RoleAttribute name is ambiguous.
        /// </summary>
        RoleAttributeReferenceValidation = 10, 

        /// <summary>
        /// Error e.g.
        ///     RoleInterface name is unresolved, RoleInterface name is ambiguous.
        /// </summary>
        RoleInterfaceReferenceValidation = 11,

        /// <summary>
        /// Error e.g.
        ///     SystemUnitClassAttribute name is unresolved, SystemUnitClassAttribute name is ambiguous.
        /// </summary>
        SystemUnitClassAttributeReferenceValidation = 12, 

        /// <summary>
        /// Error e.g.
        ///     SystemUnitClassInterface name is unresolved, SystemUnitClassInterface name is ambiguous.
        /// </summary>
        SystemUnitClassInterfaceReferenceValidation = 13, 

        /// <summary>
        /// Cyclic dependency between elements.
        /// </summary>
        CyclicDependency = 14,

        /// <summary>
        /// Error e.g.
        ///     AttributeValueRequirement appears in AttributeType/Attribute/Appearance but is not defined in WriterMetaDataModel.
        /// </summary>
        QuaviFenMetaDataValidation = 15,

        /// <summary>
        /// Cardinality constraint is violated.
        /// </summary>
        CardinalityValidation = 16,

        /// <summary>
        /// Alias of alias reference is defined by more than one external reference.
        /// </summary>
        DuplicateAliasReferenceValidation = 17,

        /// <summary>
        /// Alias of alias reference is not needed, the reference can be resolved without it.
        /// </summary>
        UselessAliasReferenceValidation = 18,

        /// <summary>
        /// Error e.g. the referenced external interface is missing.
        /// </summary>
        MissingExternalInterfaceReferenceValidation = 19,

        /// <summary>
        /// Error e.g. the referenced attribute is missing.
        /// </summary>
        MissingAttributeReferenceValidation = 20,

        /// <summary>
        /// Error e.g. the relation interface of a link is missing.
        /// </summary>
        MissingRelationInterfaceValidation = 21,

        /// <summary>
        /// Error e.g. the referenced supported role class is missing.
        /// </summary>
        MissingSupportedRoleClassReferenceValidation = 22,
    }
}
