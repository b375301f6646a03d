/*
 * Starts an in-process API for each test, builds the task service on its locator and tokens, and
 * saves tasks through it before querying them back the way each screen does. Saved creates a task
 * owned by and assigned to the test user and lets a test adjust it before saving. Parameters gives
 * an emptied query, and Descriptions sorts results so the assertions ignore query order. Two tests
 * check due-date rules without the API, and two check attachment bytes going out and coming back.
 */
using System.Net.Http.Headers;
using Calteto.Repository;
using Cards.Documents;
using Cards.Documents.Authorization;
using Cards.Services;
using Dorririo.Api;
using DorriRio.Tests.Documents;
using DorriRio.Tests.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Kiota.Abstractions;

namespace DorriRio.Tests.Tasks;

/// <summary>
/// The desktop task screens' lists (TaskManagerViewModelBase, FollowupTasksViewModel,
/// SubTaskManagerViewModel, TaskTabViewModel) and the attachments of a task, through the services
/// they call, against the API replacement started in process.
/// </summary>
[Collection(ApiTests.Collection)]
public class TaskListTests : IAsyncLifetime
{
    /// <summary>
    /// Passed to ApiSession.StartAsync. Each test instance gets its own session from
    /// InitializeAsync, and DisposeAsync releases it.
    /// </summary>
    const string Secret = "task-list-tests-secret";
    ApiSession _api = null!;
    ILocator _loc = null!;
    ApiTokens _tokens = null!;
    TaskItemService _tasks = null!;

    static readonly UserLink Me = new() { Id = TestSignIn.UserId, Email = TestSignIn.Email, DisplayName = TestSignIn.DisplayName };
    static readonly UserLink Other = new() { Id = "user~other", Email = "other@tests.example", DisplayName = "Other" };

    public async Task InitializeAsync()
    {
        _api = await ApiSession.StartAsync(Secret);
        (_loc, _tokens) = (_api.Locator, _api.Tokens);

        _tasks = new TaskItemService(_tokens, _loc);
    }

    public async Task DisposeAsync()
    {
        await _api.DisposeAsync();
    }

    /// <summary>
    /// The mutation runs after the defaults and the new id are set, so a test can override
    /// CreatedBy, AssignedTo or any flag before the single save.
    /// </summary>
    async Task<TaskItem> Saved(string description, Action<TaskItem>? set = null)
    {
        var t = new TaskItem { Description = description, CreatedBy = Me, AssignedTo = Me, DateCreated = DateTime.Now };
        t.SetNewId();
        set?.Invoke(t);
        await _tasks.SaveDocument(t);
        return t;
    }

    /// <summary>
    /// ClearParameters is applied to a fresh instance, so the query holds only what the test adds
    /// afterwards, such as GlueId.
    /// </summary>
    static TaskQueryParameters Parameters()
    {
        var p = new TaskQueryParameters();
        p.ClearParameters();
        return p;
    }

    /// <summary>
    /// Sorted so the equality checks do not depend on the order in which the API returns tasks.
    /// </summary>
    static List<string?> Descriptions(IEnumerable<TaskItem> tasks) => tasks.Select(t => t.Description).OrderBy(d => d).ToList();

    [Fact]
    public async Task The_task_manager_lists_open_tasks_that_are_not_private()
    {
        await Saved("Shared");
        await Saved("Mine alone", t => t.Private = true);
        // Of the three tasks, only "Shared" is neither private nor completed, so the manager list
        // must drop the other two.
        await Saved("Done", t => t.Completed = true);

        var found = await _tasks.FindNonPrivateTasks(Parameters());

        Assert.Equal(["Shared"], Descriptions(found));
    }

    [Fact]
    public async Task The_follow_up_list_holds_my_tasks_handed_to_others()
    {
        await Saved("Handed over", t => t.AssignedTo = Other);
        await Saved("Kept");
        // Only "Handed over" is created by me and assigned elsewhere. "Kept" stays with me, and
        // "Theirs" was created by Other.
        await Saved("Theirs", t => { t.CreatedBy = Other; t.AssignedTo = Me; });

        var found = await _tasks.FindCreatedByNotAssignedToTasks(Parameters(), TestSignIn.UserId);

        Assert.Equal(["Handed over"], Descriptions(found));
    }

    [Fact]
    public async Task The_sub_task_list_holds_the_children_of_its_parent()
    {
        var parent = await Saved("Parent");
        await Saved("Child 1", t => t.parentId = parent.Id);
        await Saved("Child 2", t => t.parentId = parent.Id);
        // A child of a different parent id must not appear among this parent's sub-tasks.
        await Saved("Elsewhere", t => t.parentId = "TaskItem~other");

        var found = await _tasks.FindSubTasks(Parameters(), parent.Id);

        Assert.Equal(["Child 1", "Child 2"], Descriptions(found));
    }

