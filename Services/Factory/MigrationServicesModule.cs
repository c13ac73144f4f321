/*
 * Maps each service interface to the class that implements it for Autofac. The explicit
 * registrations come first: helpers, migrators, pre- and post-migrators, inventories, Teams and
 * Slack importers. A scan of this assembly then adds the connectors, taking every concrete class
 * in the Connectors.Migration and Connectors.Inventory namespaces and exposing it under each
 * Connectors.Contracts interface it implements, minus those its base class implements too. Nearly
 * all registrations are ExternallyOwned at Autofac's default lifetime, so each resolve builds a
 * new object that the container does not dispose. The two exceptions are the factory, shared
 * within a scope, and the Alfresco HTTP service, shared by the whole container.
 */
using System;
using System.Linq;
using Autofac;
using Cyrenex.SPMigrator.Alfresco.Services;
using Cyrenex.SPMigrator.Alfresco.Services.Contracts;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Contracts.ListContentMigration;
using Cyrenex.SPMigrator.Services.Helper;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.Services.SecurityManager;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;

namespace Cyrenex.SPMigrator.Services.Factory
{
    /// <summary>
    /// Registers the migration services, the connectors and the factory that gives them out. The
    /// program registers this module in its container; each run then begins a lifetime scope with
    /// its MigrationConfigPackage registered and resolves IMigrationBaseFactory in it.
    /// Services are owned by their callers, who dispose them (using blocks).
    /// </summary>
    public class MigrationServicesModule : Module
    {
        /// <summary>
        /// Autofac runs Load to add these registrations to the builder the module is registered
        /// with; a service the factory should give out needs a line here before the container is
        /// built.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // InstancePerLifetimeScope gives one factory per run scope. Autofac passes the
            // constructor the ILifetimeScope it is resolved in, along with the
            // MigrationConfigPackage registered in that scope, so GetInstance resolves from that
            // same run's scope.
            builder.RegisterType<MigrationBaseFactory>().As<IMigrationBaseFactory>().InstancePerLifetimeScope();
            // ExternallyOwned keeps Autofac from tracking or disposing the instance when the run's
            // scope ends, so an object handed out by GetInstance stays usable until its caller
            // disposes it, and disposing the scope does not dispose it a second time.
            builder.RegisterType<SKMigrationHelper>().As<ISKMigrationHelper>().ExternallyOwned();
            // The PowerShell scripts of the option dialogs (signs in with the run's connections).
            builder.RegisterType<Common.SKScriptGenerator>().As<Contracts.ISKScriptGenerator>().ExternallyOwned();

