namespace DorriRio;

/// <summary>
/// Marks a view model that creates tasks: CreationExtensions.CreateTask makes a new task for it.
/// </summary>
public interface ICreateTasks
{
}
