using MudBlazor;

namespace Dorririo.UI.Components;

/// <summary>The icons of the job page's toolbar, by what the buttons do.</summary>
public static class MudIcons
{
    public const string Save = Icons.Material.Filled.Save;
    public const string AddExisting = Icons.Material.Filled.PlaylistAdd;
    public const string Customer = Icons.Material.Filled.Person;
    public const string Tools = Icons.Material.Filled.Build;
    public const string Calculator = Icons.Material.Filled.Calculate;
}
