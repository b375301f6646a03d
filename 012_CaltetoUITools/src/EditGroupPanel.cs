/*
 * Rebuilds its chip strip in full on each SetGroups call, and shows the hint text only while there
 * are no groups. Each chip's remove button carries the grouped property in its Tag, so a click
 * reports that property name. A drop is reported only when its payload string unpacks through
 * EditListGroupState.TryUnpackDrag. Neither event changes the chips themselves; they change only
 * when SetGroups is called again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calteto.UI.Tools;

/// <summary>
/// Header strip that shows the active grouping chips and accepts drops
/// carrying a <c>"Calteto.UI.Tools.EditColumnGroup"</c> payload.
/// Raises <see cref="ColumnDropped"/> and <see cref="GroupRemoved"/>.
/// </summary>
public sealed class EditGroupPanel : Border
{
	public event EventHandler<EditColumnDropEventArgs> ColumnDropped;
	public event EventHandler<EditColumnDropEventArgs> GroupRemoved;

	/// <summary>
	/// Chips sit before the hint in one horizontal row.
	/// </summary>
	private readonly StackPanel _chips = new() { Orientation = Orientation.Horizontal };
	private readonly TextBlock _hint;

	public EditGroupPanel()
	{
		// Needed for DragOver and Drop to be raised on this element.
		AllowDrop = true;
		MinHeight = 28;
		Padding = new Thickness(8, 4, 8, 4);
		Background = new SolidColorBrush(Color.FromRgb(0xE4, 0xEA, 0xF2));
		SnapsToDevicePixels = true;

		_hint = new TextBlock
		{
			Text = "Drag a column header here to group by that column",
			FontStyle = FontStyles.Italic,
			VerticalAlignment = VerticalAlignment.Center,
			Foreground = new SolidColorBrush(Color.FromRgb(0x55, 0x55, 0x55))
		};

		var stack = new StackPanel { Orientation = Orientation.Horizontal };
		stack.Children.Add(_chips);
		stack.Children.Add(_hint);
		Child = stack;

		DragOver += OnDragOver;
		Drop += OnDrop;
	}

	/// <summary>
	/// A null list and an empty list both clear the chips and show the hint.
	/// </summary>
	public void SetGroups(IReadOnlyList<EditGroupChip> groups)
	{
		_chips.Children.Clear();
		bool any = groups != null && groups.Count > 0;
		_hint.Visibility = any ? Visibility.Collapsed : Visibility.Visible;
		if (!any) return;

		foreach (var chip in groups)
			_chips.Children.Add(CreateChip(chip));
	}

	private UIElement CreateChip(EditGroupChip chip)
	{
		var label = new TextBlock
		{
			Text = chip.Header,
			VerticalAlignment = VerticalAlignment.Center,
			Margin = new Thickness(0, 0, 6, 0)
		};

		// Tag holds chip.Property so Remove_Click can recover it from the sender.
		var remove = new Button
		{
			Content = "×",
			Padding = new Thickness(4, 0, 4, 0),
			Background = Brushes.Transparent,
			BorderThickness = new Thickness(0),
			Focusable = false,
			ToolTip = "Remove grouping",
			Tag = chip.Property
		};
		remove.Click += Remove_Click;

		var inner = new StackPanel { Orientation = Orientation.Horizontal };
		inner.Children.Add(label);
		inner.Children.Add(remove);

		var border = new Border
		{
			Child = inner,
			Background = Brushes.White,
			BorderBrush = new SolidColorBrush(Color.FromRgb(0xB0, 0xB8, 0xC4)),
			BorderThickness = new Thickness(1),
			CornerRadius = new CornerRadius(2),
			Padding = new Thickness(6, 2, 2, 2),
			Margin = new Thickness(0, 0, 6, 0),
			VerticalAlignment = VerticalAlignment.Center
		};

		return border;
	}

	/// <summary>
	/// The button carries only the property, so it is passed as both Property and Header.
	/// </summary>
	private void Remove_Click(object sender, RoutedEventArgs e)
	{
		if (sender is Button b && b.Tag is string prop)
			GroupRemoved?.Invoke(this, new EditColumnDropEventArgs(prop, prop));
	}

	/// <summary>
	/// Handled is set in both cases, so this panel decides the drag effect. Only the group payload
	/// format shows Copy.
	/// </summary>
	private void OnDragOver(object sender, DragEventArgs e)
	{
		if (e.Data.GetDataPresent("Calteto.UI.Tools.EditColumnGroup"))
		{
			e.Effects = DragDropEffects.Copy;
			e.Handled = true;
			return;
		}
		e.Effects = DragDropEffects.None;
		e.Handled = true;
	}

	private void OnDrop(object sender, DragEventArgs e)
	{
		// A payload that fails to unpack is ignored, and the event is left unhandled without
		// raising ColumnDropped.
		if (!e.Data.GetDataPresent("Calteto.UI.Tools.EditColumnGroup")) return;
		if (!EditListGroupState.TryUnpackDrag(
				e.Data.GetData("Calteto.UI.Tools.EditColumnGroup") as string,
				out var prop, out var header))
			return;
		ColumnDropped?.Invoke(this, new EditColumnDropEventArgs(prop, header));
		e.Handled = true;
	}
}

/// <summary>
/// Event args for ColumnDropped / GroupRemoved on <see cref="EditGroupPanel"/>.
/// </summary>
public sealed class EditColumnDropEventArgs : EventArgs
{
	public EditColumnDropEventArgs(string property, string header)
	{
		Property = property;
		Header   = header;
	}
	public string Property { get; }
	public string Header   { get; }
}
