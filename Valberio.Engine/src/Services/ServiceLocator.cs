/*
 * Keeps a process-wide registry of engine services, keyed by the name of the type argument given
 * at registration. One lock guards both the dictionary and the set of services started through
 * BeginService. The static constructor registers a default query service first, so IQuery resolves
 * before anything else is registered, and UnRegister puts it back when an IQuery is removed.
 * Lookups try the type name first and then scan for any registered instance of the requested type.
 * Registering a schema-transform service also hooks its start and end events, so the handlers here
 * convert and finalize the documents.
 */
using Valberio.Engine.Services.Interfaces;

namespace Valberio.Engine.Services
{
    public static class ServiceLocator
    {
        #region Fields

        private static readonly object _lock = new();

        /// <summary>
        /// Keys are the short name of the generic argument passed to Register, not the service's
        /// runtime type, so one object registered under two different interfaces is stored twice.
        /// </summary>
        internal static readonly Dictionary<string, IAMLService> ServicesDictionary = [];

        /// <summary>The default implementation of IQuery (read-only - can NOT be changed)</summary>
        private static readonly IQuery _defaultQueryService;

        /// <summary>
        /// Holds only the services that BeginService created, so EndService unregisters just those
        /// and leaves services registered by other code in place.
        /// </summary>
        private static readonly HashSet<IAMLService> _startedServices = [];

        #endregion

        #region Constructors

        static ServiceLocator()
        {
            _defaultQueryService = new QueryService();
            Register(_defaultQueryService);
        }

        #endregion

        #region Properties

        public static IAutoUpdate AutoUpdateService => GetService<IAutoUpdate>();

        public static IExternalReferenceResolver ExternalReferenceResolverService => GetService<IExternalReferenceResolver>();

        public static IQuery QueryService => GetService<IQuery>();

        public static IUndoRedo UndoRedoService => GetService<IUndoRedo>();

        public static IUniqueName UniqueNameService => GetService<IUniqueName>();

        internal static QueryService DefaultQueryService => (QueryService)_defaultQueryService;
        #endregion

        #region Methods
        /// <summary>
        /// Reuses an existing service of type T if there is one; only a newly created service is
        /// recorded as started. Resume runs outside the lock and is called for a reused service as
        /// well.
        /// </summary>
        public static void BeginService<T>(Func<T> register, out T service) where T : IAMLService
        {
            lock (_lock)
            {
                service = GetService<T>();
                if (service == null)
                {
                    service = register();
                    _ = _startedServices.Add(service);
                }
            }
            if (service is ISuspendable startService)
            {
                startService.Resume();
            }
        }

        public static void EndService(Action unregister, IAMLService service)
        {
            lock (_lock)
            {
                if (_startedServices.Remove(service))
                {
                    unregister();
                }
            }
        }

        public static T GetService<T>() where T : IAMLService
        {
            lock (_lock)
            {
                // Example: a service registered as Register<IQuery>(x) is found here by
                // GetService<IQuery>(); if it was registered under a concrete type name, the scan
                // below finds it instead.
                if (ServicesDictionary.TryGetValue(typeof(T).Name, out IAMLService? value))
                {
                    return (T)value;
                }
                if (ServicesDictionary.Values.Count > 0)
                {
                    IAMLService? service = ServicesDictionary.Values.FirstOrDefault(s => s is T);
                    if (service != null)
                    {
                        return (T)service;
                    }
                }
            }
            // This is the default of T, which is null for interface and class types when nothing
            // matches, so the property shortcuts above can return null.
            return default;
        }

        public static void Register<T>(T service) where T : IAMLService
        {
            lock (_lock)
            {
                ServicesDictionary[typeof(T).Name] = service;
            }

            if (service is ISchemaTransform transform)
            {
                // Removed first, so that registering the same service again does not subscribe twice.
                transform.TransformationStarted -= Transform_TransformationStarted;
                transform.TransformationEnded -= Transform_TransformationEnded;
                transform.TransformationStarted += Transform_TransformationStarted;
                transform.TransformationEnded += Transform_TransformationEnded;
            }
        }

        /// <summary>
        /// The default query service is never removed; asking to unregister it returns null.
        /// Removing any other IQuery puts the default back under the interface name, unless another
        /// IQuery is registered there, so QueryService never becomes null.
        /// </summary>
        public static IAMLService UnRegister<T>() where T : IAMLService
        {
            IAMLService? service = null;
            lock (_lock)
            {
                if (ServicesDictionary.TryGetValue(typeof(T).Name, out service))
                {
                    if (service.Equals(_defaultQueryService))
                    {
                        service = null;
                    }
                    else
                    {
                        _ = ServicesDictionary.Remove(typeof(T).Name);
                        if (service is IQuery && !ServicesDictionary.ContainsKey(nameof(IQuery)))
                        {
                            Register(_defaultQueryService);
                        }
                        else if (service is ISchemaTransform transform)
                        {
                            transform.TransformationStarted -= Transform_TransformationStarted;
                            transform.TransformationEnded -= Transform_TransformationEnded;
                        }
                    }
                }
            }

            return service;
        }

        private static void Transform_TransformationEnded(object? sender, SchemaTransformationEventArgs e) => e.TargetDocument.FinalizeSchemaTransformation();

        /// <summary>
        /// Converts the source document to the target schema and stores the result in the event
        /// arguments as TargetDocument.
        /// </summary>
        private static void Transform_TransformationStarted(object? sender, SchemaTransformationEventArgs e) => e.TargetDocument = e.SourceDocument.TransformToSchema(e.TargetSchema);
        #endregion
    }
}
