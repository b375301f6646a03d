using System;
using System.Text.Json.Serialization;

namespace Cards.Documents;


///<Summary>
/// A claim dictates what has to be granted in order for a user to access a data source. Claims are multi-dimensional and
/// a user may have multiple claims. Claim types are VIEW (access for Read operations), NEW (access to Create operations), and EDIT (access
/// to Edit and Delete operations)
///</Summary>
[Flags]
public enum ClaimType
{ 
    /// <summary>
    /// As a [Flags] enum, values combine; for example VIEW|EDIT is 5.
    /// </summary>
    NONE = 0,
    VIEW = 0x001,
    /// <summary>
    /// Access to batch, create items
    /// </summary>
    NEW = 0x002,
    EDIT = 0x004
}
