/*
 * Claim holds a name, value and level as strings; each setter passes its backing field by
 * reference to the inherited Set helper.
 */
using Calteto.Documents;

namespace Cards.Documents;

public class Claim : SubDocument
{
    private string _name;
    private string _value;
    private string _level;
    public string Name { get => _name; set => Set(ref _name, value); }
    public string Value { get => _value; set => Set(ref _value, value); }
    public string Level { get => _level; set => Set(ref _level, value); }

}
