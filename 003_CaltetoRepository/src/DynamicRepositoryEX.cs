/*
 * Unwraps a DynamicData Optional, returning its value or default when empty.
 */
namespace Calteto.Repository;

public static class DynamicRepositoryEX {
	public static T? Value<T>(this DynamicData.Kernel.Optional<T> op) {
		if (op.HasValue) { return op.Value; }
		// For value types T this is default(T), such as 0, not null.
		return default;
	}
}
