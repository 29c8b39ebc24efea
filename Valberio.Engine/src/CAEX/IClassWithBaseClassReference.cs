/*
 * Describes CAEX classes that name their base class by a path string, with a generic form that
 * exposes the base class as a typed object.
 */
using System.Collections.Generic;

namespace Valberio.Engine.CAEX
{
    public interface IClassWithBaseClassReference : IObjectWithAttributes, ICAEXObject
    {
        string RefBaseClassPath { get; set; }
        string ReferencedClassName { get; }
        /// <summary>
        /// A hierarchy walk can include or skip externally referenced classes, and it includes them
        /// by default.
        /// </summary>
        Queue<T> GetReferenceHierarchy<T>(bool includeExternals = true)
             where T : IClassWithBaseClassReference;
    }

    public interface IClassWithBaseClassReference<T> : IClassWithBaseClassReference
        where T : CAEXObject
    {
        T BaseClass { get; set; }
        IEnumerable<T> GetReferenceHierarchy(bool includeExternals = true);
    }
}