    [Fact]
    public async Task A_task_glued_to_a_job_is_found_from_the_job()
    {
        var jobs = new JobFunctionService(_tokens, _loc);
        var j = await jobs.GetNewJob();
        j.name = "Mezzanine";
        await jobs.SaveDocument(j);
        var glued = new TaskItem { Description = "Order steel", CreatedBy = Me, AssignedTo = Me };
        glued.SetNewId();
        // GlueNewTask returns true when it links the task to a job it was not yet glued to. The
        // save comes afterwards, so the stored task carries the link.
        Assert.True(JobTaskGlue.GlueNewTask(glued, j, _loc));
        await _tasks.SaveDocument(glued);
        await Saved("Unrelated");

        // The job's task tab queries with the job's id as its glue id.
        var p = Parameters();
        p.GlueId = j.Id;
        var found = await _tasks.FindNonPrivateTasks(p);

        Assert.Equal(["Order steel"], Descriptions(found));
        Assert.True(JobTaskGlue.IsGluedTo(found.Single(), j));
        // Gluing it again to the same job adds nothing.
        Assert.False(JobTaskGlue.GlueNewTask(found.Single(), j, _loc));
    }

    [Fact]
    public void A_date_only_due_date_is_overdue_from_the_next_day_and_a_timed_one_from_its_instant()
    {
        var utc = TimeZoneInfo.Utc;
        var due = new DateTime(2026, 5, 5);
        // With UTC as the zone, a date-only due date of 5 May is still on time at 23:00 that day
        // and overdue at 00:30 on 6 May, so the whole due day counts.
        Assert.False(TaskDueClock.IsOverdueStored(due, false, new DateTime(2026, 5, 5, 23, 0, 0, DateTimeKind.Utc), utc));
        Assert.True(TaskDueClock.IsOverdueStored(due, false, new DateTime(2026, 5, 6, 0, 30, 0, DateTimeKind.Utc), utc));

        var timed = new DateTime(2026, 5, 5, 14, 0, 0, DateTimeKind.Utc);
        // A timed due date of 14:00 turns at the instant: 13:59 is not overdue and 14:01 is. A
        // null due date is never overdue.
        Assert.False(TaskDueClock.IsOverdueStored(timed, true, new DateTime(2026, 5, 5, 13, 59, 0, DateTimeKind.Utc), utc));
        Assert.True(TaskDueClock.IsOverdueStored(timed, true, new DateTime(2026, 5, 5, 14, 1, 0, DateTimeKind.Utc), utc));
        Assert.False(TaskDueClock.IsOverdueStored(null, false, DateTime.UtcNow, utc));
    }

    [Fact]
    public void A_pasted_due_date_with_a_month_name_and_no_time_stays_date_only()
    {
        // The text has no time, so timeSet is false and stored is midnight on 5 October, with no
        // shift from the given zone.
        Assert.True(TaskDueClock.TryParseDue("Oct 5, 2026", "America/Denver", null, out var stored, out var timeSet, out _));
        Assert.False(timeSet);
        Assert.Equal(new DateTime(2026, 10, 5), stored);
    }

    [Fact]
    public async Task An_attachment_is_saved_and_read_back_with_its_thumbnail()
    {
        var service = new AttachmentService(_tokens, _loc);
        var a = new Attachment { AttachmentType = AttachmentType.PDF, Data = [1, 2, 3, 4], Thumbnail = [9, 8] };
        a.SetNewId();

        // Data and thumbnail are written by separate calls, and each call returns true when it is
        // sent.
        Assert.True(await service.SaveAttachment(a));
        Assert.True(await service.SaveThumbnail(a));

        var back = new Attachment { Id = a.Id, AttachmentType = AttachmentType.PDF };
        // Loading into a new Attachment that has only the id and type fills both Data and
        // Thumbnail from what was saved.
        await service.LoadAttachment(back);
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, back.Data);
        Assert.Equal(new byte[] { 9, 8 }, back.Thumbnail);
    }

    [Fact]
    public async Task An_empty_attachment_is_not_sent_and_a_missing_one_reads_as_no_bytes()
    {
        var service = new AttachmentService(_tokens, _loc);
        var empty = new Attachment { AttachmentType = AttachmentType.PNG, Data = [] };
        empty.SetNewId();

        // An empty Data array makes SaveAttachment return false. Loading that never-saved id gives
        // an empty array rather than null.
        Assert.False(await service.SaveAttachment(empty));
        Assert.Empty(await service.LoadAttachment(empty.Id));
    }
}
