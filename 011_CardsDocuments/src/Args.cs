/*
 * Carries a locator, a document view model, a Location, the idres string and a string-keyed field
 * map together.
 */
using System.Collections.Generic;
using Calteto.Repository;

namespace Cards.Documents;

public class Args
{
    public ILocator locator { get; set; }

    public IDocumentVM vm { get; set; }

    public Location location { get; set; }

    public string idres { get; set; }

    public Dictionary<string, string> fields { get; set; }
}
