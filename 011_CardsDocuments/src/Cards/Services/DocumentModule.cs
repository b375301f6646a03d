/*
 * Sets up the document layer in a dependency-injection container. It registers one shared
 * ActiveData, maps document namespaces, type aliases and an ignored type name on the static
 * GenericsService, supplies the JSON options, and wires static save and cache hooks.
 * LoadRelatedModules pulls in RepositoryModule. Because GenericsService, DocumentEtag and the
 * Register calls act on static state, their effect is process-wide rather than per container.
 */
namespace Cards.Services;

using System.Collections.Generic;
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
using Newtonsoft.Json.Linq;     // JSON
using NodaTime;                  // Date
using NodaTime.Text;             // Date Parse
using Calteto.Repository;
using Calteto.Tools;   // Dispatch
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;

using System.ComponentModel.DataAnnotations;

/// <summary>
/// Both properties start null, since neither has an initializer.
/// </summary>
public class SignalRAuthInfo
{
    public string Url { get; set; }
    public string AccessToken { get; set; }
}

public class DocumentModule : DIModule
{
    protected override void Load(IServiceCollection builder)
    {
        base.Load(builder);

        // As a singleton, one ActiveData holds the effective user and cached company for every
        // consumer of this container.
        builder.AddSingleton<ActiveData>();

        // Routes the document namespaces to the Cards.Documents assembly.
        GenericsService.RegisterDocumentNamespace("Cards.Documents", "Cards.Documents");
        GenericsService.RegisterDocumentNamespace("Cards.Documents.Docs", "Cards.Documents");
        GenericsService.RegisterDocumentNamespace("Cards.Documents.Docs.bids", "Cards.Documents");
        GenericsService.RegisterDocumentNamespace("Cards.Documents.Docs.jobs", "Cards.Documents");
        GenericsService.RegisterDocumentNamespace("Cards.Documents.Docs.Welding", "Cards.Documents");
        GenericsService.RegisterDocumentTypeAlias("customer", "business");
        GenericsService.RegisterDocumentTypeAlias("vender", "business");
        GenericsService.RegisterDocumentTypeAlias("bidLink", "bidItemLink");
        // List`1 is the runtime Name of List<T> for any T, so this single entry covers every
        // generic list.
        GenericsService.RegisterIgnoredDocumentType("List`1");   // not a document
        // The camelCase document options used for every repository.
        GenericsService.RegisterDocumentJsonOptions(CosmosJsonOptions.Create());

        Calteto.Repository.DocumentEtag.RememberSaved = DocumentEditBase.Remember;   // post-save etag hook
        DocumentSyncNotice.Register();
        CacheEvictionPolicy.Register();
    }

    protected override void LoadRelatedModules(IServiceCollection builder)
    {
        builder.LoadModule<RepositoryModule>(true);
    }
}
