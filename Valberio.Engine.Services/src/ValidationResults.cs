using System.Collections.Generic;
using System.Linq;
using Valberio.Engine.Adapter;
using Valberio.Engine.CAEX;

namespace Valberio.Engine.Services
{
    /// <summary>
    /// Extension wrapping methods to validation errors of VALBERIOValidation.Validate()
    /// </summary>
	public static class ValidationResults
    {
        /// <summary>
        /// Filter for all alias reference errors
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        public static IEnumerable<ValidationElement> AliasReferenceValidationResults(this IEnumerable<ValidationElement> validationResult)
        {
            // The three alias-reference kinds are grouped here: missing, duplicate and useless
            // alias references.
            return validationResult.Where(v=>v.ValidationType == ValidationTypeEnum.MissingAliasReferenceValidation ||
                                                     v.ValidationType == ValidationTypeEnum.DuplicateAliasReferenceValidation ||
                                                     v.ValidationType == ValidationTypeEnum.UselessAliasReferenceValidation);
        }
		
		/// <summary>
        /// Filter for all alias errors
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        public static IEnumerable<ValidationElement> AliasValidationResults(this IEnumerable<ValidationElement> validationResult)
        {
            // Only the plain alias check is selected, not the alias-reference kinds handled by
            // AliasReferenceValidationResults.
            return validationResult.Where(v => v.ValidationType == ValidationTypeEnum.AliasValidation);
        }
		
		/// <summary>
        /// Filter for all externalReference errors
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        public static  IEnumerable<ValidationElement> ExternalReferenceValidationResults(this IEnumerable<ValidationElement> validationResult)
        {
            // Selects by validation kind, not by repair option, so results without any repair are
            // included.
            return validationResult.Where(v => v.ValidationType == ValidationTypeEnum.FileReferenceValidation);
        }
		
		/// <summary>
        /// Filter for all classPath errors
        /// </summary>
        /// <param name="validationResult">Whole validation results</param>
        public static  IEnumerable<ValidationElement> ClassPathValidationResults(this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.ValidationType == ValidationTypeEnum.ClassPathValidation);
        }

