using Microsoft.AspNetCore.Components;

namespace Dorririo.UI.Components;

/// <summary>
/// Heading text for the Task dialog.
/// Title is just <c>"Task - " + Description</c> (an empty description leaves <c>Task - </c>
/// with nothing after it; never trimmed or defaulted here).
/// </summary>
public static class TaskDialogHeading
{
	/// <summary>
	/// A null description gives the same "Task - " as an empty one.
	/// </summary>
	public static string Title(string description) => "Task - " + (description ?? string.Empty);

	/// <summary>Due date text; the time is appended only when it is set.</summary>
	public static string Due(DateTime? value, bool dueTimeSet)
	{
		// No due date gives an empty string; the time part is added only when TimeText returns
		// something.
		if (value is not { } date)
			return string.Empty;
		var time = TaskDueEdit.TimeText(value, dueTimeSet);
		return string.IsNullOrEmpty(time) ? TaskDueEdit.DateText(value) : TaskDueEdit.DateText(value) + " " + time;
	}

	/// <summary>Created date text.</summary>
	public static string Created(DateTime value) => TaskCreatedInfo.DateText(value);
}
