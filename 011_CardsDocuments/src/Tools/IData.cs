/*
 * Contract for splitting held data into a sequence of JsonDocument pieces.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace Cards.Documents.Tools
{
	public interface IData
	{
		public IEnumerable<JsonDocument> SplitData();
	}
}