		/// <summary>
        /// Filter for all ID reference errors
        /// </summary>
        /// <param name="validationResult">Whole validation results</param>
        public static IEnumerable<ValidationElement> IDReferenceValidationResults(this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.ValidationType == ValidationTypeEnum.IDReferenceValidation);
        }

		/// <summary>
        /// Filter for all cardinality errors
        /// </summary>
        /// <param name="validationResult">Whole validation results</param>
        public static IEnumerable<ValidationElement> CardinalityValidationResults(this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.ValidationType == ValidationTypeEnum.CardinalityValidation);
        }

        /// <summary>
        /// Filter for all path reference errors
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        public static IEnumerable<ValidationElement> PathReferenceValidationResults(this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.ValidationType == ValidationTypeEnum.PathReferenceValidation);
        }

        /// <summary>
        /// Filter for all name reference errors
        /// </summary>
        /// <param name="validationResult">Whole validation result</param>
        public static IEnumerable<ValidationElement> NameReferenceValidationResults(this IEnumerable<ValidationElement> validationResult)
        {
            // Missing references to external interfaces, attributes, relation interfaces and
            // supported role classes are grouped as name reference errors.
            return validationResult.Where(v => v.ValidationType == ValidationTypeEnum.MissingExternalInterfaceReferenceValidation||
            v.ValidationType == ValidationTypeEnum.MissingAttributeReferenceValidation||
            v.ValidationType == ValidationTypeEnum.MissingRelationInterfaceValidation||
            v.ValidationType == ValidationTypeEnum.MissingSupportedRoleClassReferenceValidation);
        }

		/// <summary>
        /// Filter for name errors
        /// </summary>
        /// <param name="validationResult">Whole validation results</param>
        public static IEnumerable<ValidationElement> NameValidationResults(this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.ValidationType == ValidationTypeEnum.NameValidation);
        }

        /// <summary>
        /// Filter for all id syntax errors
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        public static IEnumerable<ValidationElement> IDValidationResults(this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.ValidationType == ValidationTypeEnum.IDValidation);
        }

        /// <summary>
        /// Filter for all meta data errors (WriterID, WriterName, WriterVersion, WritingDateTime)
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        public static IEnumerable<ValidationElement> MetaDataValidationResults(this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.ValidationType == ValidationTypeEnum.QuaviFenMetaDataValidation);
        }
        
        /// <summary>
        /// Filter for all QuaviFenVersion errors
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        public static IEnumerable<ValidationElement> InvalidQuaviFenVersion(this IEnumerable<ValidationElement> validationResult)
        {
            // This and the following filters select by available repair option rather than by
            // validation kind, so one result can appear in several of them.
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.CreateQuaviFenVersion));
        }

        /// <summary>
        /// Filter for all SchemaVersion errors
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        public static IEnumerable<ValidationElement> InvalidSchemaVersion(this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.SetSchemaVersion));
        }

        /// <summary>
        /// Filter for missing information about the source CAEX document
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        public static IEnumerable<ValidationElement> MissingDocumentSourceInformation(this IEnumerable<ValidationElement> validationResult)
        {
            // A result matches if it offers either the writer-header or the source-document
            // repair.
            return validationResult.Where(v => (v.AvailableRepairOptions & (RepairTypeEnum.CreateWriterHeader | RepairTypeEnum.CreateSourceDocumentInformation)) != 0);
        }

        /// <summary>
        /// Filter for invalid ID syntax of objects in comparison to UUID standard RFC4122
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        public static IEnumerable<ValidationElement> InvalidIDs(this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.GenerateValidGUID));
        }

        /// <summary>
        /// Filter for not unique CAEX object paths which can be resolved by enumeration
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        public static IEnumerable<ValidationElement> NotUniquePath(this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.RenameClassPathForDoubles));
        }

        /// <summary>
        /// Filter for all repairable Issues
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        public static IEnumerable<ValidationElement> Repairable(this IEnumerable<ValidationElement> validationResult)
        {
            // A result with any repair flag set counts as repairable; the flag combination itself
            // is not checked.
            return validationResult.Where(v => v.AvailableRepairOptions != RepairTypeEnum.None);
        }

        /// <summary>
        /// Filter for all not repairable Issues
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        public static IEnumerable<ValidationElement> NotRepairable(this IEnumerable<ValidationElement> validationResult)
        {
            // Exactly the complement of Repairable for the same input.
            return validationResult.Where(v => v.AvailableRepairOptions == RepairTypeEnum.None);
        }

        /// <summary>
        /// Filter for unresolved ID references
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        public static IEnumerable<ValidationElement> UnresolvedIDRefs(this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.IDReferenceOption));
        }

        /// <summary>
        /// Filter for unresolved path and alias references
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        public static IEnumerable<ValidationElement> UnresolvedPathRefs(this IEnumerable<ValidationElement> validationResult)
        {
            // Matches when either flag is present, so alias checks in external references are
            // returned together with path references.
            return validationResult.Where(v => (v.AvailableRepairOptions & (RepairTypeEnum.PathReferenceOption | RepairTypeEnum.CheckAliasInExternalReference)) != 0);
        }

        /// <summary>
        /// Filter for path references that require removal of name references or whole element
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        public static IEnumerable<ValidationElement> EmptyPathRefs(this IEnumerable<ValidationElement> validationResult)
        {
            // Selects by the same flag as EmptyIDRefs, so both filters return the same results for
            // the same input.
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.RemoveEmptyReference));
        }

        /// <summary>
        /// Filter for ID references that require removal of references or whole element
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        public static IEnumerable<ValidationElement> EmptyIDRefs(this IEnumerable<ValidationElement> validationResult)
        {
            // Uses the same test as EmptyPathRefs; path and ID results are not told apart here.
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.RemoveEmptyReference));
        }

        /// <summary>
        /// Filter for empty or not defined ID attribute
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        /// <returns>list of validation results</returns>
        public static IEnumerable<ValidationElement> MissingIDs(this IEnumerable<ValidationElement> validationResult)
        {
            // Missing IDs and duplicate IDs are selected by separate repair flags, so a result
            // shows up in both only if it offers both repairs.
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.GenerateUniqueIDWhenEmpty));
        }
		
		/// <summary>
        /// Filter for duplicated object IDs
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        /// <returns>list of validation results</returns>
        public static IEnumerable<ValidationElement> NotUniqueIDs(this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.GenerateUniqueIDForDoubles));
        }

        /// <summary>
        /// Not referenced or oversized alias attributes
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        /// <returns>list of validation results</returns>
        public static IEnumerable<ValidationElement> UnidentifiedAlias(this IEnumerable<ValidationElement> validationResult)
        {
            // Both the validation kind and the path-reference option must be present; either alone
            // is not enough.
            return validationResult.Where(v => v.ValidationType == ValidationTypeEnum.MissingAliasReferenceValidation && v.AvailableRepairOptions.HasFlag(RepairTypeEnum.PathReferenceOption));
        }

        /// <summary>
        /// Alias attributes without references
        /// </summary>
        /// <param name="validationResult">The validation result</param>
        /// <returns>list of validation results</returns>
        public static IEnumerable<ValidationElement> UselessAlias(this IEnumerable<ValidationElement> validationResult)
        {
            // Selected only by the alias-removal repair option, whatever the validation kind.
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.RemoveAlias));
        }
    }

}
