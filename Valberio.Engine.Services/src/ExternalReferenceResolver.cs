using Valberio.Engine.CAEX;
using Valberio.Engine.Services.Generique;
using Valberio.Engine.Services.Interfaces;

namespace Valberio.Engine.Services
{
    /// <summary>
    /// Loads the documents that external references point at, each once, and shares them between
    /// the documents that use them; a document is unloaded when no document uses it any more.
    /// </summary>
    public class ExternalReferenceResolver : IExternalReferenceResolver, IXMLExternalUnload
    {
        private static readonly HttpClient WebClient = new();
        private readonly ExternalDocumentRegistry _registry = new();

        private ExternalReferenceResolver()
        {
        }

        public static ExternalReferenceResolver Register()
        {
            var service = new ExternalReferenceResolver();
            ServiceLocator.Register<IExternalReferenceResolver>(service);
            return service;
        }

        public static void UnRegister() => ServiceLocator.UnRegister<IExternalReferenceResolver>();

        /// <summary>
        /// The document of the external reference, loaded from its path (relative to the using
        /// document's file) unless it is loaded already.
        /// </summary>
        public (CAEXDocument document, string message) LoadOrGetReferencedDocument(ExternalReferenceType externalReference)
        {
            var (document, message) = _registry.GetFromExternalReference(externalReference);
            if (document != null || message != null)
                return (document, message);

            var filePath = FilePath(externalReference);
            if (!File.Exists(filePath))
                return (null, $"The file '{filePath}' of the external reference '{externalReference.Alias}' does not exist");

            var usingDocument = _registry.GetFromName(externalReference.CAEXDocument.CAEXFile.FileName);
            return (_registry.Load(usingDocument, externalReference.Path, CAEXDocument.LoadFromFile(filePath)).CAEXDocument, null);
        }

        public void UnloadExternalDocument(ExternalReferenceType externalReference) =>
            _registry.Unload(_registry.GetFromURL(externalReference?.Path)?.DocumentName);

        public static Task<HttpResponseMessage> GetResponseFromWebServerAsync(Uri uri) => WebClient.GetAsync(uri);

        private static string FilePath(ExternalReferenceType externalReference)
        {
            var path = externalReference.Path;
            if (Uri.TryCreate(path, UriKind.Absolute, out var uri) && uri.IsFile)
                return uri.LocalPath;
            var folder = Path.GetDirectoryName(externalReference.CAEXDocument.FilePath ?? "") ?? "";
            return Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(path)));
        }

        /// <summary>
        /// Runs code without the current synchronization context, so that waiting on a task does not deadlock.
        /// </summary>
        public sealed class NoSynchronizationContextScope : IDisposable
        {
            private readonly SynchronizationContext _context;

            private NoSynchronizationContextScope(SynchronizationContext context)
            {
                _context = context;
            }

            public static IDisposable Enter()
            {
                var scope = new NoSynchronizationContextScope(SynchronizationContext.Current);
                SynchronizationContext.SetSynchronizationContext(null);
                return scope;
            }

            public void Dispose() => SynchronizationContext.SetSynchronizationContext(_context);
        }
    }
}
