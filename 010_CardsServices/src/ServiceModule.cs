/*
 * Registers this layer's services with the dependency container, then loads the document and
 * view-model modules. AddTransient gives a new instance on each resolution, AddScoped one per
 * scope, and AddSingleton one for the container's lifetime. The lifetime chosen therefore decides
 * which callers share an instance and its state.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;
using Calteto.Services;

namespace Cards.Services;

public class ServiceModule : DIModule
{
    protected override void Load(IServiceCollection builder)
    {
        // Base registrations go first. With Microsoft.Extensions.DependencyInjection, the last
        // registration for a type is the one a single resolve returns, so a later registration
        // here wins.
        base.Load(builder);
        builder.AddScoped<ComputerVersionService>();
        builder.AddTransient<ClockOperationService>();
        builder.AddTransient<EmployeeService>();
        builder.AddTransient<TemplateService>();
        builder.AddTransient<JobNoteService>();
        builder.AddTransient<TimeCardService>();
        // Scoped, so each scope builds one RaygunService and, with it, one RaygunClient.
        builder.AddScoped<IErrorService, RaygunService>();
        builder.AddScoped<IUserService, UserDataService>();
        builder.AddScoped<IUserLinkService, UserLinkService>();
        builder.AddScoped<ScopeSnippetService>();
        builder.AddScoped<SearchService>();
        builder.AddScoped<TokenSaveService>();
        builder.AddScoped<MSizeService>();
        builder.AddTransient<InventoryService>();
        builder.AddTransient<POService>();
        builder.AddTransient<WeldingFunctionService>();
        builder.AddTransient<BusinessFunctionService>();
        // Scoped, so everything resolved in one scope shares the same cache.
        builder.AddScoped<IMTypeMSizeCache, MTypeMSizeCache>();
        builder.AddTransient<ReportService>();
        builder.AddTransient<ShipperService>();
        builder.AddTransient<BidFunctionService>();
        builder.AddTransient<JobFunctionService>();
        builder.AddTransient<JobSubmittalFunctionService>();
        builder.AddTransient<AccruedVacationService>();
        builder.AddTransient<CodeCopyService>();
        // Singleton, so every scope sees the same clipboard contents.
        builder.AddSingleton<InternalClipboardService>();
        builder.AddTransient<JobWIPService>();
        builder.AddTransient<LaborService>();
        builder.AddTransient<JobExtraService>();
        builder.AddTransient<JobBillingService>();
        // The interface resolves to the desktop implementation, one instance for the whole
        // container.
        builder.AddSingleton<IBrowserService, DesktopBrowserService>();
        builder.AddTransient<MapService>();
        builder.AddTransient<WelderQualificationService>();
        builder.AddTransient<WorkOrderService>();
        builder.AddTransient<WorkOrderItemService>();
        builder.AddTransient<JobTypesService>();
        builder.AddTransient<StandardJobRequirementsService>();
        builder.AddTransient<SandboxNestService>();
        builder.AddTransient<SandboxNest2Service>();
        builder.AddTransient<BidNestService>();
        builder.AddTransient<JobNestService>();
        builder.AddTransient<JobPinService>();
        builder.AddTransient<BidPinService>();
        builder.AddTransient<PdfService>();
        builder.AddTransient<ImportBillingService>();
        builder.AddTransient<ImportChangeOrderService>();
        // Transient, so each consumer gets its own QuickbooksService instance.
        builder.AddTransient<QuickbooksService>();
        builder.AddScoped<IOnlineTaxRateService, TaxRateService>();
        builder.AddTransient<StreetService>();
        builder.AddTransient<DxReportService>();
        builder.AddTransient<BidReportRenderService>();
        builder.AddTransient<JobHoursService>();
        builder.AddTransient<TaskItemService>();
        builder.AddTransient<INotificationService, NotificationService>();
        builder.AddScoped<IAttachmentService, AttachmentService>();
        builder.AddTransient<oldGlueService>();
        builder.AddTransient<WorkScopeService>();
        builder.AddTransient<DynamicService>();
        builder.AddTransient<ComputerVersionService>();
        // Open-generic registration: each closed IKeyedServiceCache<X> resolves to its own
        // KeyedServiceCache<X> singleton.
        builder.AddSingleton(typeof(IKeyedServiceCache<>), typeof(KeyedServiceCache<>));
        builder.AddSingleton<ISaveConflictResolver, DocumentSaveConflictResolver>();
        // Scoped, so save status is kept per scope, while the conflict resolver above is shared by
        // all scopes.
        builder.AddScoped<ISaveStatus, MessengerSaveStatus>();
    }

    protected override void LoadRelatedModules(IServiceCollection builder)
    {
        base.LoadRelatedModules(builder);
        // Runs after the base's related modules, with these two loaded in the order written.
        builder.LoadModule<DocumentModule>(true);
        builder.LoadModule<ViewModelModule>(true);
    }
}
