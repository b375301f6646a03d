/*
 * Registers the web UI's services with the dependency injection container. Most are scoped, so
 * each circuit gets its own clock, navigation, dialog, notification, file, report and view-model
 * instances. A few are transient (function, save and Graph services), and two are singletons (the
 * service-provider accessor and the internal clipboard). LoadRelatedModules pulls in ServiceModule
 * and then re-registers two service types after it, because a single resolution returns the last
 * registration for a type.
 */
using Cards.Graph;
using Cards.Services;
using Cards.Services.Files;
using Cards.Services.Local;
using Cards.Services.Web;
using Radzen;
using DevExpress.Blazor;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Services;
using Microsoft.Extensions.DependencyInjection;
using Dorririo.UI.Bids.Recap;
using Dorririo.UI.Clock;
using Dorririo.UI.Hosting;
using Dorririo.UI.Services;
using Dorririo.UI.Shell;
using Dorririo.UI.Tasks;
using Dorririo.UI.ViewModels;
using Dorririo.ViewModels.Abstractions;
using Dorririo.ViewModels.Tasks;
using Dorririo.ViewModels.WorkScope;
using Calteto.Blazor;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;
using ClipboardService = Calteto.Blazor.ClipboardService;

namespace Dorririo.UI
{
    /// <summary>
    /// Container module for the web UI; the container calls its two overrides to fill the service
    /// collection.
    /// </summary>
    public class DorririoUIModule : DIModule
    {
        protected override void Load(IServiceCollection builder)
        {
            builder.AddScoped<IClockOperationService, LocalClockOperationService>();

            // Singleton, so one accessor lives for the whole application rather than one per
            // circuit like the scoped registrations around it.
            builder.AddSingleton<IServiceProviderAccessor, SingletonServiceProvider>();

            builder.AddScoped<ILocator, ScopedLocator>();

            // Scoped, so every view model resolved in the same scope shares this one messenger
            // instance.
            builder.AddScoped<TMessenger>();

            builder.AddScoped<IActiveEmployeeService, ActiveEmployeeService>();

            builder.AddScoped<IClockService, ClockService>();
            builder.AddScoped<AutoCompleteService>();

            // FunctionsService is registered transient under two interfaces, so resolving
            // IFunctionService and ISaveService yields two separate FunctionsService objects that
            // share no instance state.
            builder.AddTransient<IFunctionService, FunctionsService>();
            builder.AddTransient<ISaveService, FunctionsService>();

            builder.AddScoped<IUiNotifier, BlazorUiNotifier>();
            builder.AddScoped<INavigationService, BlazorNavigationService>();
            builder.AddScoped<IHostDialogService, BlazorHostDialogService>();
            // The fully qualified name pins this registration to the ViewModels abstraction of
            // IBusyService.
            builder.AddScoped<Dorririo.ViewModels.Abstractions.IBusyService, BlazorBusyServiceAdapter>();

            builder.AddScoped<DocumentTasksLogic>();
            builder.AddScoped<DocumentScopeLogic>();

            // Transient: each injection gets a fresh Graph service instance.
            builder.AddTransient<TeamsGraphService>();
            builder.AddTransient<EmailGraphService>();

            // The JS helpers are scoped per circuit, like ClipboardService below: each holds its
            // circuit's JS runtime (as Calteto.Blazor's AddCaltetoServices registers them).
            builder.AddScoped<JSKeyboardService>();
            builder.AddScoped<CaltetoJsInterop>();
            builder.AddScoped<ClipboardService>();
            // View models are scoped, so components that inject the same view model within one
            // circuit share one instance, and its state lasts as long as that scope.
            builder.AddScoped<JobInfoViewModel>();
            builder.AddScoped<SOVTakeoffViewModel>();
            builder.AddScoped<BidsViewModel>();
            builder.AddScoped<BidTakeoffViewModel>();
            builder.AddScoped<BidTasksViewModel>();
            builder.AddScoped<JobTasksViewModel>();
            builder.AddScoped<JobScopeViewModel>();
            builder.AddScoped<BlazorBrowserService>();
            builder.AddScoped<BidReportLayoutLoader>();
            builder.AddScoped<ClientBidReportService>();
            builder.AddScoped<BidReportViewerState>();

            // These are two separate registrations, so resolving IReportProviderAsync and
            // BidReportProvider in one scope gives two distinct BidReportProvider instances.
            builder.AddScoped<IReportProviderAsync, BidReportProvider>();
            builder.AddScoped<BidReportProvider>();
            builder.AddScoped<JobManagerViewModel>();
            builder.AddScoped<BidManagerViewModel>();
            builder.AddScoped<MyBidManagerViewModel>();
            builder.AddScoped<IBidRecapDataSource, BidRecapDataSource>();
            builder.AddScoped<BidsOverviewViewModel>();
            builder.AddScoped<ScopeSnippetViewModel>();
            builder.AddScoped<BiddingRatesViewModel>();
            builder.AddScoped<ITaskGlueSearchFactory, WebTaskGlueSearchFactory>();
            builder.AddScoped<ITaskDocumentActions, WebTaskDocumentActions>();
            builder.AddScoped<ITaskFilePicker, WebTaskFilePicker>();
            builder.AddScoped<TaskManagerViewModel>();
            builder.AddScoped<MyTaskManagerViewModel>();
            builder.AddScoped<FollowupTasksViewModel>();
            builder.AddScoped<ScopeManagerViewModel>();
            builder.AddScoped<MyScopeManagerViewModel>();
            builder.AddScoped<WorkScopeDetailViewModel>();
            builder.AddScoped<PurchaseOrderWorkbench>();
            builder.AddScoped<PoViewModel>();
            builder.AddScoped<WorkOrderViewModel>();
            builder.AddScoped<ShipperManagerViewModel>();
            builder.AddScoped<ShipperViewModel>();
            builder.AddScoped<InventoryViewModel>();
            builder.AddScoped<VendorEditorViewModel>();
            builder.AddScoped<FindPoItemsViewModel>();
            builder.AddScoped<MaterialTypesViewModel>();
            builder.AddScoped<MaterialSizesViewModel>();
            builder.AddScoped<TestReportViewModel>();
            builder.AddScoped<JobAuditViewModel>();
            builder.AddScoped<SubmittalManagerViewModel>();
            builder.AddScoped<JobBillingsManagerViewModel>();
            builder.AddScoped<CustomerEditorViewModel>();
            builder.AddScoped<ImportJobViewModel>();
            builder.AddScoped<ImportBillingViewModel>();
            builder.AddScoped<FindShipperItemsViewModel>();
            // The Unavailable implementations are bound here, so view models that depend on these
            // host interfaces still resolve in the web UI.
            builder.AddScoped<INestingSandboxHost, UnavailableNestingSandboxHost>();
            builder.AddScoped<IQuickSearchDesktop, UnavailableQuickSearchDesktop>();

            // File open and save go through the browser-based implementations for this host.
            builder.AddScoped<IFileOpenService, BrowserFileOpenService>();
            builder.AddScoped<IFileOpenNotifier, UiFileOpenNotifier>();
            builder.AddScoped<IFileSaveService, BrowserFileSaveService>();
            builder.AddScoped<NestingSandboxViewModel>();
            builder.AddScoped<JobTypeViewModel>();
            builder.AddScoped<JobFolderTemplateViewModel>();
            builder.AddScoped<StandardJobRequirementsViewModel>();
            builder.AddScoped<TimeCardViewModel>();
            builder.AddScoped<WebClockPunchScreen>();
            builder.AddScoped<TimeTicketsViewModel>();
            builder.AddScoped<RemoteTimeTicketsViewModel>();
            builder.AddScoped<LaborViewModel>();
            builder.AddScoped<EmployeesViewModel>();
            builder.AddScoped<TemplatesViewModel>();
            builder.AddScoped<MultiReportPrinterViewModel>();
            builder.AddScoped<WpsManagerViewModel>();
            builder.AddScoped<WeldingManagerViewModel>();
            builder.AddScoped<UserManagerViewModel>();
            builder.AddScoped<ComputerVersionViewModel>();
            builder.AddScoped<PermissionTestViewModel>();
            builder.AddScoped<CompanyViewModel>();
            builder.AddScoped<DatabaseMaintenanceViewModel>();
            builder.AddScoped<LocalSettingsViewModel>();
            builder.AddScoped<SystemDateViewModel>();
            // Reports host is bound to its Unavailable implementation, as with the nesting sandbox
            // and quick-search desktop hosts above.
            builder.AddScoped<IReportsHost, UnavailableReportsHost>();
            builder.AddScoped<ReportSelectionViewModel>();
            builder.AddScoped<QuickSearchViewModel>();
            // Scoped, so each circuit gets its own quick-search settings store instance.
            builder.AddScoped<IQuickSearchSettingsStore, MemoryQuickSearchSettingsStore>();
            builder.AddScoped<IShellDocumentResolver, SearchShellDocumentResolver>();
            builder.AddScoped<IShellUrlSync, NavigationShellUrlSync>();
            builder.AddScoped<ShellTabService>();
            builder.AddScoped<StatusSink>();
            builder.AddScoped<NotificationsViewModel>();
            builder.AddScoped<INotificationNavigation, NotificationNavigation>();
            builder.AddScoped<INotificationTaskOpener, NotificationTaskOpener>();
            // The factory resolves the concrete InternalClipboardService. That type must be
            // registered elsewhere in the container, or GetRequiredService throws on the first
            // resolution of the interface. Because this registration is a singleton, the factory
            // runs once, and every later request for the interface returns that same object.
            builder.AddSingleton<IInternalClipboardService>(sp => sp.GetRequiredService<InternalClipboardService>());
            // Adds the DevExpress Blazor component services the UI's DevExpress components need.
            builder.AddDevExpressBlazor();
            // Adds the Radzen component services the UI's Radzen components need.
            builder.AddRadzenComponents();
            // Calls the base hook after this module's own registrations. Any registration it adds
            // for a type already registered here comes later and wins single resolutions.
            base.Load(builder);
        }

        /// <summary>
        /// Loads the shared ServiceModule, then re-registers the service types whose ServiceModule
        /// versions do not fit a per-circuit web host.
        /// </summary>
        protected override void LoadRelatedModules(IServiceCollection builder)
        {
            // ServiceModule must be loaded before the two registrations below. A later
            // registration for the same service type is the one returned when a single instance is
            // resolved.
            DIModuleEX.LoadModule<ServiceModule>(builder, true);
            // Registered after ServiceModule, whose desktop IBrowserService (Process.Start) would win otherwise;
            // ServiceModule also registers IErrorService, so this module does not.
            builder.AddScoped<IBrowserService, BlazorBrowserServiceAdapter>();
            // The keyed repositories are one set per circuit, shared by its tabs (TabRepositoryCache): ServiceModule's
            // app-wide cache would hand every circuit the first one's repositories, bound to its ended scope.
            builder.AddScoped(typeof(IKeyedServiceCache<>), typeof(KeyedServiceCache<>));
        }

    }
}
