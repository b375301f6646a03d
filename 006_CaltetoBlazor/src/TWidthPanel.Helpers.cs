/*
 * Cascades itself to its child content so descendants can measure rendered elements through it,
 * falling back to fixed widths when measuring fails.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Runtime.InteropServices.JavaScript;
using System.Text.Json;
using MudBlazor;

namespace Calteto.Blazor;

#pragma warning disable IDE0130
public class TWidthPanel: ComponentBase, IAsyncDisposable
{
	[Parameter]
	public RenderFragment ChildContent { get; set; } = null!;

	[Inject]
	public CaltetoJsInterop jsi { get; set; } = null!;

	[Inject]
	private IJSRuntime js { get; set; } = null!;
	
	protected override async Task OnInitializedAsync()
	{
		await base.OnInitializedAsync();
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		await base.OnAfterRenderAsync(firstRender);
	}

	public async Task<double> MeasureWidth(ElementReference e)
	{
		try
		{
			return await jsi.MeasureWidth(e);
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
			// Any exception is logged and replaced by 100, so callers always get a number.
			return 100.0;
		}
	}

	public async Task<double> MaxWidths(IEnumerable<ElementReference> elements)
	{
		try
		{
			// Null or empty input returns 75 without any JS call.
			if (elements == null || !elements.Any()) return 75;

			IEnumerable<double> results;
			// References with an empty Id or no Context are skipped; if none remain, results is
			// empty and 75 is returned.
			IEnumerable<ElementReference> valid = elements.Where(e => e.Id.NotEmpty() && e.Context != null);
			List<Task<double>> tasks = new();

			foreach (ElementReference e in valid)
			{
				tasks.Add(MeasureWidth(e));
			}
			// Measurements run concurrently, and a failing element yields 100 instead of failing
			// the batch; for example, widths 80 and 120 plus one failure give 120.
			results = await Task.WhenAll(tasks);

			return results.Any() ? results.Max() : 75;
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
			return 75;
		}
	}

	public async ValueTask DisposeAsync()
	{
	}

	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<Microsoft.AspNetCore.Components.CascadingValue<Calteto.Blazor.TWidthPanel>>(0);
		__builder.AddComponentParameter(1, "Value", this);
		// IsFixed skips change notification, which suits a value that is always this panel.
		__builder.AddComponentParameter(2, "IsFixed", true);
		__builder.AddComponentParameter(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
			__builder2.AddContent(4, ChildContent);
		}
		));
		__builder.CloseComponent();
	}
}
#pragma warning restore IDE0130
