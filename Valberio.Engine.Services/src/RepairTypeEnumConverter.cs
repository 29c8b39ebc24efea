/*
 * Turns a RepairTypeEnum value into a short display text for its repair action. The flags are
 * tested one after another, and the text of the first flag found is returned. A value that
 * combines several flags is therefore described only by the earliest tested one. Several flags
 * share the same text.
 */
namespace Valberio.Engine.Services
{
	public static class RepairTypeEnumConverter
	{
		public static string RepairTypeDescription(this RepairTypeEnum repairOption)
		{
			// The order of these checks decides the result. For example, a value holding both
			// GenerateNameWhenEmpty and RemoveAlias returns "Generate new name", because that flag
			// is tested first.
			if (repairOption.HasFlag(RepairTypeEnum.GenerateUniqueIDWhenEmpty))
				return "Generate unique ID";

			if (repairOption.HasFlag(RepairTypeEnum.GenerateUniqueIDForDoubles))
				return "Generate unique ID";

			if (repairOption.HasFlag(RepairTypeEnum.GenerateNameWhenEmpty))
				return "Generate new name";

			if (repairOption.HasFlag(RepairTypeEnum.GenerateUniqueName))
				return "Generate new unique name";

			if (repairOption.HasFlag(RepairTypeEnum.RemoveEmptyReference))
				return "Remove reference";

			// The ID and path reference options both give the same text as RemoveEmptyReference.
			if (repairOption.HasFlag(RepairTypeEnum.IDReferenceOption))
				return "Remove reference";

			if (repairOption.HasFlag(RepairTypeEnum.PathReferenceOption))
				return "Remove reference";

			if (repairOption.HasFlag(RepairTypeEnum.RemoveAlias))
				return "Remove alias";

			if (repairOption.HasFlag(RepairTypeEnum.RemoveElement))
				return "Remove element";

			if (repairOption.HasFlag(RepairTypeEnum.RemoveElementNotInScope))
				return "Remove element";

			if (repairOption.HasFlag(RepairTypeEnum.RenameClassPathForDoubles))
				return "Generate unique name";

			if (repairOption.HasFlag(RepairTypeEnum.CreateSourceDocumentInformation))
				return "Generate source document information";

			if (repairOption.HasFlag(RepairTypeEnum.SetSchemaVersion))
				return "Set schema version";

			if (repairOption.HasFlag(RepairTypeEnum.GenerateValidGUID))
				return "Generate valid ID";

			if (repairOption.HasFlag(RepairTypeEnum.CreateWriterHeader))
				return "Generate writer header";

			if (repairOption.HasFlag(RepairTypeEnum.CreateQuaviFenVersion))
				return "Set QuaviFen version";

			if (repairOption.HasFlag(RepairTypeEnum.ChangeFileURL))
				return "Change file URL to relative path";

			if (repairOption.HasFlag(RepairTypeEnum.RemoveUnresolvedNameReference))
				return "Remove the unresolved reference with this name";

			if (repairOption.HasFlag(RepairTypeEnum.None))
				return "No option";

			// Reached only when none of the tested flags matched; it returns the enum's own string
			// form.
			return repairOption.ToString();
		}
	}
}
