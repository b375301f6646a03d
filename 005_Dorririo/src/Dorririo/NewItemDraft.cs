/*
 * Holds what the new item dialog collects and turns it into document changes. Static switches map
 * each kind to its label, dialog title and repository role, with a default for any other value.
 * TryValidate checks the one field each kind requires. The Apply overloads copy the values onto a
 * new document: names and descriptions are always written after trimming, while due date, party,
 * contact, scope and address are written only when they were given.
 */
using System;
using Cards.Documents;
using Calteto.Repository;

namespace DorriRio;

/// <summary>
/// The values gathered by the new item dialog, before anything is saved.
/// The Apply methods fill in a fresh document from them.
/// </summary>
public sealed class NewItemDraft
{
    public NewItemDraft(NewItemKind kind)
    {
        Kind = kind;
        // Address starts as an empty, non-null object, so the Apply methods can call IsEmpty on it
        // without a null check.
        Address = new address();
    }

    public NewItemKind Kind { get; }

    /// <summary>Job name (Bid and Job).</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Optional scope / work title (Bid).</summary>
    public string ScopeName { get; set; } = string.Empty;

    /// <summary>Task description.</summary>
    public string Description { get; set; } = string.Empty;

    public DateTime? DueDate { get; set; }

    public address Address { get; set; }

    public business? Party { get; set; }

    public contact? Contact { get; set; }

    /// <summary>The new item's kind, in words, e.g. “bid”.</summary>
    public string Label => LabelFor(Kind);

    /// <summary>
    /// Used in user-facing messages such as the failed-load status; unknown kinds read "item".
    /// </summary>
    public static string LabelFor(NewItemKind kind) => kind switch
    {
        NewItemKind.Task => "task",
        NewItemKind.Bid => "bid",
        NewItemKind.Job => "job",
        NewItemKind.PurchaseOrder => "purchase order",
        NewItemKind.WorkOrder => "work order",
        NewItemKind.Shipper => "shipper",
        _ => "item"
    };

    /// <summary>The dialog's heading.</summary>
    public static string TitleFor(NewItemKind kind) => kind switch
    {
        NewItemKind.Task => "New Task",
        NewItemKind.Bid => "New Bid",
        NewItemKind.Job => "New Job",
        NewItemKind.PurchaseOrder => "New PO",
        NewItemKind.WorkOrder => "New WO",
        NewItemKind.Shipper => "New Shipper",
        _ => "New Item"
    };

    /// <summary>The repository role each kind is created in.</summary>
    public static string RoleFor(NewItemKind kind) => kind switch
    {
        NewItemKind.Bid => "Bids",
        NewItemKind.PurchaseOrder => "PurchaseOrders",
        NewItemKind.WorkOrder => "WorkOrders",
        NewItemKind.Shipper => "Shippers",
        _ => "Jobs"
    };

    public bool TryValidate(out string message)
    {
        // Task needs a description, and Bid and Job need a name; whitespace alone fails. PO, WO
        // and Shipper always pass and return an empty message.
        message = Kind switch
        {
            NewItemKind.Task when string.IsNullOrWhiteSpace(Description) =>
                "Description is required.",
            NewItemKind.Bid when string.IsNullOrWhiteSpace(Name) =>
                "Job name is required.",
            NewItemKind.Job when string.IsNullOrWhiteSpace(Name) =>
                "Job name is required.",
            _ => string.Empty
        };

        // An empty message means the draft is valid.
        return message.Length == 0;
    }

    public void Apply(TaskItem task)
    {
        task.Description = Description.Trim();

        // The flag is true only when the time part is not midnight: a value at 14:30 passes true,
        // one at 00:00 passes false. With no due date, any due value on the task is cleared.
        if (DueDate is { } d)
            TaskDue.Write(task, d, d.TimeOfDay != TimeSpan.Zero);
        else
            TaskDue.Clear(task);
    }

    public void Apply(bid bid)
    {
        // The name is always overwritten, while the optional values below are left alone when not
        // given, so values already on the bid survive.
        bid.name = Name.Trim();

        if (!string.IsNullOrWhiteSpace(ScopeName))
            bid.scopeName = ScopeName.Trim();

        if (Party is { } b)
            bid.customer = b;

        if (Contact is { } c)
            bid.SetContact(c);

        // Address fields are copied onto the bid only when at least one was filled in.
        if (!Address.IsEmpty())
            Address.CopyTo(bid);
    }

    public void Apply(job job)
    {
        job.name = Name.Trim();

        // The same as the bid overload, but without a scope.
        if (Party is { } b)
            job.customer = b;

        if (Contact is { } c)
            job.SetContact(c);

        if (!Address.IsEmpty())
            Address.CopyTo(job);
    }

    /// <summary>Purchase orders and work orders share this shape.</summary>
    public void Apply(orderbase order)
    {
        if (DueDate is { } d)
            order.dueDate = d;

        // On an order, the chosen party goes into the prospect field, and the address goes into
        // the ship-to address instead of the order itself.
        if (Party is { } b)
            order.prospect = b;

        if (Contact is { } c)
            order.contact = c;

        if (!Address.IsEmpty())
            Address.CopyTo(order.ShipToAddress);
    }
}
