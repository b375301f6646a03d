using Calteto.Repository;
using Cards.Documents.Authorization;
using Cards.Services;
using Microsoft.Extensions.DependencyInjection;

namespace DorriRio.Tests.Services;

public class ServiceModuleTests
{
    [Fact]
    public void The_service_module_registers_the_services_the_jobs_resolve()
    {
        var services = new ServiceCollection();
        // What the program adds around the module: the locator, the sign-in tokens and (in its app
        // module) the function service.
        services.AddSingleton<ILocator, ScopedLocator>();
        services.AddSingleton<ITokenProviderFactory>(new FakeTokens(new RecordingApi()));
        services.AddTransient<IFunctionService, FunctionsService>();
        services.LoadModule<ServiceModule>(true);
        using var provider = services.BuildServiceProvider();

        foreach (var type in new[] { typeof(JobFunctionService), typeof(BidFunctionService), typeof(ShipperService), typeof(JobExtraService),
                     typeof(JobBillingService), typeof(ImportChangeOrderService), typeof(StreetService), typeof(IOnlineTaxRateService),
                     typeof(ImportBillingService), typeof(InternalClipboardService) })
            Assert.NotNull(provider.GetService(type));
        Assert.IsType<TaxRateService>(provider.GetService<IOnlineTaxRateService>());
        // Errors go to Raygun (its client needs the app's version service, so it is not resolved here).
        Assert.Contains(services, d => d.ServiceType == typeof(Calteto.Services.IErrorService) && d.ImplementationType == typeof(RaygunService));
    }
}
