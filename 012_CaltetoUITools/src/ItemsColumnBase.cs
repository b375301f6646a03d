namespace Calteto.UI.Tools;

using System.Collections;
using System.Windows;
using System.Windows.Data;
using Calteto.Tools;

/// <summary>
/// Base for columns whose cells pick from a list; holds the drop-down settings that derived columns
/// copy onto their edit control.
/// </summary>
public class ItemsColumnBase : EditColumn
    {
	public IEnumerable ItemsSource
		{
		get
			{
			return (IEnumerable)GetValue(ItemsSourceProperty);
			}
		set
			{
			SetValue(ItemsSourceProperty, value);
			}
		}
	public bool DefaultOpenDropDown
		{
		get 
			{
			return (bool)GetValue(DefaultOpenDropDownProperty);
			}
		set 
			{
			SetValue(DefaultOpenDropDownProperty, value); 
			}
		}

	public TextSearchMode SearchMode
		{
		get
			{
			return (TextSearchMode)GetValue(SearchModeProperty);
			}
		set
			{
			SetValue(SearchModeProperty, value);
			}
		}
	public bool IsEditable
		{
		get
			{
			return (bool)GetValue(IsEditableProperty);
			}
		set
			{
			SetValue(IsEditableProperty, value);
			}
		}
	public ComboBoxBinding ComboBoxBinding
		{
		get
			{
			return (ComboBoxBinding)GetValue(ComboBoxBindingProperty);
			}
		set
			{
			SetValue(ComboBoxBindingProperty, value);
			}
		}
		/// <summary>
		/// When set, the edit control gets this method name and no ItemsSource binding is made.
		/// </summary>
		public string ItemsSourceMethod{get;set;}
	/// <summary>
	/// Makes the cell follow the same source as the column, forced OneWay so the cell never writes
	/// back to it.
	/// </summary>
	protected Binding CopyItemsSourceBinding()
		{
		// A binding set on ItemsSource is reused so the cell resolves it the same way the column
		// does.
		var expr = GetBindingExpression(ItemsSourceProperty);
		if (expr != null)
			{
			var b = expr.ParentBinding.CloneBinding();
			b.Mode = BindingMode.OneWay;
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            return b;
			}
		else
			return new Binding(nameof(ItemsSource)) { Source = this,Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
        }
	/// <summary>
	/// ItemsSourceMethod takes precedence; the binding is only made when IsEmpty holds for the
	/// method name.
	/// </summary>
	protected void SetItemsSource(ItemsEditControl e)
		{
          
		e.ItemsSourceMethod=ItemsSourceMethod;
		if(e.ItemsSourceMethod.IsEmpty())
			{
			e.SetBinding(ItemsEditControl.ItemsSourceProperty, CopyItemsSourceBinding());
			}
        }



    /// <summary>
    /// The formal item collection plugged into the cell's item source of type IEnumerable
    /// </summary>
    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsColumnBase), new PropertyMetadata(null));
	/// <summary>
	/// If is true, then the dropdown will open by default for single click cell editing
	/// </summary>
	public static readonly DependencyProperty DefaultOpenDropDownProperty = DependencyProperty.Register("DefaultOpenDropDown", typeof(bool), typeof(ItemsColumnBase), new PropertyMetadata(true));
	/// <summary>
	/// can be contains or starts with
	/// </summary>
	public static readonly DependencyProperty SearchModeProperty = DependencyProperty.Register("SearchMode", typeof(TextSearchMode), typeof(ItemsColumnBase), new PropertyMetadata(TextSearchMode.Contains));
	/// <summary>
	/// if true then the cell is editable and allows for new values
	/// </summary>
	public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(ItemsColumnBase),new PropertyMetadata(true));
	public static readonly DependencyProperty ComboBoxBindingProperty = DependencyProperty.Register("ComboBoxBinding", typeof(ComboBoxBinding), typeof(ItemsColumnBase),new PropertyMetadata(ComboBoxBinding.SelectedItem));//how combobox text should be bound

    }
