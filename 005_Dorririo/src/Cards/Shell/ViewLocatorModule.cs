/*
 * Registers the desktop shell's services and view models into one IServiceCollection, so the WPF
 * window and the Blazor pages it hosts resolve from the same container. Load first runs the base
 * module's registrations, then adds its own, then hands the Blazor page view models and the report
 * types to two private helpers. Lifetimes differ on purpose: singletons are shared for the app's
 * life, transients are new on each resolve, and scoped services are shared only within one DI
 * scope. Load also sets two static hooks, the global dispatcher and the error callback, as a side
 * effect of registration. LoadRelatedModules adds the service module before the base module's
 * related modules.
 */
using Cards.Authentication.Client;
using Cards.Documents;
using Cards.Documents.Authorization;
using Cards.Graph;
using Cards.Material;
using Cards.Reports;
using Cards.Services;
using Cards.Services.Files;
using Cards.Services.Local;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Kiota.Abstractions.Authentication;
using MudBlazor.Services;
using Radzen;
using DorriRio;
using DorriRio.Bids;
using DorriRio.Blazor;
using DorriRio.Jobs;
using DorriRio.Material;
using DorriRio.Payroll;
using DorriRio.ReportView;
using DorriRio.Services;
using DorriRio.Shell;
using DorriRio.Shell.Login;
using DorriRio.Tasks;
using DorriRio.Welding;
using Dorririo;
using Dorririo.UI.Tasks;
using System.Net.Http;
using System.Windows;
using Calteto.Blazor;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;
using Calteto.UI.Tools;
using Velopack;


