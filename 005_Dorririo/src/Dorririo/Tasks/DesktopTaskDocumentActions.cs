/*
 * Supplies task document actions for the desktop, where whether a folder can be opened comes from
 * a SharePoint folder lookup and opening an item or its folder goes to the glue extension helpers.
 */
using Cards.Documents;
using Cards.Services.Files;
using Dorririo.UI.Tasks;
using Calteto.Repository;

namespace DorriRio.Tasks;

/// <summary>Desktop document actions; folder availability via SharePoint lookup.</summary>
public sealed class DesktopTaskDocumentActions : ITaskDocumentActions
{
    public bool CanOpenFolder(Glue glue) => SharePointFolderLookup.HasFolder(glue);

    public Task OpenAsync(Glue glue, ILocator locator) =>
        DocumentGlueExtensions.OpenGluedToItem(glue, locator);

    public Task OpenFolderAsync(Glue glue, ILocator locator) =>
        DocumentGlueExtensions.OpenGluedFolder(glue, locator);
}
