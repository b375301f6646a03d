using Cards.Documents;
using Cards.Services;
using Calteto.Repository;

namespace Dorririo.ViewModels.WorkScope;

/// <summary>The work scopes of one job: finding, creating, gluing and renumbering them.</summary>
public class DocumentScopeLogic(WorkScopeService scopes)
{
    /// <summary>The job's scopes that are not private.</summary>
    public Task<IEnumerable<Cards.Documents.WorkScope>> FindScopesAsync(job document) =>
        scopes.FindNonPrivateScope(new WorkScopeQueryParameters { GlueId = document.Id });

    /// <summary>A new scope created by the current user, stored as new in the repository.</summary>
    public Cards.Documents.WorkScope CreateNewScope(IRepository repository, ILocator locator)
    {
        var scope = new Cards.Documents.WorkScope();
        scope.SetAsNew(locator);
        scope.DateCreated = DateTime.Now;
        scope.CreatedBy = locator.Current.CurrentUser();
        return repository.StoreNew(scope);
    }

    public void GlueScopeToDocument(Cards.Documents.WorkScope scope, IDocument document, ILocator locator) =>
        scope.GlueToDoc(document, locator);

    /// <summary>The server renumbers the job's scopes; the documents it returns replace the stored ones.</summary>
    public async Task RenumberScopesAsync(job document, IRepository repository)
    {
        var renumbered = await scopes.RenumberScopes(document);
        repository.StoreItems(renumbered.Cast<object>());
    }
}
