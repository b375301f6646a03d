using Cards.Documents;
using Cards.Services.Local;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// A user cell: a <see cref="SylanexAutocompleteCell{T}"/> over the users the autocomplete service
/// offers for the typed text.
///
/// <para>
/// It stores the whole <see cref="UserLink"/> rather than the text shown for it.
/// </para>
/// </summary>
public class SylanexUserCell : ComponentBase
{
    [Parameter] public UserLink? Value { get; set; }
    [Parameter] public EventCallback<UserLink?> ValueChanged { get; set; }
    [Parameter] public string Label { get; set; } = "User";
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public bool ReadOnly { get; set; }

    [Inject] private AutoCompleteService Autocomplete { get; set; } = null!;

    /// <summary>
    /// What a user is shown as: the display name when they have one, otherwise the email.
    /// </summary>
    public static string UserText(UserLink? user) => user?.DisplayName ?? user?.Email ?? string.Empty;

    /// <summary>
    /// Passes the chosen user, or null when cleared, straight to the owner; this cell holds no
    /// value of its own.
    /// </summary>
    private Task Changed(UserLink? value) => ValueChanged.InvokeAsync(value);

    /// <summary>
    /// Search the users matching the typed text; no text searches with an empty term.
    /// </summary>
    private async Task<IEnumerable<UserLink>> Search(string? text, CancellationToken token) =>
        await Autocomplete.GetUsers(text ?? string.Empty, token);

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<SylanexAutocompleteCell<UserLink>>(0);
        __builder.AddComponentParameter(1, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<UserLink?>(Value));
        __builder.AddComponentParameter(2, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<UserLink?>>(EventCallback.Factory.Create<UserLink?>(this, Changed)));
        // The cast picks the delegate type the autocomplete's parameter expects.
        __builder.AddComponentParameter(3, "SearchFunc", (Func<string, CancellationToken, Task<IEnumerable<UserLink>>>)Search);
        // Display name first, then email, then empty text, also for a null user.
        __builder.AddComponentParameter(4, "ToStringFunc", (Func<UserLink?, string?>)UserText);
        __builder.AddComponentParameter(5, "Label", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Label));
        __builder.AddComponentParameter(6, "Placeholder", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(Placeholder));
        __builder.AddComponentParameter(7, "ReadOnly", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(ReadOnly));
        __builder.CloseComponent();
    }
}
