/*
 * Builds task queries on the sync query service. Each finder starts from Query(), adds its filter
 * clauses, merges the caller's parameters through AddParameters and executes. The finders that
 * take parameters then filter locally with KeepDueDays against the viewer's clock. The My* methods
 * read the signed-in User and return an empty sequence without querying when there is none.
 * AssignedTasksQuery is public and returned unexecuted, so both FindAssignedTasks overloads share
 * one set of filters.
 */
using System.Linq.Expressions;

using Cards.Documents;
using Cards.Documents.Authorization;

using Calteto.Repository;

namespace Cards.Services;

public class TaskItemService : SyncQueryService<TaskItem>
{
	public TaskItemService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc) { }

	/// <summary>
	/// Open tasks assigned to the signed-in user; both clauses must hold, so completed tasks are
	/// left out.
	/// </summary>
	public async Task<IEnumerable<TaskItem>> MyTasks()
	{
		var user = User;
		if (user != null)
		{
			return await Query()
				.Add<TaskItem>(b => b.AssignedTo.Id == user.Id)
				.Add<TaskItem>(t => t.Completed == false)
				.Execute();
		}
		return Enumerable.Empty<TaskItem>();
	}

	public async Task<IEnumerable<TaskItem>> MyCreatedTasks()
	{
		var user = User;
		if (user != null)
		{
			return await Query()
				.Add<TaskItem>(b => b.CreatedBy.Id == user.Id)
				.Add<TaskItem>(t => t.Completed == false)
				.Execute();
		}
		return Enumerable.Empty<TaskItem>();
	}

	/// <summary>
	/// Completed tasks the signed-in user created, not those assigned to them; it matches
	/// MyCreatedTasks except for the completed flag.
	/// </summary>
	public async Task<IEnumerable<TaskItem>> MyCompletedTasks()
	{
		var user = User;
		if (user != null)
		{
			return await Query()
				.Add<TaskItem>(b => b.CreatedBy.Id == user.Id)
				.Add<TaskItem>(t => t.Completed == true)
				.Execute();
		}
		return Enumerable.Empty<TaskItem>();
	}

	public async Task<IEnumerable<TaskItem>> FindTasks(TaskQueryParameters parameters)
	{
		// Due days are filtered locally against the viewer's clock.
		return (await Query().AddParameters(parameters).Execute()).KeepDueDays(parameters, TaskDueClock.Viewer);
	}

	/// <summary>
	/// The id filter is part of the server query, so only matching ids are fetched before the local
	/// due-day pass.
	/// </summary>
	public async Task<IEnumerable<TaskItem>> FindTasks(TaskQueryParameters parameters, IEnumerable<string> ids)
	{
		// The id filter goes in the query itself.
		return (await Query().ArrayContains<TaskItem>(ids, "Id")
			.AddParameters(parameters).Execute()).KeepDueDays(parameters, TaskDueClock.Viewer);
	}

	public virtual async Task<IEnumerable<TaskItem>> FindNonPrivateTasks(TaskQueryParameters parameters)
	{
		return (await Query().Add<TaskItem>(b => b.Private == false)
			.AddParameters(parameters).Execute()).KeepDueDays(parameters, TaskDueClock.Viewer);
	}

	public async Task<IEnumerable<TaskItem>> FindNonPrivateTasks(TaskQueryParameters parameters, IEnumerable<string> ids)
	{
		return (await Query().ArrayContains<TaskItem>(ids, "Id").Add<TaskItem>(b => b.Private == false)
			.AddParameters(parameters).Execute()).KeepDueDays(parameters, TaskDueClock.Viewer);
	}

	public virtual async Task<IEnumerable<TaskItem>> FindAssignedTasks(TaskQueryParameters parameters, string assignedtoId)
	{
		return (await AssignedTasksQuery(parameters, assignedtoId).Execute())
			.KeepDueDays(parameters, TaskDueClock.Viewer);
	}

	public virtual async Task<IEnumerable<TaskItem>> FindAssignedTasks(TaskQueryParameters parameters, string assignedtoId, IEnumerable<string> ids)
	{
		// Blank ids are dropped and repeats are removed with ordinal comparison, so "a" and "A"
		// both stay.
		var distinctIds = (ids ?? Enumerable.Empty<string>())
			.Where(id => !string.IsNullOrWhiteSpace(id))
			.Distinct(StringComparer.Ordinal)
			.ToList();
		// Here an empty id set means no tasks. A null ids argument to AssignedTasksQuery instead
		// means no id filter at all. A blank assignee also returns nothing, without a query.
		if (distinctIds.Count == 0 || string.IsNullOrWhiteSpace(assignedtoId))
		{
			return Enumerable.Empty<TaskItem>();
		}
		return (await AssignedTasksQuery(parameters, assignedtoId, distinctIds).Execute())
			.KeepDueDays(parameters, TaskDueClock.Viewer);
	}

	/// <summary>
	/// Clauses are added as the optional id filter, then the assignee, then the caller's
	/// parameters.
	/// </summary>
	public DynamicQueryParameters<TaskItem> AssignedTasksQuery(TaskQueryParameters parameters, string assignedtoId, IReadOnlyCollection<string>? ids = null)
	{
		var query = Query();
		if (ids != null)
		{
			query.ArrayContains<TaskItem>(ids, "Id");
		}
		return query.Add<TaskItem>(b => b.AssignedTo.Id == assignedtoId)
			.AddParameters(parameters);
	}

	public virtual async Task<IEnumerable<TaskItem>> FindSubTasks(TaskQueryParameters parameters, string parentId)
	{
		return (await Query().Add<TaskItem>(b => b.parentId == parentId).AddParameters(parameters).Execute())
			.KeepDueDays(parameters, TaskDueClock.Viewer);
	}

	public virtual async Task<IEnumerable<TaskItem>> FindCreatedByNotAssignedToTasks(TaskQueryParameters parameters, string createdbyId)
	{
		// Tasks the given user created but assigned to someone else; tasks they assigned to
		// themselves drop out.
		return (await Query().Add<TaskItem>(b => b.CreatedBy.Id == createdbyId && b.AssignedTo.Id != createdbyId)
			.AddParameters(parameters).Execute())
			.KeepDueDays(parameters, TaskDueClock.Viewer);
	}

	/// <summary>
	/// The group sets no GroupId, only the company scope.
	/// </summary>
	protected override GroupSync GetGroupSync() => new GroupSync { GroupName = "TaskItems", IncludeCompanyId = true };
}
