/*
 * Builds the plain-text and HTML bodies of a purchase-order email. Both follow the same order: an
 * optional greeting with the contact's first name, then a sentence naming the PO number, will-call
 * or delivery and a relative due date. After that comes one line per item with its notes, then a
 * signature. The HTML form separates parts with <br> tags, puts notes in parentheses on the item's
 * own line and adds each line's total cost.
 */
using System.Text;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

public static class PurchaseOrderEmail
{
    /// <summary>
    /// Compares dates only, so times are ignored. Worked example with today a Monday: Monday gives
    /// "today" and Tuesday "tomorrow". Wednesday and Thursday give their weekday names, while
    /// Friday onward and any past date give the culture's short date.
    /// </summary>
    public static string FormatDueDate(DateTime? date, DateTime? today = null)
    {
        if (!date.HasValue)
            return string.Empty;
        var t = today?.Date ?? DateTime.Today;
        var d = date.Value.Date;
        if (d == t)
            return "today";
        if (d == t.AddDays(1))
            return "tomorrow";
        if (d > t && d < t.AddDays(4))
            return d.DayOfWeek.ToString();
        return d.ToShortDateString();
    }

    public static string PlainBody(
        purchaseorder po,
        IEnumerable<poitem> items,
        string? contactFirstName,
        string? displayName,
        string? email,
        DateTime? today = null)
    {
        var sb = new StringBuilder();
        AppendGreeting(sb, contactFirstName);
        sb.AppendLine();
        sb.Append(OrderSentence(po, today));
        sb.AppendLine();
        sb.AppendLine();
        foreach (var item in items)
        {
            AppendLinePlain(sb, item);
            if (!item.notes.IsNullOrWhiteSpace())
                sb.AppendLine(item.notes);
        }
        sb.AppendLine();
        AppendSignature(sb, displayName, email, false);
        return sb.ToString();
    }

    public static string HtmlBody(
        purchaseorder po,
        IEnumerable<poitem> items,
        string? contactFirstName,
        string? displayName,
        string? email,
        DateTime? today = null)
    {
        var sb = new StringBuilder();
        AppendGreeting(sb, contactFirstName);
        sb.Append("<br>");
        sb.Append(OrderSentence(po, today));
        sb.Append("<br>");
        sb.Append("<br>");
        foreach (var item in items)
        {
            AppendLineHtml(sb, item);
            if (!item.notes.IsNullOrWhiteSpace())
                sb.Append($"   ( {item.notes} )");
            sb.Append("<br>");
        }
        sb.AppendLine("<br>");
        AppendSignature(sb, displayName, email, true);
        return sb.ToString();
    }

    static string OrderSentence(purchaseorder po, DateTime? today)
    {
        return po.willCall
            ? $"Please order on PO#{po.number} for Will Call {FormatDueDate(po.dueDate, today)}"
            : $"Please order on PO#{po.number} for delivery {FormatDueDate(po.dueDate, today)}";
    }

    static void AppendGreeting(StringBuilder sb, string? contactFirstName)
    {
        // Without a first name the greeting and its comma are left out, but callers still add the
        // break that follows it.
        if (string.IsNullOrWhiteSpace(contactFirstName))
            return;
        sb.Append(contactFirstName);
        sb.Append(",");
    }

    static void AppendLinePlain(StringBuilder sb, poitem item)
    {
        sb.Append($"({item.quan}) ");
        AppendDescription(sb, item);
        if (item.length > 0)
            sb.Append($"x {Length.Format(item.length)} ");
        if (item.costper > 0)
            sb.Append($"@ {item.costper:$#,###0.00###}/{item.costdesig}");
        sb.AppendLine();
    }

    static void AppendLineHtml(StringBuilder sb, poitem item)
    {
        sb.Append($"({item.quan}) ");
        AppendDescription(sb, item);
        if (item.length > 0)
            sb.Append($"x {Length.Format(item.length)} ");
        if (item.costper > 0)
            sb.Append($"@ {item.costper:$#,###0.00###}/{item.costdesig} = {item.totalcost:c}");
    }

    static void AppendDescription(StringBuilder sb, poitem item)
    {
        // Type, size and grade are written in that order, each followed by a space; empty parts
        // are skipped.
        foreach (var part in new[] { item.type, item.size, item.grade })
        {
            if (part.NotEmpty())
                sb.Append($"{part} ");
        }
    }

    static void AppendSignature(StringBuilder sb, string? displayName, string? email, bool html)
    {
        if (html)
        {
            sb.AppendLine("<br>Thank you,");
            sb.AppendLine($"<br>{displayName}");
            sb.AppendLine("<br>Sample Steel Supply Co.");
            sb.AppendLine($"<br>{email}");
        }
        else
        {
            sb.AppendLine("Thank you,");
            sb.AppendLine(displayName);
            sb.AppendLine("Sample Steel Supply Co.");
            sb.AppendLine(email);
        }
    }
}
