/*
 * Read-only pair of a name and a boxed value, both fixed by the constructor.
 */
namespace Cards.Documents;

public struct EnumName {
	private readonly string name;
	private readonly object value;

	public EnumName(string name, object value) {
		this.name = name;
		this.value = value;
	}

	public string Name => name;

	public object Value => value;
}
