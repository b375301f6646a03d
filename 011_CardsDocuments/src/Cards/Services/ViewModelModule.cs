/*
 * Registers the application's view-model classes with the dependency-injection container, grouped
 * as bids and jobs, purchasing, work orders and shipping, and others. Each is transient, so every
 * resolution builds a new instance and no view-model state is shared between consumers. Unlike
 * DocumentModule, it loads no related modules.
 */
namespace Cards.Services;

using System.IO.Compression;
using System.Net.Http;
using System.Reactive;
using System.Text.Json;
using System.Text.Json.Serialization;
using DynamicData;
using Cards.Documents;
using Cards.Documents.Docs.Welding;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Kiota.Abstractions.Serialization;
using NCalc;
using NodaTime;                  // Date
using NodaTime.Text;             // Date Parse
using Calteto.Repository;
using Calteto.Tools;   // Dispatch
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;

using System.ComponentModel.DataAnnotations;


public class ViewModelModule : DIModule
{
    protected override void Load(IServiceCollection builder)
    {
        // base.Load runs first, so the base module's registrations come before these.
        base.Load(builder);

        // BIDS CAPTURE PROCESS
        builder.AddTransient<bidVM>();
        builder.AddTransient<bidPriceVM>();
        builder.AddTransient<bidGroupVM>();
        builder.AddTransient<bidPartVM>();
        builder.AddTransient<bidNestVM>();
        builder.AddTransient<bidItemLinkVM>();
        // The job and sov registrations sit under the bids heading and mirror the bid set of
        // price, group, part, nest and link view models.
        builder.AddTransient<jobVM>();
        builder.AddTransient<jobSOVVM>();
        builder.AddTransient<sovPriceVM>();
        builder.AddTransient<sovGroupVM>();
        builder.AddTransient<sovPartVM>();
        builder.AddTransient<sovNestVM>();
        builder.AddTransient<sovLinkVM>();
        builder.AddTransient<jobExtraVM>();
        builder.AddTransient<jobBillingVM>();

        // PURCHASING/ORDERING PROCESS 
        builder.AddTransient<poitemVM>();
        builder.AddTransient<purchaseorderVM>();

        // WORK ORDER/TIMECARD PROCESS
        builder.AddTransient<workorderVM>();
        builder.AddTransient<workorderitemVM>();
        builder.AddTransient<shipperVM>();
        builder.AddTransient<shipperitemVM>();

        // OTHERS
        builder.AddTransient<employeeVM>();
        builder.AddTransient<templateVM>();
        builder.AddTransient<timecardVM>();
        builder.AddTransient<businessVM>();
        builder.AddTransient<ClockOperationVM>();
    }

    /// <summary>
    /// Left empty, so loading this module brings in no other module.
    /// </summary>
    protected override void LoadRelatedModules(IServiceCollection builder)
    {
    }
}
