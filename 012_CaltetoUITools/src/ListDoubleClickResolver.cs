/*
 * Picks the item for a list double click from hit-test facts passed in. It returns false only for
 * a null hit. Otherwise it returns true with the border child's context, else the element's
 * context, else null, in that order.
 */
namespace Calteto.UI.Tools;

internal static class ListDoubleClickResolver
	{
	internal static bool TryGetItem(
		object hitResult,
		bool borderHasElementChild,
		object borderChildContext,
		bool isFrameworkElement,
		object elementContext,
		out object item)
		{
		if (hitResult == null)
			{
			item = null;
			return false;
			}

		if (borderHasElementChild)
			{
			item = borderChildContext;
			return true;
			}

		if (isFrameworkElement)
			{
			item = elementContext;
			return true;
			}

		item = null;
		return true;
		}
	}
