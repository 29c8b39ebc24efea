/*
 * Filters a sequence of validation elements into views, either by the kind of check or by the
 * repair it offers. Some filters compare ValidationType for equality, so an element matches at
 * most one of them. The others test bits of the AvailableRepairOptions flags, so an element with
 * several repair options appears in several of those views. Every method wraps Enumerable.Where,
 * so the filter runs only when the result is enumerated, and each enumeration rereads the source.
 * The views can be chained, for example ClassPathValidationResults followed by Repairable.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valberio.Engine.Services
{
    /// <summary>
    /// The class is static so its methods can be extension methods. A null source makes Where throw
    /// ArgumentNullException as soon as a method is called, not later when the result is
    /// enumerated.
    /// </summary>
    public static class ValidationResult
    {
        public static IEnumerable<ValidationElement> AliasReferenceValidationResults (this IEnumerable<ValidationElement> validationResult)
        {
            // This matches by the kind of check only, whatever repair options the element has;
            // UnidentifiedAlias narrows this set further.
            return validationResult.Where(v => v.ValidationType == ValidationTypeEnum.MissingAliasReferenceValidation);
        }

        public static IEnumerable<ValidationElement> ClassPathValidationResults (this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.ValidationType == ValidationTypeEnum.ClassPathValidation);
        }

        public static IEnumerable<ValidationElement> IDReferenceValidationResults (this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.ValidationType == ValidationTypeEnum.IDReferenceValidation);

        }

        public static IEnumerable<ValidationElement> PathReferenceValidationResults (this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.ValidationType == ValidationTypeEnum.PathReferenceValidation);
        }

        public static IEnumerable<ValidationElement> IDValidationResults (this IEnumerable<ValidationElement> validationResult)
        {
            // This is an equality test on the type, so an element typed IDValidation is returned
            // here but not by IDReferenceValidationResults.
            return validationResult.Where(v => v.ValidationType == ValidationTypeEnum.IDValidation);
        }

        public static IEnumerable<ValidationElement> MetaDataValidationResults (this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.ValidationType == ValidationTypeEnum.QuaviFenMetaDataValidation);
        }

        public static IEnumerable<ValidationElement> InvalidQuaviFenVersion (this IEnumerable<ValidationElement> validationResult)
        {
            // HasFlag is true when the CreateQuaviFenVersion bit is set, even if other repair
            // options are set too. RepairTypeEnum.None is never matched this way unless None is
            // itself a nonzero bit.
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.CreateQuaviFenVersion));
        }

        public static IEnumerable<ValidationElement> InvalidSchemaVersion(this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.SetSchemaVersion));
        }

        public static IEnumerable<ValidationElement> MissingDocumentSourceInformation (this IEnumerable<ValidationElement> validationResult)
        {
            // An element passes if it has either bit or both. HasFlag on the combined value would
            // instead require both bits. For example, an element offering only CreateWriterHeader
            // passes here but would fail that HasFlag test.
            return validationResult.Where(v => (v.AvailableRepairOptions & (RepairTypeEnum.CreateWriterHeader | RepairTypeEnum.CreateSourceDocumentInformation)) != 0);
        }

        public static IEnumerable<ValidationElement> InvalidIDs (this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.GenerateValidGUID));
        }

        public static IEnumerable<ValidationElement> NotUniquePath (this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.RenameClassPathForDoubles));
        }

        public static IEnumerable<ValidationElement> Repairable(this IEnumerable<ValidationElement> validationResult)
        {
            // Repairable and NotRepairable split any sequence into two disjoint parts whose counts
            // add up to the source count, because each element's options either equal None or do
            // not.
            return validationResult.Where(v => v.AvailableRepairOptions != RepairTypeEnum.None);
        }

        public static IEnumerable<ValidationElement> NotRepairable (this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.AvailableRepairOptions == RepairTypeEnum.None);
        }

        public static IEnumerable<ValidationElement> UnresolvedIDRefs (this IEnumerable<ValidationElement> validationResult)
        {
            // Only the flag is tested, so elements of any ValidationType that offer this removal
            // are included.
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.RemoveUnresolvedIDReference));
        }

        public static IEnumerable<ValidationElement> UnresolvedPathRefs (this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.RemoveUnresolvedPathReference));
        }

        public static IEnumerable<ValidationElement> EmptyPathRefs(this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.RemoveEmptyReference));
        }

        public static IEnumerable<ValidationElement> EmptyIDRefs (this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.RemoveEmptyReference));
        }

        public static IEnumerable<ValidationElement> MissingIDs (this IEnumerable<ValidationElement> validationResult)
        {
            // MissingIDs and NotUniqueIDs test different bits, so an element flagged for both
            // repairs is returned by each of them.
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.GenerateUniqueIDWhenEmpty));
        }

        public static IEnumerable<ValidationElement> NotUniqueIDs (this IEnumerable<ValidationElement> validationResult)
        {
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.GenerateUniqueIDForDoubles));
        }

        public static IEnumerable<ValidationElement> UnidentifiedAlias (this IEnumerable<ValidationElement> validationResult)
        {
            // Both conditions must hold, so the result is the overlap of
            // AliasReferenceValidationResults and UnresolvedPathRefs taken over the same source.
            return validationResult.Where(v => v.ValidationType == ValidationTypeEnum.MissingAliasReferenceValidation && v.AvailableRepairOptions.HasFlag(RepairTypeEnum.RemoveUnresolvedPathReference));
        }

        public static IEnumerable<ValidationElement> UselessAlias(this IEnumerable<ValidationElement> validationResult)
        {
            // This keeps elements that offer alias removal, whatever other repair bits they also
            // carry.
            return validationResult.Where(v => v.AvailableRepairOptions.HasFlag(RepairTypeEnum.RemoveAlias));
        }

    }
}
