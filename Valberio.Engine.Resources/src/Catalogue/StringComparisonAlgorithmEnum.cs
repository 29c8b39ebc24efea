/*
 * Lists the string comparison methods a caller can choose between.
 */
namespace Valberio.Engine.Resources.Catalogue;

public enum StringComparisonAlgorithmEnum
{
    Levensthein,
    PhoneticFuzzy,
    CharacterComparison,
    EndsWithStringComparer
}
