/*
 * Empty subclass giving ExtraPriceType an AutoEnumList type of its own.
 */
using System.Text.Json;
using Calteto.Tools;

namespace Cards.Documents;

public class ExtraPriceTypeList : AutoEnumList<ExtraPriceType>
{
}
