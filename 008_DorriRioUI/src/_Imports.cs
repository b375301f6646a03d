/*
 * Declares a set of using directives and an empty class.
 */
using System.Collections.Immutable;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reactive.Linq;
using Cards.Documents;
using Cards.Reports.Core;
using Cards.Services;
using DevExpress.Blazor.Reporting;
using DevExpress.XtraReports.UI;
using DynamicData;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Calteto.Blazor;
using Calteto.Repository;
using Calteto.Tools;
namespace Dorririo.UI;


public class _Imports
{
	/// <summary>
	/// Takes no arguments and has an empty body.
	/// </summary>
	protected void Execute()
	{
	}
}
