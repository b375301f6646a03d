using System;

namespace DorriRio;

/// <summary>The arguments of an item-edit event of an editable list.</summary>
public class EditItemEventArgs : EventArgs
{
}