            // The Alfresco service is built anew on each resolve, while the HTTP service
            // registered next is SingleInstance. That object lives in the root container, one for
            // every run and every resolve, and Autofac disposes it only when the container itself
            // is disposed.
            builder.RegisterType<AlfrescoService>().As<IAlfrescoService>().ExternallyOwned();
            // The repository's REST client: one HTTP client for the program.
            builder.RegisterType<Alfresco.Services.Http.HttpService>().As<Alfresco.Services.Http.IHttpService>().SingleInstance();
            // The SharePoint list, file and item helpers and the list content migrators below are
            // each built anew per resolve, like every ExternallyOwned registration here.
            builder.RegisterType<SKListHelper>().As<ISKListHelper>().ExternallyOwned();
            builder.RegisterType<SKListFileHelper>().As<ISKListFileHelper>().ExternallyOwned();
            builder.RegisterType<SKListItemHelper>().As<ISKListItemHelper>().ExternallyOwned();
            builder.RegisterType<SKFileSystemToSPHelper>().As<ISKFileSystemToSPHelper>().ExternallyOwned();
            builder.RegisterType<SKListFileMigrator>().As<ISKListFileMigrator>().ExternallyOwned();
            builder.RegisterType<SKListFolderMigrator>().As<ISKListFolderMigrator>().ExternallyOwned();
            builder.RegisterType<SKListItemMigrator>().As<ISKListItemMigrator>().ExternallyOwned();
            builder.RegisterType<SKPermissionMigrator>().As<ISKPermissionMigrator>().ExternallyOwned();
            builder.RegisterType<SKCommonMigrator>().As<ISKCommonMigrator>().ExternallyOwned();
            builder.RegisterType<SKExcelToSPImporter>().As<ISKExcelToSPImporter>().ExternallyOwned();
            // The three bulk edit services (metadata update, import, export) are named relative to
            // this namespace and resolved through their own interfaces.
            builder.RegisterType<BulkEdit.SKBulkUpdateMetadata>().As<ISKBulkUpdateMetadata>().ExternallyOwned();
            builder.RegisterType<BulkEdit.SKBulkEditImport>().As<ISKBulkEditImport>().ExternallyOwned();
            builder.RegisterType<BulkEdit.SKBulkEditExport>().As<ISKBulkEditExport>().ExternallyOwned();
            builder.RegisterType<SKSecurityManager>().As<ISecurityManager>().ExternallyOwned();
            builder.RegisterType<PrincipalHelper>().As<IPrincipalHelper>().ExternallyOwned();
            builder.RegisterType<SKWebHelper>().As<ISKWebHelper>().ExternallyOwned();
            builder.RegisterType<SKListToExcelHelper>().As<ISKListToExcelHelper>().ExternallyOwned();
            builder.RegisterType<SKExportFileToFS>().As<ISKExportFileToFS>().ExternallyOwned();
            // The version migrator is named through the Implementation namespace and resolved as
            // ISKVersionMigrator.
            builder.RegisterType<Implementation.SKVersionMigrator>().As<ISKVersionMigrator>().ExternallyOwned();
            // SharePoint migration and imports (the migration screens): lists, webs, site collections, content, file system.
            builder.RegisterType<SKListMigrator>().As<ISKListMigrator>().ExternallyOwned();
            builder.RegisterType<SKWebMigrator>().As<ISKWebMigrator>().ExternallyOwned();
            builder.RegisterType<SKSiteCollectionMigrator>().As<ISKSiteCollectionMigrator>().ExternallyOwned();
            builder.RegisterType<SKContentMigrator>().As<ISKContentMigrator>().ExternallyOwned();
            builder.RegisterType<SKInfoPathFormDataMigrator>().As<ISKInfoPathFormDataMigrator>().ExternallyOwned();
            builder.RegisterType<SKListToSQLImport>().As<ISKListToSQLImport>().ExternallyOwned();
            builder.RegisterType<SKFileSystemToSPImporter>().As<ISKFileSystemToSPImporter>().ExternallyOwned();
            builder.RegisterType<SKImportFilesByPath>().As<ISKImportFilesByPath>().ExternallyOwned();
            builder.RegisterType<SKCloudToSPImport>().As<ISKCloudToSPImport>().ExternallyOwned();
            // SKCloudPostMigrator is resolved through the interface name ISKColudPostMigrator as
            // written here.
            builder.RegisterType<PostMigration.SKCloudPostMigrator>().As<Contracts.PostMigration.ISKColudPostMigrator>().ExternallyOwned();
            // The file system inventory here, and the SharePoint and content inventories further
            // down, are built per resolve like the migrators.
            builder.RegisterType<Inventory.SKFileSystemInventory>().As<Inventory.ISKFileSystemInventory>().ExternallyOwned();
            builder.RegisterType<PreMigration.SKFileSystemToSpPreMigrator>().As<Contracts.PreMigration.ISKFileSystemToSpPreMigrator>().ExternallyOwned();
            builder.RegisterType<PostMigration.SkFileSystemPostMigration>().As<Contracts.PostMigration.ISkFileSystemPostMigration>().ExternallyOwned();
            builder.RegisterType<SKExportFilesInfoToExcel>().As<ISKExportFilesInfoToExcel>().ExternallyOwned();
            // FSPrincipalManager here and FSPermissionManager at the end of the list are the two
            // FileSystem namespace services; both are owned and disposed by their callers.
            builder.RegisterType<FileSystem.FSPrincipalManager>().As<FileSystem.IFSPrincipalManager>().ExternallyOwned();
            builder.RegisterType<PostMigration.SKListPostMigrator>().As<Contracts.PostMigration.ISKListPostMigrator>().ExternallyOwned();
            builder.RegisterType<PostMigration.SKContentPostMigrator>().As<Contracts.PostMigration.ISKContentPostMigrator>().ExternallyOwned();
            builder.RegisterType<PreMigration.SKListItemPreMigrator>().As<Contracts.PreMigration.ISKListItemPreMigrator>().ExternallyOwned();
            // Site objects: users, groups and permission levels, with their pre-checks.
            builder.RegisterType<SKUserMigrator>().As<ISKUserMigrator>().ExternallyOwned();
            // SharePoint groups have their own migrator, separate from the user migrator above,
            // and share the user-or-group pre-check registered next.
            builder.RegisterType<SKSharePointGroupMigrator>().As<ISKSharePointGroupMigrator>().ExternallyOwned();
            builder.RegisterType<PreMigration.SKUserOrGroupPreMigrator>().As<Contracts.PreMigration.ISKUserOrGroupPreMigrator>().ExternallyOwned();
            builder.RegisterType<PreMigration.SKPermissionPreMigrator>().As<Contracts.PreMigration.ISKPermissionPreMigrator>().ExternallyOwned();
            builder.RegisterType<Inventory.SKSharePointInventory>().As<Inventory.ISKSharePointInventory>().ExternallyOwned();
            builder.RegisterType<Inventory.SPContentInventory>().As<Inventory.ISPContentInventory>().ExternallyOwned();
            // Site columns and content types, with their pre-check.
            builder.RegisterType<SKSiteColumnMigrator>().As<ISKSiteColumnMigrator>().ExternallyOwned();
            builder.RegisterType<SKContentTypeMigrator>().As<ISKContentTypeMigrator>().ExternallyOwned();
            builder.RegisterType<PreMigration.SKSiteColumnsContentTypePreMigrator>().As<Contracts.PreMigration.ISKSiteColumnsContentTypePreMigrator>().ExternallyOwned();
            // Workflows, with their pre- and post-checks.
            builder.RegisterType<SKWorkFlowMigrator>().As<ISKWorkFlowMigrator>().ExternallyOwned();
            builder.RegisterType<PreMigration.SKWorkflowPreMigrator>().As<Contracts.PreMigration.ISKWorkflowPreMigrator>().ExternallyOwned();
            builder.RegisterType<PostMigration.SKWorkflowPostMigrator>().As<Contracts.PostMigration.ISKWorkflowPostMigrator>().ExternallyOwned();
            // Taxonomy follows the same three-part pattern as workflows: a migrator, a
            // pre-migrator and a post-migrator, each under its own interface.
            builder.RegisterType<SKTaxonomyMigrator>().As<ISKTaxonomyMigrator>().ExternallyOwned();
            builder.RegisterType<PreMigration.SKTaxonomyPreMigrator>().As<Contracts.PreMigration.ISKTaxonomyPreMigrator>().ExternallyOwned();
            builder.RegisterType<PostMigration.SKTaxonomyPostMigrator>().As<Contracts.PostMigration.ISKTaxonomyPostMigrator>().ExternallyOwned();
            // Pre-checks of lists and webs, and the check after a web copy.
            builder.RegisterType<PreMigration.SKListPreMigrator>().As<Contracts.PreMigration.ISKListPreMigrator>().ExternallyOwned();
            builder.RegisterType<PreMigration.SKWebPreMigrator>().As<Contracts.PreMigration.ISKWebPreMigrator>().ExternallyOwned();
            // SKWebPostMigrator is resolved through IWebPostMigration.
            builder.RegisterType<PostMigration.SKWebPostMigrator>().As<Contracts.PostMigration.IWebPostMigration>().ExternallyOwned();
            // What the site copy options read from the destination farm.
            builder.RegisterType<SKPageRequestCalls>().As<ISKPageRequestCalls>().ExternallyOwned();
            // Teams and Slack migration (Graph and Slack clients at their configured addresses).
            builder.RegisterType<Cyrenex.SPMigrator.Teams.TeamsDataProvider>().As<Cyrenex.SPMigrator.Teams.Contracts.ITeamsDataProvider>().ExternallyOwned();
            // The Teams and Slack importers are written with full namespaces and resolved through
            // the interfaces in the Teams.Contracts namespace.
            builder.RegisterType<Cyrenex.SPMigrator.Teams.TeamsToTeamsImporter>().As<Cyrenex.SPMigrator.Teams.Contracts.ITeamsToTeamsImporter>().ExternallyOwned();
            builder.RegisterType<Cyrenex.SPMigrator.Teams.SKTenantGroupMigrator>().As<Cyrenex.SPMigrator.Teams.Contracts.ISKTenantGroupMigrator>().ExternallyOwned();
            builder.RegisterType<Cyrenex.SPMigrator.Teams.SlackToTeamsImporter>().As<Cyrenex.SPMigrator.Teams.Contracts.ISlackToTeamsImporter>().ExternallyOwned();
            builder.RegisterType<Cyrenex.SPMigrator.Teams.SKSlackDMMigrator>().As<Cyrenex.SPMigrator.Teams.Contracts.ISKSlackDMMigrator>().ExternallyOwned();
            builder.RegisterType<Cyrenex.SPMigrator.Teams.SKSlackFileMigrator>().As<Cyrenex.SPMigrator.Teams.Contracts.ISKSlackFileMigrator>().ExternallyOwned();
            builder.RegisterType<Cyrenex.SPMigrator.Teams.SKSharepointToTeamsImporter>().As<Cyrenex.SPMigrator.Teams.Contracts.ISKSharepointToTeamsImporter>().ExternallyOwned();
            builder.RegisterType<Cyrenex.SPMigrator.Teams.SKFileSystemToTeamsImporter>().As<Cyrenex.SPMigrator.Teams.Contracts.ISKFileSystemToTeamsImporter>().ExternallyOwned();
            // The Excel manager is registered here too, so helpers and screens can obtain
            // IExcelManager through the run's factory instead of constructing it.
            builder.RegisterType<Cyrenex.SPMigrator.Helper.ExcelUtility.ExcelManager>().As<Cyrenex.SPMigrator.Helper.ExcelUtility.IExcelManager>().ExternallyOwned();
            // The assembly scan after this line does not register these explicitly listed types:
            // it only takes classes from the Connectors namespaces and exposes them under
            // interfaces from Connectors.Contracts.
            builder.RegisterType<Cyrenex.SPMigrator.Services.FileSystem.FSPermissionManager>().As<Cyrenex.SPMigrator.Services.FileSystem.IFSPermissionManager>().ExternallyOwned();

            // The connectors (ISCContentMigrator, ISCListMigrator, IAlfrescoContentMigrator ...):
            // each class is registered for the interfaces it declares itself, not those it only
            // inherits, so ISCContentMigrator resolves to SCContentMigrator and not to
            // AlfrescoContentMigrator, which derives from it.
            builder.RegisterAssemblyTypes(ThisAssembly)
                .Where(t => t.IsClass && !t.IsAbstract && t.Namespace != null
                            && (t.Namespace.StartsWith("Cyrenex.SPMigrator.Connectors.Migration") || t.Namespace.StartsWith("Cyrenex.SPMigrator.Connectors.Inventory")))
                .As(t => t.GetInterfaces().Where(i => i.Namespace != null && i.Namespace.StartsWith("Cyrenex.SPMigrator.Connectors.Contracts")
                                                      && (t.BaseType == null || !i.IsAssignableFrom(t.BaseType))))
                .ExternallyOwned();
        }
    }
}
