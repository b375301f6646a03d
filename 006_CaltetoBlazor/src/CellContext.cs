using MudBlazor.Utilities;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Calteto.Blazor
{
	//holds the data for a specific cell
	//Cell_Item + Column_Property
	public class CellContextBase : ICellContext, IDisposable
	{
		/// <summary>
		/// Holds one cell's value as typed, its text form, and the conversion between the two.
		/// </summary>
		private Microsoft.AspNetCore.Components.ComponentBase _compref;
		bool CancelChange = false;
		object _value;

		/// <summary>
		/// the cell that contains this context
		/// </summary>
		public ITCell Cell { get; set; }

		/// <summary>
		/// Asks the column for the type using the cell's item, so the type can differ from item to
		/// item.
		/// </summary>
		public Type PropertyType => Column.PropertyType(Cell.Item);

		TEditColumn column;
		/// <summary>
		/// the column this cell is in
		/// </summary>
		public TEditColumn Column
		{
			get => column;
			set
			{
				column = value;
				// Only non-null column converters replace the current ones, so the defaults stay
				// when the column gives none.
				if (column?.ToStringFunc != null)
				{
					ToStringFunc = column.ToStringFunc;
				}
				if (column?.FromStringFunc != null)
				{
					FromStringFunc = column.FromStringFunc;
				}
			}
		}
		/// <summary>
		/// any css class
		/// </summary>
		public string Class { get; set; } = "celleditor";

		/// <summary>
		/// returns true if the cell is in edit mode
		/// </summary>
		public virtual bool IsEditing => Cell.IsEditing;

		/// <summary>
		/// true if this is a header cell
		/// </summary>
		public virtual bool IsHeader => false;

		/// <summary>
		/// true if this is a footer cell
		/// </summary>
		public virtual bool IsFooter => false;

		/// <summary>
		/// the sort direction if this is a header
		/// </summary>
		public ListSortDirection? SortDirection => Column.SortDirection;

		/// <summary>
		/// the component that is the parent of the cell
		/// </summary>
		public Microsoft.AspNetCore.Components.ComponentBase compref
		{
			get { return _compref; }
			set
			{
				this._compref = value;
			}
		}

		/// <summary>
		/// provides the string representation for the cell value
		/// </summary>
		public Func<object, string> ToStringFunc { get; set; } = (value) =>
		{
			return value == null ? null : value.ToString();
		};

		public CellContextBase()
		{
			this.FromStringFunc = FromStringDefault;
		}

		/// <summary>
		/// function to convert the string of the editor back to the value
		/// to call, must turn EditMode off
		/// </summary>
		public Func<object, object> FromStringFunc { get; set; }

		private object FromStringDefault(object val)
		{
			// The case is picked by the type of the current value, or by a new default of the
			// property type when the value is null; strings that fail to parse become 0, false or
			// DateTime.Now.
			return DefaultValue switch
			{
				string _ when val is string => (string)val,
				int _ when val is int => (int)val,
				int _ when val is string s => int.TryParse(s, out var newvalue) ? newvalue : 0,
				DateTime _ when val is DateTime => (DateTime)val,
				DateTime _ when val is string => DateTime.TryParse(val as string, out var newvalue) ? newvalue : DateTime.Now,
				double _ when val is double => (double)val,
				double _ when val is string s => double.TryParse(s, out var newvalue) ? newvalue : 0.0,
				decimal _ when val is decimal => (decimal)val,
				decimal _ when val is string s => decimal.TryParse(s, out var newvalue) ? newvalue : 0.0M,
				bool _ when val is bool => (bool)val,
				bool _ when val is string s => bool.TryParse(s, out var newvalue) ? newvalue : false,
				_ when val is null => null,
				_ when val is string s && TypeDescriptor.GetConverter(DefaultValue.GetType()).CanConvertFrom(typeof(string)) => TypeDescriptor.GetConverter(DefaultValue.GetType()).ConvertFromString(s),
				_ => val,
			};
		}

		object DefaultValue => this.Value ?? DefaultValueForType(PropertyType);

		object DefaultValueForType(Type ptype)
		{
			if (ptype == typeof(string))
			{
				return string.Empty;
			}

			// Reference types without a parameterless constructor cannot supply a default and throw, which
			// only happens while Value is null.
			var vtype = Nullable.GetUnderlyingType(ptype) ?? ptype;
			if (vtype.IsValueType || ptype.GetConstructor(Type.EmptyTypes) != null)
			{
				return Activator.CreateInstance(vtype);
			}
			else
			{
				throw new NotImplementedException("must have parameterless constructor for EditGrid to convert back");
			}
		}

		object tempValue = null;
		/// <summary>
		/// holds the unconverted value prior to being committed
		/// </summary>
		public object TempValue
		{
			get { return tempValue; }
			set
			{
				tempValue = value;
				TempValueChanged(value);
			}
		}
		/// <summary>
		/// holds the string value of the value
		/// </summary>
		public object FormattedValue { get; private set; }

		/// <summary>
		/// the string value to use
		/// </summary>
		public string TextValue { get; private set; }
		/// <summary>
		/// holds the typed value of the data
		/// </summary>
		public object Value
		{
			get => _value;
			set
			{
				_value = value;
				// Setting Value also resets TempValue, dropping any uncommitted edit.
				TempValue = Value;
			}
		}

		/// <summary>
		/// callback for when the value changes
		/// </summary>
		public Action<object> ValueChanged { get; set; }

		void TempValueChanged(object val)
		{
			// FormattedValue keeps the raw object when no ToStringFunc is set, while TextValue
			// always becomes a string; null shows as an empty string in both.
			FormattedValue = val == null
					? ""
					: ToStringFunc == null ? val : ToStringFunc(val);
			TextValue = val == null
					? ""
					: ToStringFunc == null ? val.ToString() : ToStringFunc(val);
		}

		/// <summary>
		/// commits the TempValue as the Value
		/// </summary>
		public void CommitValue()
		{
			// An unchanged TempValue is not committed, so ValueChanged does not fire.
			if (!object.Equals(Value, TempValue))
			{
				HandleValueChanged(TempValue);
			}
		}

		/// <summary>
		///  the cell will call this when it needs the context to handle setting the control to the initial value
		/// </summary>
		public async Task Activate(Microsoft.AspNetCore.Components.ElementReference eref)
		{
			var js = Cell.jsi;
			// An element reference that was never rendered has a null Context and is skipped.
			if (eref.Context is not null && js != null)
			{
				await js.Select(eref);
			}
		}

		/// <summary>
		/// called by the cell when a blur event occurs
		/// </summary>
		/// <param name="e">event args</param>
		public async void blurred(Microsoft.AspNetCore.Components.Web.FocusEventArgs e)
		{
			// Blur always ends the edit with commit true; a pending Escape is cancelled by the
			// CancelChange flag instead.
			Cell.EndEdit(true);
		}

		public void Dispose()
		{
		}

		public async Task Focus(Microsoft.AspNetCore.Components.ElementReference eref)
		{
			if (eref.Context is not null)
			{
				await ElementFocus.TryAsync(() => eref.FocusAsync().AsTask());
			}
		}

		/// <summary>
		/// used to handle a cell that does not have any way to represent the value as a string
		/// the grid will call this to attempt normal conversion of the data back to the cell
		/// </summary>
		/// <param name="str"></param>
		/// <param name="fromstring"></param>
		public void HandleValueChanged(string str, Func<string, object> fromstring)
		{
			// This overload leaves CancelChange set, so the next object commit is still dropped.
			if (CancelChange) return;
			var newval = fromstring(str);
			ValueChanged?.Invoke(newval);
		}

		/// <summary>
		/// called when the control is supposed to commit the value
		/// </summary>
		/// <param name="val"></param>
		public void HandleValueChanged(object val)
		{
			// CancelChange drops exactly one commit and then resets.
			if (CancelChange)
			{
				CancelChange = false;
				return;
			}

			var newval = this.FromStringFunc(val);

			ValueChanged?.Invoke(newval);
		}

		/// <summary>
		/// the context will handle this for tabbing/enter
		/// the editor control should send the event to the context
		/// </summary>
		/// <param name="e">the keyboard event</param>
		public void keydown(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs e)
		{
			if (e.Key == "Enter")
			{
				EndEdit(true);
			}
			else if (e.Key == "Escape")
			{
				// The flag is set before EndEdit so the commit that ending the edit may trigger
				// gets dropped.
				CancelChange = true;
				EndEdit(false);
			}
		}

		/// <summary>
		/// used to end editing
		/// </summary>
		/// <param name="commit">true to use the value, false to cancel the changes</param>
		public void EndEdit(bool commit)
		{
			Cell.EndEdit(commit);
		}

		/// <summary>
		/// returns this context for the same column, otherwise a new context for the column
		/// </summary>
		public virtual ICellContext Clone(TEditColumn col)
		{
			// Compared by reference: the same column returns this same context, not a copy.
			if (Column == col) return this;
			return new CellContext(this.Cell, col);
		}
	}

	//holds the data for a specific cell
	//Cell_Item + Column_Property
	public class CellContext : CellContextBase
	{
		public CellContext() { }
		/// <summary>
		/// creates a basic context that wraps a cell, item, and property
		/// </summary>
		/// <param name="cell">the cell</param>
		/// <param name="col">the column from which the property name and type can be obtained</param>
		public CellContext(ITCell cell, TEditColumn col)
		{
			this.Cell = cell;
			this.Column = col;
			// Without an item, Value stays null and conversions fall back to the property-type
			// default.
			if (cell?.Item != null)
			{
				this.Value = col.GetValue(cell.Item);
			}
			this.ValueChanged = DoValueChanged;
		}

		private void DoValueChanged(object val)
		{
			Column.SetValue(Cell.Item, val);
		}
	}

	public class HeaderCellContext : CellContextBase
	{
		public override bool IsHeader => true;

		public HeaderCellContext(ITCell cell, TEditColumn col)
		{
			Cell = cell;
			Column = col;
			this.Value = Column.Title ?? Column.Property;
			// Header edits are discarded.
			this.ValueChanged = (o) => { return; };
		}

		public override ICellContext Clone(TEditColumn col)
		{
			if (Column == col) return this;
			return new HeaderCellContext(this.Cell, col);
		}
	}
}
