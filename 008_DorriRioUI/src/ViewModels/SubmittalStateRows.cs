/*
 * Declares three immutable positional records that carry row data for a submittal's timeline,
 * revision chain and notes.
 */
using System;
using Cards.Documents;

namespace Dorririo.UI.ViewModels;
/// <summary>
/// Unsaved defaults to false, so callers may omit it.
/// </summary>
public sealed record SubmittalTimelineEntry(DateTime When, string Text, bool Unsaved = false);
public sealed record SubmittalChainEntry(string Id, string Number, int Revision, bool IsCurrent);
public sealed record SubmittalNoteRow(string Text, DateTime On, string By, bool Unsaved);
