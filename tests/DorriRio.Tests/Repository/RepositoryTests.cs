/*
 * Runs the repository module in a container with no server: NewLocator registers RepositoryModule
 * together with a FakeSaveService and an error service that drops every report. The tests check
 * how a repository tracks new, changed and deleted documents and what SaveChanges passes to the
 * save service for each answer it gets. They also cover keying repositories by name, the type
 * cache shared through the locator, combined sets, copying a list onto itself and UpsertDocFrom.
 */
using System.Net;
using Calteto.Repository;
using Calteto.Services;
using Cards.Documents;
using DynamicData;
using Microsoft.Extensions.DependencyInjection;

namespace DorriRio.Tests.Repository;

public class RepositoryTests
{
    // Stands in for the remote save service: records what reaches it and answers with the status it is given.
    internal sealed class FakeSaveService : ISaveService
    {
        /// <summary>
        /// Saved and Deleted record documents in the order calls arrive, and tests compare entries
        /// by reference.
        /// </summary>
        public List<object> Saved { get; } = new();
        public List<object> Deleted { get; } = new();
        public HttpStatusCode SaveStatus { get; set; } = HttpStatusCode.OK;

        public Task<(HttpStatusCode status, T doc, bool saved)> SaveDocument<T>(T doc)
        {
            Saved.Add(doc!);
            // The saved flag is true only for OK. The Created test still expects the item to leave
            // the new list, so there the repository's outcome follows the status and not only the
            // flag.
            return Task.FromResult((SaveStatus, doc, SaveStatus == HttpStatusCode.OK));
        }

        /// <summary>
        /// Forced saves are recorded in Saved as well and get the same answer.
        /// </summary>
        public Task<(HttpStatusCode status, T doc, bool saved)> ForceSaveDocument<T>(T doc) => SaveDocument(doc);

        /// <summary>
        /// Every delete succeeds with OK.
        /// </summary>
        public Task<(HttpStatusCode status, T doc)> DeleteDocument<T>(T doc)
        {
            Deleted.Add(doc!);
            return Task.FromResult((HttpStatusCode.OK, doc));
        }
    }

    sealed class NoErrors : IErrorService
    {
        public Task SendAsync(Exception ex) => Task.CompletedTask;
        public Task SendAsync(string error) => Task.CompletedTask;
        public Task SendAsync(IEnumerable<string> errors) => Task.CompletedTask;
    }

    /// <summary>
    /// The more callback runs first, so the save service and error service registered after it win
    /// when the container resolves a single service.
    /// </summary>
    internal static ILocator NewLocator(ISaveService saves, Action<IServiceCollection>? more = null)
    {
        var services = new ServiceCollection();
        more?.Invoke(services);
        services.LoadModule<RepositoryModule>();
        services.AddSingleton(saves);
        services.AddSingleton<IErrorService, NoErrors>();
        services.AddSingleton<ILocator>(sp => new SingletonLocator(sp));
        return services.BuildServiceProvider().GetRequiredService<ILocator>();
    }

    static jobPin NewPin(string job)
    {
        var pin = new jobPin { jobId = job, userId = "user~1" };
        // AcceptChanges makes the pin start unchanged, so any change the repository reports comes
        // from StoreNew or from later edits.
        pin.SetNewId();
        pin.AcceptChanges();
        return pin;
    }

    [Fact]
    public async Task Store_track_and_save_changes_send_new_changed_and_deleted_documents()
    {
        var saves = new FakeSaveService();
        var rep = NewLocator(saves).Repository();

        var pin = rep.StoreNew(NewPin("job~1"));
        Assert.True(rep.HasChanges());
        await rep.SaveChanges();
        Assert.Same(pin, Assert.Single(saves.Saved));
        Assert.Empty(rep.NewItems<jobPin>());
        Assert.False(rep.HasChanges());

        // Editing a pin that has already been saved marks it as changed again, and the next
        // SaveChanges sends it a second time.
        pin.jobId = "job~2";
        Assert.True(rep.HasChanges());
        await rep.SaveChanges();
        Assert.Equal(2, saves.Saved.Count);
        Assert.False(rep.HasChanges());

        rep.Delete(pin);
        Assert.Contains(pin, rep.DeletedItems<jobPin>());
        await rep.SaveChanges();
        Assert.Same(pin, Assert.Single(saves.Deleted));
        Assert.Empty(rep.DeletedItems<jobPin>());
        // After the delete is sent, the pin is dropped from the pending deletes and from the
        // repository itself.
        Assert.Null(rep.Item<jobPin>(pin.Id));
    }

