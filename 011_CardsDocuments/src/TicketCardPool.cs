using System;
using System.Collections.Generic;
using System.Linq;
using Calteto.Tools;

namespace Cards.Documents;

/// <summary>
/// Spreads a day's active time cards over its time ticket rows. Each time card may
/// back at most one time ticket row. A worked row is paired with the card whose planned
/// hours lie closest to the row's hours; a show up row is paired with the card whose
/// cost lies closest to the ticket's show up amount.
/// </summary>
public sealed class TicketCardPool
	{
		/// <summary>
		/// A ticket row still waiting for its card. Holds the card planned for the row's
		/// worked time as well as the card planned for its show up time.
		/// </summary>
		private sealed class Waiting
		{
			public Waiting(string employeeId, TimeTicket ticket, TimeTicketEnrty entry) {
				EmployeeId = employeeId;
				Ticket = ticket;
				Entry = entry;
			}

			public string EmployeeId { get; }

			public TimeTicket Ticket { get; }

			public TimeTicketEnrty Entry { get; }

			public bool Planned { get; set; }

			public timecard? Card { get; set; }

			public timecard? ShowUpCard { get; set; }
	}

	private readonly List<timecard> _cards;
	private readonly List<Waiting> _waiting;

	/// <summary>
	/// Builds a pool over a day's active ticket cards and its time tickets. Every ticket
	/// row with an employee becomes a waiting row, and all waiting rows are paired with
	/// the open cards at once.
	/// </summary>
	public TicketCardPool(IEnumerable<timecard> cards, IEnumerable<TimeTicket>? tickets = null, TimeTicketEmployeeMatcher? matcher = null) {
		_waiting = new List<Waiting>();
		_cards = cards.Where(c => c != null && c.Ticket && !c.IsDeleted).ToList();
		foreach (TimeTicket ticket in tickets ?? Array.Empty<TimeTicket>()) {
			if (ticket == null) {
				continue;
			}
			foreach (TimeTicketEnrty entry in ticket.EmployeeTickets) {
				string employeeId = matcher?.Match(entry)?.Id ?? entry.EmployeeId;
				// A row without an employee cannot be matched to any card. A row that is already
				// waiting is skipped, so the same entry never holds two cards.
				if (!employeeId.NotEmpty() || Find(employeeId, entry) != null) {
					continue;
				}
				_waiting.Add(new Waiting(employeeId, ticket, entry));
			}
		}
		Plan();
	}

	public IReadOnlyList<timecard> Cards => _cards;

	/// <summary>
	/// Hands out the card that backs the row's worked time, or its show up time when
	/// showUp is set, and removes it from the pool. A card already linked to the row wins;
	/// otherwise the card planned for the row is taken. Returns null when the pool holds
	/// no card for the row.
	/// </summary>
	public timecard? Claim(string employeeId, TimeTicket ticket, TimeTicketEnrty entry, bool showUp) {
		// A card already linked to this row wins over the plan, even when the plan had given the
		// row a different card.
		int index = _cards.FindIndex(c => TimeCardAutoImport.IsLinkedCard(c, employeeId, ticket, entry, showUp));
		if (index >= 0) {
			return TakeAt(index);
		}
		Waiting? waiting = Find(employeeId, entry);
		if (waiting == null) {
			waiting = new Waiting(employeeId, ticket, entry);
			_waiting.Add(waiting);
			Plan();
		}
		// The planned slot is cleared before the card is taken, so a second Claim for the same row
		// and kind returns null.
		timecard? card = showUp ? waiting.ShowUpCard : waiting.Card;
		if (showUp) {
			waiting.ShowUpCard = null;
		}
		else {
			waiting.Card = null;
		}
		if (card == null) {
			return null;
		}
		index = _cards.FindIndex(c => c == card);
		// The planned card may already be gone, taken by another row as its linked card. In that
		// case the row gets nothing.
		return index >= 0 ? TakeAt(index) : null;
	}

	private timecard TakeAt(int index) {
		timecard card = _cards[index];
		_cards.RemoveAt(index);
		return card;
	}

	private Waiting? Find(string employeeId, TimeTicketEnrty entry) {
		return _waiting.Find(w => ReferenceEquals(w.Entry, entry) && SameEmployee(w.EmployeeId, employeeId));
	}

	/// <summary>
	/// Pairs every not yet planned row with the free cards that could be its own, in two
	/// passes. Only cards without a ticket id that no row holds yet are free.
	/// The worked pass skips rows with show up time alone and rows that already have a
	/// linked card, and pairs by the closest planned hours.
	/// The show up pass takes rows with show up time and no linked show up card. It
	/// prefers rows with show up time alone, then rows that have a worked card, and pairs
	/// by the closest cost to the show up amount.
	/// Ties are settled by ticket id, entry id, entry hours and card id.
	/// </summary>
	private void Plan() {
		// Only rows added since the last run are planned, so calling Plan again never moves cards
		// that were handed out before.
		List<Waiting> open = _waiting.Where(w => !w.Planned).ToList();
		if (open.Count == 0) {
			return;
		}
		// Cards already planned for earlier rows stay held, so a row added later by Claim cannot
		// take a card that was promised to another row.
		HashSet<timecard> held = new HashSet<timecard>(_waiting.SelectMany(w => new[] { w.Card, w.ShowUpCard }).OfType<timecard>(), ReferenceEqualityComparer.Instance);
		// Cards are grouped by employee without regard to case, which matches SameEmployee. A card
		// with no employee lands under the empty key, and a row never reaches that key because
		// rows with empty ids are never added.
		Dictionary<string, List<timecard>> free = _cards.Where(c => c.TicketId.IsEmpty() && !held.Contains(c)).GroupBy(c => c.EmployeeId ?? string.Empty, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.ToList(), StringComparer.OrdinalIgnoreCase);

		Assign(open.Where(w => !OnlyShowUp(w) && !HasLinkedCard(w, showUp: false)), free, showUp: false, _ => 0, (w, c) => Math.Abs(CardHours(c) - EntryHours(w)), (w, c) => w.Card = c);

		// Tier 0 rows with show up time alone come first, since a show up card is the only card
		// they can get. Tier 1 rows already have a worked card, and tier 2 rows have none yet.
		Assign(open.Where(w => w.Ticket.ShowUp > 0.0m && !HasLinkedCard(w, showUp: true)), free, showUp: true, w => OnlyShowUp(w) ? 0 : w.Card != null || HasLinkedCard(w, showUp: false) ? 1 : 2, (w, c) => Math.Abs(c.Cost - w.Ticket.ShowUp), (w, c) => w.ShowUpCard = c);

		// A row is marked as planned even when it got no card, so a later Plan does not pair it
		// again with whatever cards are left.
		foreach (Waiting waiting in open) {
			waiting.Planned = true;
		}
	}

	private static void Assign(IEnumerable<Waiting> entries, Dictionary<string, List<timecard>> free, bool showUp, Func<Waiting, int> tier, Func<Waiting, timecard, decimal> distance, Action<Waiting, timecard> give) {
		var pairs = new List<(Waiting Waiting, timecard Card, int Tier, decimal Distance)>();
		foreach (Waiting waiting in entries) {
			if (!free.TryGetValue(waiting.EmployeeId, out List<timecard>? cards)) {
				continue;
			}
			foreach (timecard card in cards) {
				if (TimeCardAutoImport.IsLegacyTicketCard(card, waiting.EmployeeId, waiting.Ticket, waiting.Entry, showUp)) {
					pairs.Add((waiting, card, tier(waiting), distance(waiting, card)));
				}
			}
		}
		var handed = new HashSet<Waiting>(ReferenceEqualityComparer.Instance);
		var claimed = new HashSet<timecard>(ReferenceEqualityComparer.Instance);
		// Sorting every candidate pair and then handing out greedily gives each row and each card
		// at most one partner, lower tiers first, and the result does not depend on input order.
		// Example: rows of 8 and 6 hours with cards of 7.5 and 6 pair 6 with 6 (distance 0) before
		// 8 with 7.5 (distance 0.5).
		foreach ((Waiting waiting, timecard card, _, _) in pairs.OrderBy(p => p.Tier).ThenBy(p => p.Distance).ThenBy(p => p.Waiting.Ticket.Id ?? string.Empty, StringComparer.Ordinal).ThenBy(p => p.Waiting.Entry.Id ?? string.Empty, StringComparer.Ordinal).ThenBy(p => EntryHours(p.Waiting)).ThenBy(p => p.Card.Id ?? string.Empty, StringComparer.Ordinal)) {
			if (handed.Contains(waiting) || claimed.Contains(card)) {
				continue;
			}
			give(waiting, card);
			handed.Add(waiting);
			claimed.Add(card);
			// Removing the card from the shared lists keeps the later show up pass from offering a
			// card the worked pass has already given out.
			free[waiting.EmployeeId].RemoveAll(c => c == card);
		}
	}

	private bool HasLinkedCard(Waiting w, bool showUp) {
		return _cards.Any(c => TimeCardAutoImport.IsLinkedCard(c, w.EmployeeId, w.Ticket, w.Entry, showUp));
	}

	private static bool SameEmployee(string? a, string? b) {
		return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
	}

	private static decimal EntryHours(Waiting w) {
		return w.Entry.Hours ?? w.Ticket.Hours;
	}

	/// <summary>
	/// A row saved as show up time alone: a show up but not a minute of regular work.
	/// </summary>
	private static bool OnlyShowUp(Waiting w) {
		return w.Ticket.ShowUp > 0.0m && EntryHours(w) == 0m;
	}

	/// <summary>
	/// A card's planned hours: its ticket hours when they are set, else its stored hours.
	/// </summary>
	private static decimal CardHours(timecard card) {
		// A TicketHours value of zero counts as not set.
		return card.TicketHours != 0m ? card.TicketHours : card.Hours;
	}
}
