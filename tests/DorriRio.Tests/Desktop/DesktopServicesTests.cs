/*
 * Builds a service provider from ServiceModule plus the few registrations the desktop adds around
 * it. It then checks that every service the desktop screens take can be resolved from a scope. The
 * locator, the token factory, the messenger and a fixed app version are registered before
 * LoadModule, so the module's services find them when resolved. Each test builds and disposes its
 * own provider and scope.
 */
using Calteto.Repository;
using Calteto.Tools;
using Cards.Documents;
using Cards.Documents.Authorization;
using Cards.Services;
using DorriRio.Tests.Services;
using Microsoft.Extensions.DependencyInjection;

namespace DorriRio.Tests.Desktop;

/// <summary>
/// The desktop's ViewLocatorModule registers its screens over the plain modules (ServiceModule with
/// DocumentModule and ViewModelModule); every service its screens take in their constructors comes
/// from there.
/// </summary>
public class DesktopServicesTests
{
    static ServiceProvider PlainModules()
    {
        var services = new ServiceCollection();
        // What BootStrapper and ViewLocatorModule add around the plain modules.
        services.AddSingleton<ILocator, ScopedLocator>();
        services.AddSingleton<ITokenProviderFactory>(new FakeTokens(new RecordingApi()));
        services.AddSingleton<TMessenger>();
        services.AddTransient<IFunctionService, FunctionsService>();
        services.AddSingleton<IAppVersionService>(new AppVersion());
        services.LoadModule<ServiceModule>(true);
        return services.BuildServiceProvider();
    }

    /// <summary>Stands for the desktop's WPFAppVersion, which error reporting asks for.</summary>
    sealed class AppVersion : IAppVersionService
    {
        public string Version => "1.0.0";
    }

    [Fact]
    public void Every_service_the_desktop_screens_take_resolves_from_the_plain_modules()
    {
        using var provider = PlainModules();
        // Services are resolved from a scope, as the screens would get them, so scoped
        // registrations resolve too.
        using var scope = provider.CreateScope();
        // GetService gives null for a type with no registration, and the assertion message then
        // names the type.
        foreach (var type in new[]
                 {
                     typeof(IMTypeMSizeCache), typeof(BusinessFunctionService), typeof(JobFunctionService), typeof(IUserLinkService),
                     typeof(IUserService), typeof(EmployeeService), typeof(BidFunctionService), typeof(MapService), typeof(TimeCardService),
                     typeof(TemplateService), typeof(ReportService), typeof(POService), typeof(JobTypesService), typeof(ClockOperationService),
                     typeof(WorkOrderService), typeof(WorkOrderItemService), typeof(WeldingFunctionService), typeof(WelderQualificationService),
                     typeof(TaskItemService), typeof(ShipperService), typeof(SearchService), typeof(ScopeSnippetService), typeof(MSizeService),
                     typeof(LaborService), typeof(JobBillingService), typeof(InternalClipboardService), typeof(ImportBillingService),
                     typeof(IAttachmentService), typeof(ComputerVersionService), typeof(CodeCopyService), typeof(ActiveData),
                     typeof(WorkScopeService), typeof(oldGlueService), typeof(INotificationService), typeof(InventoryService),
                     typeof(JobHoursService), typeof(JobSubmittalFunctionService), typeof(JobWIPService), typeof(PdfService),
                     typeof(QuickbooksService), typeof(SandboxNest2Service), typeof(StandardJobRequirementsService),
                     typeof(IBrowserService), typeof(Calteto.Services.IErrorService),
                 })
            Assert.True(scope.ServiceProvider.GetService(type) != null, type.Name + " does not resolve");
    }

    [Fact]
    public void The_user_service_is_the_UserDataService_the_desktop_casts_it_to()
    {
        using var provider = PlainModules();
        using var scope = provider.CreateScope();
        // IsType requires exactly UserDataService, not a derived type.
        Assert.IsType<UserDataService>(scope.ServiceProvider.GetRequiredService<IUserService>());
    }
}
