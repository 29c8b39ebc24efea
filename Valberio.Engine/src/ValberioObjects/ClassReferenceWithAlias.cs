/*
 * Builds a class reference string, prefixing a non-empty alias with "@": alias "lib" and "A/B"
 * give "lib@A/B".
 */
namespace Valberio.Engine.ValberioObjects
{
    public static class ClassReferenceWithAlias
    {
        public static string ClassReference(string classReference, string alias = null)
        {
            if (!string.IsNullOrEmpty(alias))
            {
                return alias + "@" + classReference;
            }

            return classReference;
        }
    }
}
