using Cards.Documents;

namespace Dorririo.UI.ViewModels;

/// <summary>Recap criterion chip with its label.</summary>
public sealed record BidRecapChip(string Kind, string Key, string Label);