namespace Cards.Shell
{
    /// <summary>
    /// Contributes the desktop's registrations on top of DIModule; Load and LoadRelatedModules both
    /// call the base implementation, so removing those calls would drop whatever the base
    /// registers.
    /// </summary>
    public class ViewLocatorModule : DIModule
    {
        /// <summary>
        /// The order of registrations matters. With Microsoft DI, when a service type is registered
        /// more than once, a single GetService call returns the last registration, so an entry here
        /// replaces one that base.Load made for the same type.
        /// </summary>
        protected override void Load(IServiceCollection builder)
        {
            base.Load(builder);

            // Transient, so each row resolved gets its own view model instead of sharing one
            // instance's state.
            builder.AddTransient<TaskItemVM>();

            // Register Blazor Shell (Single Window approach)
            builder.AddSingleton<ShellView>(); // WPF Host Window
            // A singleton, so every consumer of ISyncService gets the same SignalRService instance
            // for the whole app lifetime.
            builder.AddSingleton<ISyncService, SignalRService>();
            builder.AddSingleton<ShellViewModel>();      // WPF Navigation VM
            builder.AddSingleton<Shell2ViewModel>();


            builder.AddSingleton<LocalSettingsService>();
            builder.AddSingleton<LocalMTypeCacheService>();
            // The factory forwards to the LocalMTypeCacheService singleton registered above.
            // AddSingleton<IMaterialCatalogStore, LocalMTypeCacheService> would build a second,
            // separate instance, and cache state would then split between the two.
            builder.AddSingleton<IMaterialCatalogStore>(sp => sp.GetRequiredService<LocalMTypeCacheService>());

            // A singleton, so all its callers go through one coordinator and its state.
            builder.AddSingleton<MaterialCatalogCoordinator>();


            // Register a shared HttpClient instance
            builder.AddSingleton<HttpClient>(c => new HttpClient());

            // Home
            builder.AddSingleton<HomeViewModel>();

            builder.AddTransient<QuestionViewModel>();

            // A singleton, unlike the transient editors around it, so the same tab host instance
            // is returned on every resolve.
            builder.AddSingleton<TabbedViewModel>();
            builder.AddTransient<EmployeeSummaryViewModel>();
            builder.AddTransient<TemplatesViewModel>();
            builder.AddTransient<WebTaskGlueSearch>();


            // These two desktop implementations are transient, while the launcher and file system
            // that follow are singletons shared app-wide.
            builder.AddTransient<ITaskGlueSearchFactory, DesktopTaskGlueSearchFactory>();
            builder.AddTransient<ITaskDocumentActions, DesktopTaskDocumentActions>();
            builder.AddSingleton<IShellLauncher, WindowsShellLauncher>();
            builder.AddSingleton<ILocalFileSystem, PhysicalLocalFileSystem>();

            // DI: Services first
            builder.AddSingleton<IFileOpenService, DesktopFileOpenService>();
            // Fully qualified, because the notifier lives in Dorririo.ViewModels.Abstractions, and
            // that namespace is not in this file's usings.
            builder.AddSingleton<IFileOpenNotifier, Dorririo.ViewModels.Abstractions.UiFileOpenNotifier>();
            builder.AddSingleton<IFileSaveService, WpfFileSaveService>();

            builder.AddTransient<TestMTypeMSizeViewModel>();
            builder.AddTransient<JobLaborViewModel>();

            builder.AddSingleton<MultiReportPrinterViewModel>();
            builder.AddSingleton<IAppVersionService, WPFAppVersion>();
            builder.AddTransient<WPSManagerViewModel>();
            builder.AddTransient<CreateJobViewModel>();
            builder.AddTransient<TimeClockPunchesViewModel>();
            builder.AddTransient<DatabaseMaintenanceViewModel>();
            builder.AddTransient<WeldingManagerViewModel>();
            builder.AddTransient<UserManagerViewModel>();
            builder.AddTransient<PermissionTestViewModel>();
            builder.AddTransient<PoViewModel>();
            builder.AddTransient<ShipperViewModel>();
            builder.AddTransient<VenderEditorViewModel>();
            builder.AddTransient<CustomerEditorViewModel>();
            builder.AddTransient<BidsViewModel>();
            builder.AddTransient<PayrollReportDataService>();
            builder.AddTransient<MyBidManagerViewModel>();
            builder.AddSingleton<ScopeSnippetViewModel>();
            builder.AddTransient<BiddingRatesViewModel>();

            builder.AddTransient<DTSReport>();
            builder.AddTransient<TCReport>();
            builder.AddTransient<WCReport>();
            builder.AddTransient<LaborSummaryReport>();
            builder.AddTransient<ClockOperationViewModel>();
            builder.AddTransient<FindPOItemsViewModel>();
            builder.AddTransient<BidManagerViewModel>();
            builder.AddTransient<JobManagerViewModel>();
            builder.AddTransient<JobManagerHostViewModel>();
            // The implementation is named by full namespace so that it is
            // DorriRio.Shell.DialogService whatever else the open usings bring in. It is
            // transient, so each consumer gets its own instance.
            builder.AddTransient<IDialogService, DorriRio.Shell.DialogService>();
            builder.AddTransient<DTSReportSummary>();
            builder.AddTransient<UnionLaborSummary>();
            builder.AddTransient<FindShipperItemsViewModel>();
            builder.AddTransient<JobInfoViewModel>();
            builder.AddTransient<JobTypeViewModel>();
            builder.AddTransient<JobFolderTemplateViewModel>();
            builder.AddTransient<StandardJobRequirementsViewModel>();
            builder.AddTransient<TimeTicketService>();
            builder.AddTransient<EmployeeTicketService>();
            builder.AddTransient<JobTakeoffViewModel>();
            builder.AddTransient<CompanyViewModel>();
            builder.AddTransient<TestReportViewModel>();
            builder.AddTransient<SOVTakeoffViewModel>();
            builder.AddTransient<WorkOrderViewModel>();
            builder.AddTransient<MaterialTypesViewModel>();

            builder.AddTransient<MicrosoftLoginService>();
            builder.AddSingleton<LocalSettingsViewModel>();

            builder.AddTransient<InventoryViewModel>();

            builder.AddSingleton<ISystemClipboardService, SystemClipboardService>();
            builder.AddSingleton<IInternalClipboardService, InternalClipboardService>();
            builder.AddSingleton<DocumentClipboard>();

            builder.AddSingleton<TMessenger>();
            builder.AddSingleton<Dorririo.ViewModels.Abstractions.IUiNotifier, WpfUiNotifier>();
            builder.AddSingleton<Dorririo.ViewModels.Abstractions.INavigationService, WpfNavigationService>();
            builder.AddTransient<Dorririo.ViewModels.Abstractions.IHostDialogService, WpfHostDialogService>();
            // Scoped: one instance per DI scope, so pages sharing a scope share one autocomplete
            // service.
            builder.AddScoped<AutoCompleteService>();

            builder.AddTransient<HybridFeatureHostViewModel>();
            // Registers the WPF BlazorWebView's own services. The component libraries follow, each
            // adding its registrations through its extension method.
            builder.AddWpfBlazorWebView();
            // Registered after AddWpfBlazorWebView, so that for a single resolve of
            // IErrorBoundaryLogger this logger wins over any earlier registration of the same
            // interface.
            builder.AddScoped<Microsoft.AspNetCore.Components.Web.IErrorBoundaryLogger, DorriRio.Blazor.RaygunErrorBoundaryLogger>();
            builder.AddDevExpressBlazor();
            builder.AddRadzenComponents();
            builder.AddCaltetoServices();
            builder.AddMudServices(config =>
            {
                // Turns off the exception raised when more than one popover provider is present,
                // so a page that renders a second provider still loads.
                config.PopoverOptions.ThrowOnDuplicateProvider = false;

                // Snackbars appear at bottom centre, identical messages are suppressed, and the
                // newest one is stacked on top. They have no close icon and disappear on their
                // own.
                config.SnackbarConfiguration.PositionClass = MudBlazor.Defaults.Classes.Position.BottomCenter;
                config.SnackbarConfiguration.PreventDuplicates = true;
                config.SnackbarConfiguration.NewestOnTop = true;
                config.SnackbarConfiguration.ShowCloseIcon = false;
                // Durations are in milliseconds: each snackbar stays 5000 ms, i.e. five seconds,
                // with a 500 ms fade in and a 500 ms fade out, so it is on screen for about six
                // seconds in all.
                config.SnackbarConfiguration.VisibleStateDuration = 5000;
                config.SnackbarConfiguration.HideTransitionDuration = 500;
                config.SnackbarConfiguration.ShowTransitionDuration = 500;
                config.SnackbarConfiguration.SnackbarVariant = MudBlazor.Variant.Filled;
            });

            builder.AddScoped<BusyService>();
            builder.AddScoped<Dorririo.UI.Services.BlazorBrowserService>();
            // The pages' other services, as DorririoUIModule registers them for the web: the file
            // picker of the Tasks pages' attachments, the time clock, the busy scope and the bid
            // report. The picker is a web view's: resolved outside a scope, as the root locator of
            // the desktop's task rows and change orders does, there is none, and those add files
            // through the desktop's own dialog.
            builder.AddScoped<ITaskFilePicker>(sp => ReferenceEquals(sp, sp.GetService<IServiceScopeFactory>())
                ? null! : ActivatorUtilities.CreateInstance<WebTaskFilePicker>(sp));
            // Scoped like the picker above, so each scope gets its own clock and active-employee
            // service. The clock implementation is named in full as the local one.
            builder.AddScoped<IClockService, Cards.Services.Local.ClockService>();
            builder.AddScoped<IActiveEmployeeService, Cards.Services.Web.ActiveEmployeeService>();
            builder.AddScoped<Dorririo.UI.Clock.WebClockPunchScreen>();
            builder.AddScoped<Dorririo.ViewModels.Abstractions.IBusyService, Dorririo.UI.Services.BlazorBusyServiceAdapter>();
            builder.AddScoped<Dorririo.UI.Services.BidReportLayoutLoader>();
            builder.AddScoped<Dorririo.UI.Services.ClientBidReportService>();
            builder.AddScoped<Dorririo.UI.Services.BidReportViewerState>();
            // The provider is registered twice, once under the DevExpress interface and once as
            // itself. These are separate registrations, so within one scope resolving the
            // interface and resolving the concrete type give two distinct instances.
            builder.AddScoped<DevExpress.XtraReports.Services.IReportProviderAsync, Dorririo.UI.Services.BidReportProvider>();
            builder.AddScoped<Dorririo.UI.Services.BidReportProvider>();

            // Portable workbenches + dialogs/notifications.
            RegisterBlazorUiViewModels(builder);
            // The notifications list is a singleton shared app-wide, while its navigation and
            // task-opening helpers below are scoped per page scope.
            builder.AddSingleton<Dorririo.UI.ViewModels.NotificationsViewModel>();
            builder.AddScoped<Dorririo.UI.Services.INotificationNavigation,
                Dorririo.UI.Services.NotificationNavigation>();
            builder.AddScoped<Dorririo.UI.Services.INotificationTaskOpener, DesktopNotificationTaskOpener>();
            builder.AddTransient<NotificationTaskViewModel>();
            // Adds the transient report types through the helper at the end of Load.
            RegisterReports(builder);


            builder.AddSingleton<ISignInUserNotice, DesktopSignInUserNotice>();
            // The method group AzureAD_SignInService.Create is the factory: the container calls it
            // once, with the provider, on the first resolve, and then reuses the result.
            builder.AddSingleton<ISignInService>(AzureAD_SignInService.Create);
            // The authentication, token factory and scope providers are singletons, so every Graph
            // service resolved below shares the same ones.
            builder.AddSingleton<IAuthenticationProvider, AzureAuthenticationProvider>();
            builder.AddSingleton<ITokenProviderFactory, AthenticationProviderFactory>();
            builder.AddSingleton<IScopeProvider, ScopeProvider>();

            builder.AddTransient<EmailGraphService>();
            builder.AddTransient<UserGraphService>();
            builder.AddTransient<TeamsGraphService>();

            builder.AddTransient<EmailViewModel>();


            builder.AddTransient<ImportBillingViewModel>();
            builder.AddTransient<QuickbooksSyncViewModel>();
            builder.AddTransient<ImportJobViewModel>();
            builder.AddTransient<MaterialSizesViewModel>();

            // FunctionsService is registered for two interfaces, both transient. A class that asks
            // for IFunctionService and ISaveService therefore receives two separate
            // FunctionsService objects.
            builder.AddTransient<IFunctionService, FunctionsService>();
            builder.AddTransient<ISaveService, FunctionsService>();

            // A singleton, so one chooser handles save conflicts from every save path.
            builder.AddSingleton<ISaveConflictChooser, SaveConflictChooser>();

            builder.AddTransient<SelectJobViewModel>();

            builder.AddTransient<ReportSelectionViewModel>();
            // Each resolve of IDispatcher yields a new LocalDispatcher. The static dispatcher set
            // at the end of Load is yet another instance, made outside the container.
            builder.AddTransient<IDispatcher, LocalDispatcher>();


            builder.AddSingleton<DorriRio.Services.LocalSettings>();
            builder.AddSingleton<Dorririo.UI.Hosting.IDesktopFontSettings, DorriRio.Blazor.DesktopFontSettings>();
            // Forwards to the LocalSettings singleton above, so search-folder lookups read the
            // same settings object that the rest of the app edits.
            builder.AddSingleton<Cards.Documents.ISearchFolderLocation>(sp =>
                sp.GetRequiredService<DorriRio.Services.LocalSettings>());
            // The task and scope managers are singletons, and the tabs and quick views they open
            // are transient, so each opened tab gets a fresh view model.
            builder.AddSingleton<TaskManagerViewModel>();
            builder.AddTransient<TaskTabViewModel>();
            builder.AddTransient<TaskQuickViewModel>();
            builder.AddSingleton<FollowupTasksViewModel>();
            builder.AddSingleton<ScopeManagerViewModel>();
            builder.AddTransient<ScopeTabViewModel>();
            builder.AddTransient<WorkScopeViewModel>();
            builder.AddTransient<MyScopeManagerViewModel>();
            builder.AddTransient<JobAuditViewModel>();
            builder.AddTransient<SubmittalManagerHostViewModel>();
            builder.AddTransient<ScopeQuickViewModel>();
            builder.AddTransient<SubTaskManagerViewModel>();
            builder.AddTransient<ComputerVersionViewModel>();


            // Runs while Load is registering, before any provider is built, so static
            // DispatcherService users already have a dispatcher by the time the container exists.
            DispatcherService.SetDispatcher(new LocalDispatcher());

            // The lambda reads ErrorServiceFactory.Current each time an error is caught, not when
            // it is assigned, so a Current set later is still used. It returns SendAsync's task to
            // the caller.
            ErrorCatcher.CatchError = (ex) => ErrorServiceFactory.Current.SendAsync(ex);
        }

