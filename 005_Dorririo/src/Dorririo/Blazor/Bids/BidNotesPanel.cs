/*
 * Renders the bid's notes as three-line text fields, newest first, under a New Note button that is
 * disabled when the view model cannot create. Typing into a field writes straight into that note
 * object and then asks the view model to refresh its latest notes, so all state stays in the view
 * model.
 */
using System.Linq;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using DorriRio.Bids;

namespace DorriRio.Blazor.Bids;

/// <summary>
/// Notes tab of the bid page: the bid's notes, newest first, each editable; a new note goes on
/// top, and every edit refreshes the bid's latest status note.
/// </summary>
public class BidNotesPanel : ComponentBase
{
    [CascadingParameter]
    public required BidsViewModel VM { get; set; }

    private void NewNote() => VM.NewNote();

    private void SetNote(bidNote note, string text)
    {
        note.Notes = text;
        // Runs after the text is stored, so the refresh sees the new wording.
        VM.UpdateLatestNotes();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bh-scroll bh-page-pad");

        builder.OpenComponent<MudButton>(2);
        builder.AddComponentParameter(3, "Disabled", !VM.CanCreate);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, NewNote));
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(c => c.AddContent(6, "New Note")));
        builder.CloseComponent();

        // A null Notes list renders only the button. Descending order on createdOn puts notes with
        // no date last.
        foreach (var note in (VM.Notes ?? Enumerable.Empty<bidNote>()).OrderByDescending(n => n.createdOn))
        {
            builder.OpenComponent<MudTextField<string>>(7);
            // Keying by the note object keeps each field tied to its note when the order shifts,
            // for example after a new note goes on top.
            builder.SetKey(note);
            builder.AddComponentParameter(8, "Value", note.Notes);
            builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, text => SetNote(note, text)));
            builder.AddComponentParameter(10, "Label", note.createdOn?.ToShortDateString() ?? string.Empty);
            builder.AddComponentParameter(11, "Lines", 3);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
}