    [Fact]
    public async Task A_failed_save_keeps_the_document_pending()
    {
        // BadRequest makes the save report false, so the pin stays in the new list and the
        // repository still has changes.
        var saves = new FakeSaveService { SaveStatus = HttpStatusCode.BadRequest };
        var rep = NewLocator(saves).Repository();

        var pin = rep.StoreNew(NewPin("job~1"));
        await rep.SaveChanges();

        Assert.Contains(pin, rep.NewItems<jobPin>());
        Assert.True(rep.HasChanges());
    }

    [Fact]
    public async Task A_save_answered_created_stores_the_new_document()
    {
        var saves = new FakeSaveService { SaveStatus = HttpStatusCode.Created };
        var rep = NewLocator(saves).Repository();

        rep.StoreNew(NewPin("job~1"));
        await rep.SaveChanges();

        Assert.Empty(rep.NewItems<jobPin>());
        Assert.False(rep.HasChanges());
    }

    [Fact]
    public void Copying_a_list_onto_itself_keeps_its_items()
    {
        var marks = new List<string> { "A1", "B2" };

        // Copying a list onto itself succeeds without clearing the items first.
        Assert.True(EnumerableInPlaceCopy.TryCopy(marks, marks));

        Assert.Equal(new[] { "A1", "B2" }, marks);
    }

    [Fact]
    public void A_new_document_deleted_before_saving_is_never_sent()
    {
        var saves = new FakeSaveService();
        var rep = NewLocator(saves).Repository();

        var pin = rep.StoreNew(NewPin("job~1"));
        // A document that was never saved and is then deleted drops out of both the new and
        // deleted lists, leaving nothing to send.
        rep.Delete(pin);

        Assert.Empty(rep.NewItems<jobPin>());
        Assert.Empty(rep.DeletedItems<jobPin>());
        Assert.False(rep.HasChanges());
    }

    [Fact]
    public void Repositories_are_kept_per_key_and_share_the_type_cache()
    {
        var loc = NewLocator(new FakeSaveService());
        var a = loc.Repository("A");
        Assert.Same(a, loc.Repository("A"));
        Assert.NotSame(a, loc.Repository("B"));

        // StoreItem puts the pin in the type cache the locator shares, but repository B lists only
        // its own items.
        var pin = a.StoreItem(NewPin("job~1"));
        Assert.Same(pin, loc.GetCache<jobPin>().Find(pin.Id));
        Assert.Null(loc.Repository("B").Items<jobPin>().FirstOrDefault());
    }

    [Fact]
    public void A_combined_set_holds_the_documents_of_every_type_asked_for()
    {
        var rep = NewLocator(new FakeSaveService()).Repository();
        rep.StoreItem(NewPin("job~1"));
        var bid = new bidPin { bidId = "bid~1", userId = "user~1" };
        bid.SetNewId();
        rep.StoreItem(bid);

        // Both types are read as TDocument, and the observable cache is disposed at the end of the
        // test.
        using var combined = rep.CombinedSet<TDocument>(typeof(jobPin), typeof(bidPin)).AsObservableCache();

        Assert.Equal(2, combined.Count);
    }

    /// <summary>
    /// A document that holds another document, used to test the upsert of a reference.
    /// </summary>
    public sealed class PinHolder : TDocument
    {
        public jobPin? Pin { get; set; }
    }

    [Fact]
    public void An_upsert_copies_a_referenced_document_the_destination_lacks()
    {
        var to = new PinHolder();
        to.SetNewId();
        var from = new PinHolder { Id = to.Id, Pin = NewPin("job~1") };

        // The destination has no Pin, so the upsert copies the source's Pin over.
        to.UpsertDocFrom(from);

        Assert.Equal("job~1", to.Pin?.jobId);
    }

    [Fact]
    public void An_upsert_brings_over_a_communication_added_at_the_source()
    {
        var to = new job();
        to.SetNewId();
        var from = new job { Id = to.Id };
        from.communications.Add(new communication { value = "555-0100" });

        // The destination starts with an empty communications list and ends up holding the one
        // added at the source.
        to.UpsertDocFrom(from);

        Assert.Equal("555-0100", Assert.Single(to.communications).value);
    }
}
