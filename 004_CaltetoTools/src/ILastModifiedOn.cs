using System;

namespace Calteto.Tools;

/// <summary>Contract for objects that track their last modification timestamp.</summary>
public interface ILastModifiedOn
{
    /// <summary>Gets or sets the last-modified timestamp.</summary>
    DateTime LastModifiedOn { get; set; }
}
