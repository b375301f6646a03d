/*
 * Provides date and date-time editors that switch between a read-only TextBlock, which formats the
 * value through a converter, and a DevExpress DateEdit that opens its popup as soon as it loads.
 * The base class treats a DateTime equal to default as empty when deciding whether to show the
 * watermark. The date control binds its editor through a cloned binding with an explicit update
 * trigger and stores the binding expression in _editBinding. The date-time control has no binding:
 * it copies Value into the editor when it creates it and copies the result back in OnEditEnded.
 * Both controls build the view TextBlock once and keep it in the shared viewElement field.
 */
namespace Calteto.UI.Tools;

using System;
using System.Windows;
using DevExpress.Xpf.Editors;
using System.Windows.Controls;
using System.Windows.Data;

public class BaseDateEditControl : EditControl
{
	protected TextBlock viewElement;
	/// <summary>
	/// A DateTime equal to default(DateTime), which is 0001-01-01 00:00, counts as empty and shows
	/// the watermark, and any other DateTime hides it. Values that are not DateTime, including null
	/// from both Value and GetValue(), fall back to the base rule.
	/// </summary>
	protected override void UpdateWatermarkVisibility()
	{
		var rawDate = Value ?? GetValue();
		if (rawDate is DateTime)
		{
			var date = (DateTime)rawDate;
			if (date == default)
			{
				WatermarkVisibility = Visibility.Visible;
				return;
			}
			WatermarkVisibility = Visibility.Hidden;
			return;
		}
		
		base.UpdateWatermarkVisibility();
	}
}

public class DateEditControl : BaseDateEditControl
{
	private DateEdit editElement;
	protected override FrameworkElement GetEditElement()
	{
		var tb = new DateEdit();
		tb.VerticalAlignment = VerticalAlignment;
		tb.FontSize = FontSize;
		tb.DataContext = DataContext;
		tb.MaskType = DevExpress.Xpf.Editors.MaskType.DateTime;
		// The "d" mask is the culture's short date pattern, and MaskUseAsDisplayFormat shows the
		// value in that same pattern when the editor is not focused.
		tb.Mask = "d";
		tb.MaskUseAsDisplayFormat = true;
		var binding = BindingFunctions.CloneBinding(ValueBinding);
		// With an explicit trigger, edits reach the source only when the binding expression saved
		// below is told to update.
		binding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.Explicit;
		tb.SetBinding(DateEdit.EditValueProperty, binding);
		_editBinding = tb.GetBindingExpression(DateEdit.EditValueProperty);
		editElement = tb;
		// The popup opens as soon as the editor loads, so entering edit mode shows the calendar
		// right away.
		tb.Loaded += (_, _) => tb.ShowPopup();
		return tb;
	}

	protected override FrameworkElement GetViewElement()
	{
		// The TextBlock is created once and reused, so later changes to DataContext, FontSize or
		// alignment are not copied to it.
		if (viewElement == null)
		{
			var tb = new TextBlock();
			tb.DataContext = DataContext;
			tb.TextAlignment = TextAlignment;
			tb.VerticalAlignment = VerticalAlignment;
			tb.FontSize = FontSize;
			var binding = BindingFunctions.CloneBinding(ValueBinding);
			binding.Converter = new DefaultDateConverter();
			tb.SetBinding(TextBlock.TextProperty, binding);
			viewElement = tb;
		}
		return viewElement;
	}
}

public class DateTimeEditControl : BaseDateEditControl
{
	private DateEdit editElement;
	protected override FrameworkElement GetEditElement()
	{
		var tb = new DateEdit();
		tb.FontSize = FontSize;
		tb.VerticalAlignment = VerticalAlignment;
		tb.MaskType = DevExpress.Xpf.Editors.MaskType.DateTime;
		// The "g" mask is the culture's short date followed by short time.
		tb.Mask = "g";
		tb.MaskUseAsDisplayFormat = true;
		// A Value that is not a DateTime gives the editor a null EditValue.
		tb.EditValue = Value as DateTime?;
		editElement = tb;
		tb.Loaded += (_, _) => tb.ShowPopup();
		return tb;
	}

	protected override void OnEditEnded()
	{
		// The edited value is written back only if an editor was created and the edit was not
		// canceled. The base method runs in every case.
		if (editElement != null && !IsEditCanceled)
			Value = editElement.EditValue as DateTime?;

		base.OnEditEnded();
	}

	protected override FrameworkElement GetViewElement()
	{
		if (viewElement == null)
		{
			var tb = new TextBlock();
			tb.DataContext = DataContext;
			tb.TextAlignment = TextAlignment;
			tb.FontSize = FontSize;
			tb.VerticalAlignment = VerticalAlignment;
			var binding = BindingFunctions.CloneBinding(ValueBinding);
			binding.Converter = new DefaultDateTimeConverter();
			tb.SetBinding(TextBlock.TextProperty, binding);
			viewElement = tb;
		}
		return viewElement;
	}
}
