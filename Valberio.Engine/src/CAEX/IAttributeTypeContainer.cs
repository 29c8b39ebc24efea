/*
 * Describes a CAEX object that holds attribute families, which can be enumerated directly or
 * reached as a sequence.
 */
using System.Collections.Generic;

namespace Valberio.Engine.CAEX
{
    public interface IAttributeTypeContainer : ICAEXObject, IEnumerable<AttributeFamilyType>
    {
        CAEXSequenceOfCAEXObjectsWithReference<AttributeFamilyType> AttributeType { get; }
    }
}
