/*
 * Describes one column of an editable list and builds the WPF element for each of its cells.
 * GetDefaultCell uses the XAML Template first. Without one, it builds an EditControl (or, in a
 * subclass, another element) bound through a copy of ValueBinding, and it returns a blank
 * TextBlock when neither is set. Column-level settings kept as dependency properties, such as
 * foreground, read-only state, width limits, visibility and maximum length, reach each cell
 * through TransferOneWayBinding. ColumnName, derived from a shared counter, is the key
 * EditColumnCollection uses when it merges column sets.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;


namespace Calteto.UI.Tools;

/// <summary>
/// Child content written inside the element in XAML becomes the Template, which GetDefaultCell uses
/// ahead of ValueBinding.
/// </summary>
[ContentProperty("Template")]
public class EditColumn : FrameworkElement
{
	/// <summary>
	/// Shared by every EditColumn: the first column created gets WidthName "width1", the next
	/// "width2", and so on.
	/// </summary>
	private static int counter = 1;

	/// <summary>
	/// Resource key that SetFontSize looks up, so cells follow that resource when it changes.
	/// </summary>
	public string FontSizeReference { get; set; } = "large";
	/// <summary>
	/// Each new column takes the next WidthName, so default ColumnNames differ between columns
	/// unless one is set explicitly.
	/// </summary>
	public EditColumn()
	{
		VerticalAlignment = VerticalAlignment.Top;
		WidthName = StaticWidthName();
		Margin = new Thickness(5, 0, 5, 0);		
	}


	public static readonly DependencyProperty MaxLengthProperty =
		DependencyProperty.Register(nameof(MaxLength), typeof(int), typeof(EditColumn), new PropertyMetadata(0));

	private static string StaticWidthName()
	{
		return $"width{counter++}";
	}
	

	private string _sortProperty;
	/// <summary>
	/// Falls back to ValuePath, so a column bound to "Customer.Name" sorts on "Name" unless a sort
	/// property is set.
	/// </summary>
	public virtual string SortProperty
	{
		get => _sortProperty ?? ValuePath;
		set => _sortProperty = value;
	}

	/// <summary>
	/// Used for an EditControl only when CharacterCasing is left at Normal; see ApplyProperties.
	/// </summary>
	public CharacterCasing CharacterCasting { get; set; }

	public string ValuePath
	{
		// Last segment of the binding path: "Order.Customer.City" gives "City". It is null when
		// there is no binding or no path.
		get => ValueBinding?.Path?.Path.Split('.').LastOrDefault();
	}

	public int MaxLength
	{
		get => (int)GetValue(MaxLengthProperty);
		set => SetValue(MaxLengthProperty, value);
	}

	private string _columnName;
	/// <summary>
	/// Defaults to WidthName plus "Column", e.g. "width3Column". EditColumnCollection.Merge keys on
	/// this name, so a column in WithChanges replaces the base column with the same name. Two
	/// columns sharing one name in a changes collection make ToDictionary throw.
	/// </summary>
	public string ColumnName
	{
		get => _columnName ?? WidthName + "Column";
		set => _columnName = value;
	}

	public int OrderNumber { get; set; }

	/// <summary>
	/// Copies input settings onto a cell. An EditControl takes CharacterCasing when it is not
	/// Normal, otherwise CharacterCasting, while a TextBox takes CharacterCasing as is. Every
	/// element, whatever its type, gets MinWidth, MaxWidth and Visibility passed from this column.
	/// </summary>
	public void ApplyProperties(FrameworkElement fe)
	{
		// Tested before TextBox, so an EditControl always takes this branch.
		if (fe is EditControl editControl)
		{
			editControl.AcceptsReturn = AcceptsReturn;
			TransferOneWayBinding(editControl, EditControl.AcceptsCtrlReturnProperty, AcceptsCtrlReturnProperty);
			editControl.CharacterCasing = CharacterCasing != CharacterCasing.Normal ? CharacterCasing : CharacterCasting;
		}
		else if (fe is TextBox textBox)
		{
			textBox.AcceptsReturn = AcceptsReturn;
			textBox.CharacterCasing = CharacterCasing;
		}
		TransferOneWayBinding(fe, MinWidthProperty, MinWidthProperty);
		TransferOneWayBinding(fe, MaxWidthProperty, MaxWidthProperty);
		TransferVisibility(fe);
	}

	public int TabIndex { get; set; }

	public string WidthName { get; set; }

	public bool IsSpacer { get; set; }

	public ComparableSelector SortSelector { get; set; }



	public bool AcceptsReturn { get; set; }

	/// <summary>
	/// Copied as a plain value to each EditControl cell when it is created.
	/// </summary>
	public bool IsMultiEdit
	{
		get => (bool)GetValue(IsMultiEditProperty);
		set => SetValue(IsMultiEditProperty, value);
	}

	public static readonly DependencyProperty IsMultiEditProperty =
		DependencyProperty.Register(nameof(IsMultiEdit), typeof(bool), typeof(EditColumn), new(false));

    public TextWrapping TextWrapping
    {
        get => (TextWrapping)GetValue(TextWrappingProperty);
        set => SetValue(TextWrappingProperty, value);
    }

    public static readonly DependencyProperty TextWrappingProperty =
        DependencyProperty.Register(nameof(TextWrapping), typeof(TextWrapping), typeof(EditColumn), new PropertyMetadata(TextWrapping.NoWrap));

    public bool ShowOnlyWhenMouseOverRow
    {
        get => (bool)GetValue(ShowOnlyWhenMouseOverRowProperty);
        set => SetValue(ShowOnlyWhenMouseOverRowProperty, value);
    }

    public static readonly DependencyProperty ShowOnlyWhenMouseOverRowProperty =
        DependencyProperty.Register(nameof(ShowOnlyWhenMouseOverRow), typeof(bool), typeof(EditColumn), new(false));


    public string FooterPropertyName { get; set; }

    public CellSelector Selector
	{
		get => (CellSelector)GetValue(SelectorProperty);
		set => SetValue(SelectorProperty, value);
	}

	public static readonly DependencyProperty SelectorProperty =
		DependencyProperty.Register(nameof(Selector), typeof(CellSelector), typeof(EditColumn));

	public string Watermark
	{
		get => (string)GetValue(WatermarkProperty);
		set => SetValue(WatermarkProperty, value);
	}

	public static readonly DependencyProperty WatermarkProperty =
		DependencyProperty.Register(nameof(Watermark), typeof(string), typeof(EditColumn), new PropertyMetadata(""));


	/// <summary>
	/// A template whose root is not a FrameworkElement is skipped, and the binding is tried
	/// instead. With neither, the cell is a blank TextBlock with no foreground or font size
	/// applied.
	/// </summary>
	public virtual FrameworkElement GetDefaultCell()
	{
		if (Template?.LoadContent() is FrameworkElement fe)
		{
			SetForeground(fe);
			SetFontSize(fe);
			return fe;
		}
		// ValueBinding is typed Binding, so this amounts to a null check.
		if (ValueBinding is Binding B)
		{
			var res = GetDefaultCell(B);
			SetForeground(res);
			SetFontSize(res);
			return res;
		}
		return new TextBlock();
	}


	/// <summary>
	/// SetResourceReference keeps the size tied to the FontSizeReference resource, so changing that
	/// resource restyles existing cells. Control.FontSizeProperty is an added owner of
	/// TextElement.FontSizeProperty, which TextBlock shares, so the same identifier works on both.
	/// </summary>
	public void SetFontSize(FrameworkElement e)
	{
		e.SetResourceReference(Control.FontSizeProperty, FontSizeReference);
	}
	public void SetFontSize(TextBlock e)
	{
		e.SetResourceReference(Control.FontSizeProperty, FontSizeReference);
	}
	public void SetForeground(Control c)
	{
		TransferOneWayBinding(c, Control.ForegroundProperty, ForegroundProperty);
	}

	/// <summary>
	/// TextBlock and Control declare Foreground separately, so the runtime type picks the property
	/// to use. Any other element is left unchanged.
	/// </summary>
	public void SetForeground(FrameworkElement fe)
	{
		if (fe is TextBlock tb)
		{
			SetForeground(tb);
			return;
		}

		if (fe is Control c)
		{
			SetForeground(c);
		}
	}

	public void SetForeground(TextBlock c)
	{
		TransferOneWayBinding(c, TextBlock.ForegroundProperty, ForegroundProperty);
	}

	public CharacterCasing CharacterCasing { get; set; }

	public bool AcceptsCtrlReturn
	{
		get => (bool)GetValue(AcceptsCtrlReturnProperty);
		set => SetValue(AcceptsCtrlReturnProperty, value);
	}

	public static readonly DependencyProperty AcceptsCtrlReturnProperty =
		DependencyProperty.Register(nameof(AcceptsCtrlReturn), typeof(bool), typeof(EditColumn), new PropertyMetadata(false));



	/// <summary>
	/// Builds an editable EditControl for the binding. Only the binding returned by
	/// BindingFunctions.CloneBinding gets UpdateSourceTrigger.PropertyChanged, so B itself is not
	/// modified, and each edit writes back to the source as it happens. A null binding yields a
	/// blank TextBlock.
	/// </summary>
	protected virtual FrameworkElement GetDefaultCell(Binding B)
	{
		if (B is not null)
		{
			var bb = BindingFunctions.CloneBinding(B, null);

			bb.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

			EditControl res = new EditControl();
			res.IsMultiEdit = IsMultiEdit;
			res.AcceptsReturn = AcceptsReturn;
			res.AcceptsCtrlReturn = AcceptsCtrlReturn;

			// MinHeight, Tag, Watermark, TextWrapping and TextAlignment are copied as plain values
			// at creation time, not passed through TransferOneWayBinding.
			res.MinHeight = MinHeight;
			res.Tag = Tag;
			res.Watermark = Watermark;
			ApplyProperties(res);
			TransferOneWayBinding(res, EditControl.MaxLengthProperty, MaxLengthProperty);
			res.TextWrapping = TextWrapping;
			res.TextAlignment = TextAlignment;
			// If SetBinding throws, the exception is caught and the cell is still returned. It
			// then has read-only state, foreground and font size applied but no value binding.
			try
			{
				res.SetBinding(EditControl.ValueProperty, bb);
			}
			catch (Exception e)
			{
				e.ToString();
			}
			SetReadOnly(res);
			SetForeground(res);
			SetFontSize(res);
			return res;
		}
		return new TextBlock();
	}


	protected void SetReadOnly(EditControl e)
	{
		TransferOneWayBinding(e, EditControl.IsReadOnlyProperty, IsReadOnlyProperty);
	}

	/// <summary>
	/// Passes Visibility through TransferOneWayBinding with the same property on both sides.
	/// </summary>
	protected void TransferVisibility(FrameworkElement e)
	{
		TransferOneWayBinding(e, VisibilityProperty);
	}

	/// <summary>
	/// Omitting fromProp uses toProp on both sides, e.g. MinWidthProperty to MinWidthProperty; this
	/// column is always the source side.
	/// </summary>
	protected void TransferOneWayBinding(FrameworkElement e, DependencyProperty toProp, DependencyProperty fromProp = null)
	{
		fromProp ??= toProp;
		this.TransferOneWayBinding(fromProp, e, toProp, true);
	}

	/// <summary>
	/// Adds each of the column's own triggers to e; Any() skips the loop when there are none.
	/// </summary>
	protected void TransferTriggers(FrameworkElement e)
	{
		if (Triggers.Any())
		{
			foreach (TriggerBase item in Triggers)
			{
				e.Triggers.Add(item);
			}
		}
	}

	protected void TransferTwoWayBinding(FrameworkElement e, DependencyProperty toProp, DependencyProperty fromProp = null)
	{
		fromProp ??= toProp;
		this.TransferTwoWayBinding(fromProp, e, toProp);
	}


	/// <summary>
	/// Gives the last path segment, as ValuePath does; the full path is used only when ValuePath is
	/// null.
	/// </summary>
	public string PropertyName
	{
		get
		{
			return ValuePath ?? ValueBinding?.Path?.Path;
		}
	}



	public string FooterFormat
	{
		get { return (string)GetValue(FooterFormatProperty); }
		set { SetValue(FooterFormatProperty, value); }
	}

	public TextAlignment TextAlignment
	{
		get { return (TextAlignment)GetValue(TextAlignmentProperty); }
		set { SetValue(TextAlignmentProperty, value); }
	}

	public string Header
	{
		get { return (string)GetValue(HeaderProperty); }
		set { SetValue(HeaderProperty, value); }
	}
	public virtual FrameworkElement GetHeader()
	{
		return new TextBlock { Text = this.Header };
	}

	public DataTemplate Template
	{
		get { return (DataTemplate)GetValue(TemplateProperty); }
		set { SetValue(TemplateProperty, value); }
	}

	public SortType SortType { get; set; }

	public bool AllowFilter
	{
		get { return (bool)GetValue(AllowFilterProperty); }
		set { SetValue(AllowFilterProperty, value); }
	}
	/// <summary>
	/// Returns Header unless it is null or whitespace, otherwise SortProperty. With no Header and a
	/// binding on "Order.Total", the label is "Total".
	/// </summary>
	public virtual string HeaderLabel
	{
		get
		{
			if (!string.IsNullOrWhiteSpace(Header))
			{
				return Header;
			}
			return SortProperty;
		}
	}


	public bool IsReadOnly
	{
		get { return (bool)GetValue(IsReadOnlyProperty); }
		set { SetValue(IsReadOnlyProperty, value); }
	}

	public DataTemplate Footer
	{
		get { return (DataTemplate)GetValue(FooterProperty); }
		set { SetValue(FooterProperty, value); }
	}

	public bool ShowCountInFooter
	{
		get { return (bool)GetValue(ShowCountInFooterProperty); }
		set { SetValue(ShowCountInFooterProperty, value); }
	}

	public bool ShowSumInFooter
	{
		get { return (bool)GetValue(ShowSumInFooterProperty); }
		set { SetValue(ShowSumInFooterProperty, value); }
	}

	private Binding _dataMemberBinding;
	/// <summary>
	/// Plain CLR property. In XAML, a {Binding ...} assigned here is stored as the Binding object
	/// itself, which GetDefaultCell copies for each cell.
	/// </summary>
	public Binding ValueBinding
	{
		get { return _dataMemberBinding; }
		set
		{
			_dataMemberBinding = value;
			DataMemberBindingChanged();
		}
	}

	private void DataMemberBindingChanged()
	{

	}


	public static readonly DependencyProperty TextAlignmentProperty =
		DependencyProperty.Register(nameof(TextAlignment), typeof(TextAlignment), typeof(EditColumn), new PropertyMetadata(default(TextAlignment)));

	public static readonly DependencyProperty HeaderProperty =
		DependencyProperty.Register(nameof(Header), typeof(string), typeof(EditColumn));

	public static readonly DependencyProperty TemplateProperty =
		DependencyProperty.Register(nameof(Template), typeof(DataTemplate), typeof(EditColumn));

	public static readonly DependencyProperty AllowFilterProperty =
		DependencyProperty.Register(nameof(AllowFilter), typeof(bool), typeof(EditColumn), new PropertyMetadata(false));

	public static readonly DependencyProperty IsReadOnlyProperty =
		DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(EditColumn));

	public static readonly DependencyProperty FooterProperty =
		DependencyProperty.Register(nameof(Footer), typeof(DataTemplate), typeof(EditColumn));

	public static readonly DependencyProperty ShowCountInFooterProperty =
		DependencyProperty.Register(nameof(ShowCountInFooter), typeof(bool), typeof(EditColumn));

	public static readonly DependencyProperty ShowSumInFooterProperty =
		DependencyProperty.Register(nameof(ShowSumInFooter), typeof(bool), typeof(EditColumn));

	/// <summary>
	/// Default "N2" is the standard .NET numeric format with two decimal places.
	/// </summary>
	public static readonly DependencyProperty FooterFormatProperty =
		DependencyProperty.Register(nameof(FooterFormat), typeof(string), typeof(EditColumn), new PropertyMetadata("N2"));


	public Brush Foreground
	{
		get => (Brush)GetValue(ForegroundProperty);
		set => SetValue(ForegroundProperty, value);
	}

	/// <summary>
	/// Defaults to a black brush; cells receive it through SetForeground.
	/// </summary>
	public static readonly DependencyProperty ForegroundProperty =
		DependencyProperty.Register(nameof(Foreground), typeof(Brush), typeof(EditColumn), new(new SolidColorBrush(Colors.Black)));
}
