/*
 * Pairs an XElement with the kind of reference it holds.
 */
using System.Xml.Linq;
using static Valberio.Engine.Services.Lookup.LookupTables;

namespace Valberio.Engine.Services.Lookup
{
    internal record struct ElementWithReference(XElement Element, ReferenceTypeEnum RefType);
}
