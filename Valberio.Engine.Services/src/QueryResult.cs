/*
 * Forwards whole-document reference queries to the query service registered with ServiceLocator,
 * handing it the document's CAEXFile.
 */
using Valberio.Engine.CAEX;
using Valberio.Engine.Services.Interfaces;

namespace Valberio.Engine.Services
{
    /// <summary>
    /// Whole-document queries of the registered query service.
    /// </summary>
    public static class QueryResult
    {
        /// <summary>
        /// Unlike the three methods below, this is not an extension method, so it is called as
        /// QueryResult.ElementsWithAliasReference(document, alias).
        /// </summary>
        public static IEnumerable<ICAEXReference> ElementsWithAliasReference(CAEXDocument document, string alias) =>
            ServiceLocator.QueryService.ElementsWithAliasReference(document.CAEXFile, alias);

        /// <summary>
        /// A null document throws a NullReferenceException when CAEXFile is read, before the query
        /// service is reached.
        /// </summary>
        public static ILookup<string, ICAEXReference> AllElementsWithAliasReference(this CAEXDocument document) =>
            ServiceLocator.QueryService.AllElementsWithAliasReference(document.CAEXFile);

        public static ILookup<string, ICAEXReference> AllElementsWithIDReference(this CAEXDocument document) =>
            ServiceLocator.QueryService.AllElementsWithIDReference(document.CAEXFile);

        public static ILookup<string, ICAEXReference> AllElementsWithCAEXPathReference(this CAEXDocument document) =>
            ServiceLocator.QueryService.AllElementsWithCAEXPathReference(document.CAEXFile);
    }
}
