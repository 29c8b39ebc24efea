/*
 * Converts a CAEX document between the 2.15 and 3.0 schemas by running a downgrader or an upgrader
 * on the target document carried by the event arguments, with TransformationStarted and
 * TransformationEnded fired around the work. Register creates an instance and puts it in the
 * service locator as the schema transform, and UnRegister takes it out again. During a conversion,
 * auto update is switched off and undo/redo recording is paused for the target document; both are
 * restored before the method returns.
 */
using Valberio.Engine.CAEX;
using Valberio.Engine.Services.Interfaces;
using System;
using Valberio.Engine.Services.TransformatorService;
namespace Valberio.Engine.Services
{
    public class CAEXSchemaTransformer : ISchemaTransform, IAMLService
    {
        /// <summary>
        /// The constructor is internal, so code outside this assembly gets an instance through
        /// Register.
        /// </summary>
        internal CAEXSchemaTransformer()
        {
        }

        /// <summary>
        /// Each call builds a new instance and hands it to the service locator under
        /// ISchemaTransform.
        /// </summary>
        public static CAEXSchemaTransformer Register()
        {
            CAEXSchemaTransformer instance = new CAEXSchemaTransformer();
#pragma warning disable CS0618 // Type or member is obsolete - since it will will be phased out as part of the migration to service locator.In the meantime facilitating any migration off static
            ServiceLocator.Register<ISchemaTransform>(instance);
#pragma warning restore CS0618 // Type or member is obsolete
            return instance;
        }

        public static void UnRegister()
        {
#pragma warning disable CS0618 // Type or member is obsolete - since it will will be phased out as part of the migration to service locator.In the meantime facilitating any migration off static
            ServiceLocator.UnRegister<ISchemaTransform>();
#pragma warning restore CS0618 // Type or member is obsolete
        }

        public event EventHandler<SchemaTransformationEventArgs> TransformationStarted;
        public event EventHandler<SchemaTransformationEventArgs> TransformationEnded;

        /// <summary>
        /// Returns null for a null document or an unsupported schema pair, and the same instance
        /// when the document already has the target schema. For example, a 3.0 document with target
        /// 2.15 takes the downgrade branch.
        /// </summary>
        public CAEXDocument TransformTo(CAEXDocument document, CAEXDocument.CAEXSchema targetSchema)
        {
            if (document == null)
            {
                return null;
            }

            if (document.Schema == targetSchema)
            {
                return document;
            }

            // Check whether auto update was enabled and disable it
            bool autoUpdateEnabled = ServiceLocator.AutoUpdateService?.IsAutoUpdateEnabled ?? false;
            // The earlier state is kept in autoUpdateEnabled, so each later exit can switch auto
            // update back on. A missing service reads as false and is never touched.
            if (autoUpdateEnabled)
            {
                ServiceLocator.AutoUpdateService.IsAutoUpdateEnabled = false;
            }

            switch (targetSchema)
            {
                case CAEXDocument.CAEXSchema.CAEX2_15:
                    {
                        if (document.Schema == CAEXDocument.CAEXSchema.CAEX3_0)
                        {
                            SchemaTransformationEventArgs e = new SchemaTransformationEventArgs(document, CAEXDocument.CAEXSchema.CAEX2_15);
                            TransformationStarted?.Invoke(this, e);
                            // The downgrade runs only when the event arguments hold a target
                            // document. If they hold none, null is returned, but auto update is
                            // still restored.
                            if (e.TargetDocument != null)
                            {
                                CAEXSchemaDowngrader downgrader = new CAEXSchemaDowngrader();
                                // Resume is called only after TransformationEnded, so changes made
                                // by its handlers are not recorded either.
                                Valberio.Engine.Services.ServiceLocator.UndoRedoService?.Pause(e.TargetDocument);
                                downgrader.DowngradeToSchema215(e.TargetDocument);
                                TransformationEnded?.Invoke(this, e);
                                Valberio.Engine.Services.ServiceLocator.UndoRedoService?.Resume(e.TargetDocument);
                            }

                            if (autoUpdateEnabled)
                            {
                                ServiceLocator.AutoUpdateService.IsAutoUpdateEnabled = true;
                            }

                            return e.TargetDocument;
                        }
                    }
                    // The case is left when the source is not 3.0, for example a 2.15 document
                    // with target 2.15 that was not caught earlier, or another schema value.
                    break;
                case CAEXDocument.CAEXSchema.CAEX3_0:
                    {
                        if (document.Schema == CAEXDocument.CAEXSchema.CAEX2_15)
                        {
                            SchemaTransformationEventArgs e = new SchemaTransformationEventArgs(document, CAEXDocument.CAEXSchema.CAEX3_0);
                            TransformationStarted?.Invoke(this, e);
                            CAEXSchemaUpgrader upgrader = new CAEXSchemaUpgrader();
                            Valberio.Engine.Services.ServiceLocator.UndoRedoService?.Pause(e.TargetDocument);
                            upgrader.UpgradeToSchema30(e.TargetDocument);
                            TransformationEnded?.Invoke(this, e);
                            Valberio.Engine.Services.ServiceLocator.UndoRedoService?.Resume(e.TargetDocument);

                            if (autoUpdateEnabled)
                            {
                                ServiceLocator.AutoUpdateService.IsAutoUpdateEnabled = true;
                            }

                            return e.TargetDocument;
                        }
                    }
                    break;
            }

            // Every unhandled combination ends here. Auto update is restored before null is
            // returned.
            if (autoUpdateEnabled)
            {
                ServiceLocator.AutoUpdateService.IsAutoUpdateEnabled = true;
            }

            return null;
        }
    }
}
