/*
 * Wraps the base column's default editor in a two-column grid cell that shows either that editor
 * or a single collapsed line, with a chevron that toggles between them. The cell's Description
 * property is bound one-way to the same value the editor edits. A change to that value, a change
 * of keyboard focus inside the editor, or a click on the chevron each ends in UpdateState, which
 * recomputes every visual from the current value, the expansion flag and focus. Assigning a new
 * data context resets the cell to collapsed.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Calteto.UI.Tools;
using Dorririo.ViewModels.Jobs;

namespace DorriRio.Jobs;

/// <summary>
/// Editable grid column for the Billing Description. Renders a toggle chevron that expands the
/// cell to the standard multi-line editor.
/// </summary>
public sealed class BillingDescriptionColumn : EditColumn
{
   protected override FrameworkElement GetDefaultCell(Binding B)
   {
      FrameworkElement element = base.GetDefaultCell(B);
      // Without a binding there is no value to watch, so the plain editor is returned unwrapped.
      if (B == null) return element;
      // An existing Tag is kept; WidthName is only a fallback.
      if (element.Tag == null) element.Tag = WidthName;
      return new BillingDescriptionCell(element, B);
   }
}

/// <summary>
/// The cell shown in the column: a chevron that expands the cell, the collapsed line, and the
/// editor it wraps.
/// </summary>
internal sealed class BillingDescriptionCell : Grid
{
   /// <summary>
   /// The change callback makes the collapsed text and chevron visibility follow the bound value as
   /// it changes.
   /// </summary>
   public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
      nameof(Description), typeof(string), typeof(BillingDescriptionCell),
      new PropertyMetadata(null, (d, _) => ((BillingDescriptionCell)d).UpdateState()));

   public string? Description
   {
      get => (string?)GetValue(DescriptionProperty);
      set => SetValue(DescriptionProperty, value);
   }

   public bool IsExpanded => _expanded;

   private const string ExpandTip   = "Show the full invoice text";
   private const string CollapseTip = "Show only the Due & Payable line";

   private readonly FrameworkElement _editor;
   private readonly TextBlock _collapsed;
   private readonly Border _toggle;
   private readonly RotateTransform _chevronRotation = new();
   private bool _expanded;

   public BillingDescriptionCell(FrameworkElement editor, Binding valueBinding)
   {
      _editor = editor;
      VerticalAlignment = editor.VerticalAlignment;
      ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
      ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
      
      // ── Chevron toggle ──
      var chevron = new System.Windows.Shapes.Path
      {
         Data = Geometry.Parse("M 0,0 L 4,4 L 0,8"),
         StrokeThickness = 1.6,
         Width = 6, Height = 10,
         Stretch = Stretch.None,
         HorizontalAlignment = HorizontalAlignment.Center,
         VerticalAlignment = VerticalAlignment.Center,
         RenderTransformOrigin = new System.Windows.Point(0.5, 0.5),
         RenderTransform = _chevronRotation
      };
      // A resource reference, unlike a fixed brush, makes the stroke follow later changes to the
      // "Dark" resource.
      chevron.SetResourceReference(System.Windows.Shapes.Path.StrokeProperty, "Dark");

      _toggle = new Border
      {
         Width = 18, Height = 18,
         Margin = new Thickness(0, 2, 4, 0),
         VerticalAlignment = VerticalAlignment.Top,
         Background = Brushes.Transparent,
         Cursor = Cursors.Hand,
         Child = chevron
      };
      // Marking the event handled stops the mouse-down from bubbling to the elements around the
      // cell after the toggle has acted.
      _toggle.MouseLeftButtonDown += (_, e) => { e.Handled = true; SetExpanded(!_expanded); };
      SetColumn(_toggle, 0);
      Children.Add(_toggle);

      _collapsed = new TextBlock
      {
         TextWrapping = TextWrapping.Wrap,
         VerticalAlignment = VerticalAlignment.Top,
         Margin = new Thickness(2, 2, 0, 0)
      };
      SetColumn(_collapsed, 1);
      Children.Add(_collapsed);

      editor.VerticalAlignment = VerticalAlignment.Top;
      SetColumn(editor, 1);
      Children.Add(editor);

      // While focus is inside the editor, UpdateState keeps it shown even when collapsed; once
      // focus leaves, a collapsed cell switches back to the summary line.
      editor.IsKeyboardFocusWithinChanged += (_, _) => UpdateState();

      var binding = BindingFunctions.CloneBinding(valueBinding, null);
      // The cell only reads the value; writing back stays with the editor's own binding.
      binding.Mode = BindingMode.OneWay;
      binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
      SetBinding(DescriptionProperty, binding);
      // Without this reset, a cell reused for another item would keep the previous item's expanded
      // state.
      DataContextChanged += (_, _) => SetExpanded(expanded: false);

      // Sets the initial text, chevron and visibilities, since the property callback only runs on
      // later changes.
      UpdateState();
   }

   internal void SetExpanded(bool expanded)
   {
      _expanded = expanded;
      UpdateState();
   }

   private void UpdateState()
   {
      string? description = Description;
      bool   expandable  = BillingDescriptionDisplay.CanExpand(description);
      _collapsed.Text = BillingDescriptionDisplay.CollapsedLine(description);

      // Hidden rather than Collapsed keeps the auto-sized first column's width, so text stays
      // aligned whether or not the chevron shows.
      _toggle.Visibility = expandable ? Visibility.Visible : Visibility.Hidden;
      
      // The geometry points right; a 90° turn about its centre points it down while expanded.
      _chevronRotation.Angle = _expanded ? 90 : 0;
      string tip = _expanded ?  CollapseTip : ExpandTip;
      _toggle.ToolTip = tip;
      AutomationProperties.SetName(_toggle, tip);

      // Example: an expandable description that is collapsed and has no focus inside the editor
      // shows the summary line; a non-expandable one always shows the editor, and the chevron is
      // hidden.
      bool showEditor =  !expandable || _expanded || _editor.IsKeyboardFocusWithin;
      _editor.Visibility = showEditor ? Visibility.Visible : Visibility.Collapsed;
      _collapsed.Visibility = showEditor ? Visibility.Collapsed : Visibility.Visible;
   }
}
