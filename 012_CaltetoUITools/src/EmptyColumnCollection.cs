/*
 * A shared column collection that ignores inserts: Empty is one static instance whose InsertItem
 * does nothing and whose BasedOn, FooterColumns and WithChanges return Empty and ignore
 * assignments.
 */
namespace Calteto.UI.Tools;

public class EmptyColumnCollection : EditColumnCollection
	{
	public static EmptyColumnCollection Empty { get; } = new EmptyColumnCollection();
	protected override void InsertItem(int index, EditColumn item)
		{
		}
	public override EditColumnCollection BasedOn
		{
		get
			{
			return Empty;
			}
		set
			{
			//do nothing
			}
		}

	public override EditColumnCollection FooterColumns
		{
		get
			{
			return Empty;
			}
		set
			{
			//do nothing
			}
		}

	public override EditColumnCollection WithChanges
		{
		get
			{
			return Empty;
			}
		set
			{
			//do nothing
			}
		}

	}
