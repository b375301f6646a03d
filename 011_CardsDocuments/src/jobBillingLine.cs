/*
 * Billing line sub-document holding a description, a G/L account and an amount. Each setter goes
 * through Set so the owning document sees changes.
 */
using System.ComponentModel;
using Calteto.Documents;
using Calteto.Repository;

namespace Cards.Documents;

public class jobBillingLine : SubDocument
{
	private string _description;

	private string _glAccount;

	private decimal _amount;

	public string Description
	{
		get
		{
			return _description;
		}
		set
		{
			Set(ref _description, value);
		}
	}

	[DisplayName("G/L Account")]
	public string GLAccount
	{
		get
		{
			return _glAccount;
		}
		set
		{
			Set(ref _glAccount, value);
		}
	}

	public decimal Amount
	{
		get
		{
			return _amount;
		}
		set
		{
			Set(ref _amount, value);
		}
	}
}
