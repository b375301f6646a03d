using System.Text.Json.Serialization;

namespace Dorririo;

/// <summary>
/// AlreadyRunning and LockHeld mean the check did not run to completion.
/// </summary>
public enum UpdateCheckOutcome { Finished, AlreadyRunning, LockHeld }

// Serialized by member name elsewhere; never reorder or rename a member.
public enum SkippedUpdateAction { Download, Ask, Skip, OfferNormally }
