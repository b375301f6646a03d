/*
 * Contract for a single claim as a mutable type and value string pair.
 */
using System;

namespace Calteto.Login
{
	public interface IClaimModel
	{
		string Type { get; set; }
		string Value { get; set; }
	}
}
