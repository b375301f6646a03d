/*
 * Mutable address sub-document with five nullable parts. Every setter passes propChange, so the
 * computed SingleLine and FormattedAddress raise change notifications whenever a part changes.
 * Formatting is delegated to the IAddress extensions. Equality compares the parts, and Clone
 * produces a copy with a null parent and property.
 */
using System.Text.Json.Serialization;
using Calteto.Documents;
using Calteto.Tools;

namespace Cards.Documents;

public class address : SubDocument, IAddress
{
	public address(Calteto.Repository.IDocument? parent, string? property) : base(parent, property)
	{
	}

	public address()
    {
    }

	private string? _address1;

	public string? address1
	{
		get => _address1;
		// Raises change notifications for SingleLine and FormattedAddress, because they are
		// computed from the parts and have no setters of their own.
		set => Set(ref _address1, value, propChange);
	}

	/// <summary>
	/// When address2 is null it is left out of the JSON.
	/// </summary>
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public string? address2
	{
		get => _address2;
		set => Set(ref _address2, value, propChange);
	}

	public string? city
	{
		get => _city;
		set => Set(ref _city, value, propChange);
	}

	public string? state
	{
		get => _state;
		set => Set(ref _state, value, propChange);
	}

	public string? zip
	{
		get => _zip;
		set => Set(ref _zip, value, propChange);
	}

	private string? _address2;
	private string? _city;
	private string? _state;
	private string? _zip;

	private void propChange(string? prop, object? value)
	{
		RaisePropertyChanged(nameof(SingleLine));
		RaisePropertyChanged(nameof(FormattedAddress));
	}

	public bool IsEmpty()
	{
		// Returns true only if all five parts are null or whitespace.
		return address1.IsNullOrWhiteSpace() && 
			address2.IsNullOrWhiteSpace() && 
			city.IsNullOrWhiteSpace() && 
			state.IsNullOrWhiteSpace() && 
			zip.IsNullOrWhiteSpace();
	}

	[JsonIgnore]
	public string FormattedAddress => ToString();


	#region Formatted Address Output

	[JsonIgnore]
	public string SingleLine => this.ToSingleLineString();

	/// <summary>
	/// Returns a formatted, printable address string.
	/// Includes street address, address2 (if present), city, state and ZIP code.
	/// </summary>
	public override string ToString() => AddressRecordExtensions.ToMultiLineString(this);

	/// <summary>
	/// Builds a search string from address1, city, state and ZIP, turning spaces into '+'. Address2
	/// is excluded and the ZIP is only trimmed. For example, "1 Main", "Reno", "NV", "89501"
	/// becomes "1+Main+Reno+NV+89501". A null part becomes empty, which leaves adjacent '+' signs.
	/// </summary>
	public string ToUrlQuery()
	{
		var a = address1?.Replace(" ", "+") ?? "";
		var b = city?.Replace(" ", "+") ?? "";
		var c = state?.Replace(" ", "+") ?? "";
		var d = zip?.Trim() ?? "";

		return string.Join("+", [a, b, c, d]);
	}

	#endregion 

	public override bool Equals(object? obj)
	{
		if (obj is address o)
			return address1 == o.address1 &&
				   address2 == o.address2 &&
				   city == o.city &&
				   state == o.state &&
				   zip == o.zip;

		return base.Equals(obj);
	}

	/// <summary>
	/// Field-equal addresses have the same SingleLine, so their hashes agree with Equals.
	/// </summary>
	public override int GetHashCode() => SingleLine.GetHashCode();

	#region Copy Methods

	public void CopyTo(address a)
	{
		a.address1 = address1;
		a.address2 = address2;
		a.city = city;
		a.state = state;
		a.zip = zip;
	}

	public void CopyTo(IHaveAddress item)
	{
		if (item == null) return;
		// If the target has no address, it receives a clone rather than this instance, so the two
		// objects never share one sub-document.
		if (item.address == null)
		{
			item.address = this.Clone();
			return;
		}

		CopyTo(item.address);
	}

	/// <summary>
	/// Creates a detached copy of this address, not bound to any Document.
	/// Safe to use after network/database round-trips or across queues.
	/// </summary>
	public address Clone()
	{
		// The copy is made between StartMapping/DisableTracking and the matching
		// EnableTracking/EndMapping calls, which are undone in reverse order.
		var existing = new address(null, null);
		existing.StartMapping();
		existing.DisableTracking();
		CopyTo(existing);
		existing.EnableTracking();
		existing.EndMapping();
		return existing;
	}

	#endregion

	/// <summary>
	/// Converts to an addressRecord snapshot with the same five parts.
	/// </summary>
	public static implicit operator addressRecord(address a) => new addressRecord(a.address1, a.address2, a.city, a.state, a.zip);
}