        /// <summary>
        /// Report types are transient: each report request builds a fresh report object.
        /// </summary>
        private void RegisterReports(IServiceCollection builder)
        {
            builder.AddTransient<WCSummaryReport>();
            builder.AddTransient<WCSummaryDetailReport>();
            builder.AddTransient<WIP2SummaryReport>();
            builder.AddTransient<WCReportRecap>();
        }

        /// <summary>
        /// Blazor WorkVms and file-ref views for the portable Job Manager and workbenches.
        /// </summary>
        private static void RegisterBlazorUiViewModels(IServiceCollection builder)
        {
            // Every page view model here is scoped, so components in one DI scope share one
            // instance and a new scope gets fresh ones. Each is named under
            // Dorririo.UI.ViewModels, so it refers to that namespace's type whatever the usings
            // bring into scope, separate from the same-named view models Load registers by short
            // name.
            builder.AddScoped<Dorririo.UI.ViewModels.JobManagerViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.BidManagerViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.MyBidManagerViewModel>();
            // Pages ask for the recap source by its interface, and within a scope they share one
            // BidRecapDataSource.
            builder.AddScoped<Dorririo.UI.Bids.Recap.IBidRecapDataSource, Dorririo.UI.Bids.Recap.BidRecapDataSource>();
            builder.AddScoped<Dorririo.UI.ViewModels.BidsOverviewViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.ScopeSnippetViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.BiddingRatesViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.TaskManagerViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.MyTaskManagerViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.FollowupTasksViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.ScopeManagerViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.MyScopeManagerViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.WorkScopeDetailViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.PurchaseOrderWorkbench>();
            builder.AddScoped<Dorririo.UI.ViewModels.PoViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.WorkOrderViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.ShipperManagerViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.ShipperViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.InventoryViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.VendorEditorViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.FindPoItemsViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.MaterialTypesViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.MaterialSizesViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.TestReportViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.JobAuditViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.SubmittalManagerViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.JobBillingsManagerViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.CustomerEditorViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.ImportJobViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.ImportBillingViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.FindShipperItemsViewModel>();

            // Nesting sandbox host.
            builder.AddScoped<Dorririo.UI.Hosting.INestingSandboxHost, DorriRio.Blazor.DesktopNestingSandboxHost>();
            // Quick search: native-window delegate + persisted settings store.
            builder.AddScoped<Dorririo.UI.Hosting.IQuickSearchDesktop, DorriRio.Blazor.DesktopQuickSearchDesktop>();
            // The quick-search window delegate and the settings store are desktop implementations
            // behind interfaces from Dorririo.UI.
            builder.AddScoped<Dorririo.UI.Shell.IQuickSearchSettingsStore, DorriRio.Blazor.DesktopQuickSearchSettingsStore>();
            // Resolves IUserService and casts it to UserDataService, so both names give the same
            // object in a scope. The cast throws InvalidCastException if IUserService's
            // implementation is not a UserDataService.
            builder.AddScoped<UserDataService>(sp => (UserDataService)sp.GetRequiredService<IUserService>());
            builder.AddScoped<Dorririo.UI.ViewModels.QuickSearchViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.NestingSandboxViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.JobTypeViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.JobFolderTemplateViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.StandardJobRequirementsViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.TimeCardViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.TimeTicketsViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.RemoteTimeTicketsViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.LaborViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.EmployeesViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.TemplatesViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.MultiReportPrinterViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.WpsManagerViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.WeldingManagerViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.UserManagerViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.ComputerVersionViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.PermissionTestViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.CompanyViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.DatabaseMaintenanceViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.LocalSettingsViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.SystemDateViewModel>();
            // The reports host interface maps to the desktop implementation, which the report
            // selection view model registered after it can consume.
            builder.AddScoped<Dorririo.UI.Hosting.IReportsHost, DesktopReportsHost>();
            builder.AddScoped<Dorririo.UI.ViewModels.ReportSelectionViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.JobInfoViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.BidsViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.BidTakeoffViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.BidTasksViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.JobTasksViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.JobScopeViewModel>();
            builder.AddScoped<Dorririo.UI.ViewModels.SOVTakeoffViewModel>();

            // Document-tab slot stores.
            builder.AddScoped<Dorririo.ViewModels.Tasks.DocumentTasksLogic>();
            // Both document logic types are scoped, so tabs within one scope share one task logic
            // and one scope logic instance.
            builder.AddScoped<Dorririo.ViewModels.WorkScope.DocumentScopeLogic>();
        }

        /// <summary>
        /// The service module is loaded, with true as its argument, before the base module's
        /// related modules.
        /// </summary>
        protected override void LoadRelatedModules(IServiceCollection builder)
        {
            builder.LoadModule<Cards.Services.ServiceModule>(true);

            base.LoadRelatedModules(builder);
        }
    }
}
