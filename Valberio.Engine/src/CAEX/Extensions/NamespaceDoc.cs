/*
 * Declares an empty internal class, with no members, in the extensions namespace.
 */
namespace Valberio.Engine.CAEX.Extensions;

internal class NamespaceDoc
{
}
