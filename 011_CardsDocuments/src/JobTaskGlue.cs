/*
 * Links tasks to the job behind a document or document view model: it answers whether a context is
 * a job and whether a task is already glued to it, and creates and publishes new glue.
 */
#nullable enable
using Calteto.Repository;

namespace Cards.Documents;

public static class JobTaskGlue
	{
	public static bool IsJob(IDocument context)
	{
		return Job(context) != null;
	}

	public static bool IsGluedTo(TaskItem task, IDocument context)
		{
		var j = Job(context);
		return task != null && j != null && task.GlueExists(j);
		}

	/// <summary>
	/// Glues the task to the job of the given context and publishes the new glue.
	/// </summary>
	public static bool GlueNewTask(TaskItem task, IDocument context, ILocator locator)
		{
		var j = Job(context);
		if (task == null || locator == null || j == null || task.GlueExists(j))
			return false;

		var glue = task.GlueTo(j, locator, "GeneralGlue");
		TaskGlueEditor.Publish(glue, j, locator);
		// Success means the task's glue collection holds this exact new glue object after
		// publishing, compared by reference.
		return task.Glue?.Any(item => ReferenceEquals(item, glue)) == true;
		}

	public static job? Job(IDocument context)
		{
		return context switch
			{
			job j => j,
			IDocumentVM vm => vm.Document as job,
			_ => null
			};
		}
	}
