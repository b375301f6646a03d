/*
 * Holds two extension helpers: one builds a new task with default fields, and the other copies
 * non-empty drawing details onto a drawing with a matching number.
 */
using Cards.Documents;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reactive;
using System.Reactive.Concurrency;
using Dorririo.UI;
using Cards.Services;
using Calteto.Repository;
using Calteto.Tools;
namespace DorriRio;

public static class CreationExtensions
{

    public static TaskItem CreateTask(this ICreateTasks ict, ILocator loc)
    {
        // The new task starts with no due date.
        var task = Dorririo.UI.Tasks.TaskPriority.CreateNewTask();
        task.SetAsNew();
        task.DateCreated = DateTime.Now;
        TaskDue.Clear(task);
        task.Description = "New Task";
        task.CreatedBy = loc.GetUser();

        return task;
    }

    public static void Update(this IDrawing dwg, Dorririo.AI.DrawingInfo info) {
        // Nothing changes unless the drawing numbers match. When they do, each field is
        // overwritten only if the incoming value is non-empty.
        if (dwg.number == info.DrawingNumber) {
            // A date string that fails to parse leaves the existing date unchanged instead of
            // throwing.
            if (info.Date.NotEmpty() && DateTime.TryParse(info.Date, out var date))
                dwg.date = date;
            if (info.Revision.NotEmpty())
                dwg.revision = info.Revision;
            if (info.RevisionName.NotEmpty())
                dwg.revision_name = info.RevisionName;
            if (info.Title.NotEmpty())
                dwg.title = info.Title;
        }
    }
}
