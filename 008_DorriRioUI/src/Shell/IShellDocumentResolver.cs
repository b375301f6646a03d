using System.Threading.Tasks;

namespace Dorririo.UI.Shell;

public enum ShellDocumentKind
{
    None,
    Job,
    Bid,
    PurchaseOrder,
    WorkOrder,
    Shipper,
    Scope,
}

/// <summary>
/// Resolves business keys from silver:// (e.g. PO number) to RowIds.
/// </summary>
public interface IShellDocumentResolver
{
    /// <summary>
    /// Turns a business key such as a PO number into the document's RowId for the given kind.
    /// </summary>
    Task<string> ResolveIdAsync(ShellDocumentKind kind, string key);
}
