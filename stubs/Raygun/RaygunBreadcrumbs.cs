// Stand-in for Mindscape.Raygun4Net.Breadcrumbs (RaygunBreadcrumb, RaygunBreadcrumbs.Record): the
// breadcrumbs are kept in memory (the newest 32) and go with the next report of the stand-in
// RaygunClient.
namespace Mindscape.Raygun4Net.Breadcrumbs;

public class RaygunBreadcrumb
{
	public string? Message { get; set; }
	public string? Category { get; set; }
	public DateTime Timestamp { get; } = DateTime.UtcNow;
}

public static class RaygunBreadcrumbs
{
	const int Capacity = 32;
	static readonly Queue<RaygunBreadcrumb> crumbs = new();

	public static void Record(RaygunBreadcrumb crumb)
	{
		lock (crumbs)
		{
			crumbs.Enqueue(crumb);
			while (crumbs.Count > Capacity)
				crumbs.Dequeue();
		}
	}

	internal static IReadOnlyList<RaygunBreadcrumb> TakeAll()
	{
		lock (crumbs)
		{
			var all = crumbs.ToList();
			crumbs.Clear();
			return all;
		}
	}
}
