/*
 * Shows the sum of one property over the filtered items in ItemsSource, formatted with
 * StringFormat. Setting PropertyName, WatchProperties or StringFormat recomputes the sum at once.
 * Whenever the items change or the items source is set up, a DynamicData subscription is rebuilt,
 * so that a change to the summed property or any watched property on an item triggers Refresh.
 * Every recompute runs through Dispatcher.Invoke.
 */
namespace Calteto.UI.Tools;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using DynamicData;
using Calteto.Repository;

public class SumTextBlock : AggregateTextBlock
{
	private string _propertyName;
	private string _stringFormat = "N2";
	private IDisposable propChanges;
	
    public string PropertyName
	{
		get => _propertyName;
		set
		{
			_propertyName = value;
			Refresh();
		}
	}
	private bool _autoItemSource;
	private string _watchProperties;
	public string WatchProperties
	{
		get => _watchProperties;
		set
		{
			_watchProperties = value;
			Refresh();
		}
	}
    public string StringFormat
	{
		get => _stringFormat;
		set
		{
			_stringFormat = value;
			Refresh();
		}
	}
	
	/// <summary>
	/// Binds only when the flag is true. Setting it to false does not remove an existing binding.
	/// The binding takes ItemsSource from the first EditView ancestor.
	/// </summary>
	public void SetAutoItemSource()
	{
		if (AutoItemSource)
		{
			var binding = new Binding(nameof(ItemsSource));
			binding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(EditView), 1);
			SetBinding(ItemsSourceProperty, binding);
		}
	}
	
	public bool AutoItemSource
	{
		get => _autoItemSource;
		set
		{
			_autoItemSource= value;
			SetAutoItemSource();
		}
	}

	public override void Refresh()
	{
		RefreshOnUI();
	}

	public void RefreshOnUI()
	{
		// Invoke runs synchronously on the control's dispatcher thread, so property-change
		// notifications raised on other threads can still update Text.
		Dispatcher.Invoke( () => 
		{
			try
			{
				var items = ItemsSource;
				
				if (items != null)
				{
					// FilterItem from the base class decides which items count, and each item's
					// value is wrapped in a Number before summing.
					Number dec = items.OfType<object>()
						.Where(o => FilterItem(o))
						.Select(o => new Number(GetValue(o, _propertyName)))
						.Sum();
				
					// The format is built as "{0:N2}" by default, so a sum of 1234.5 shows as
					// 1,234.50 under an en-US culture.
					Text = string.Format($"{{0:{_stringFormat}}}", dec.Value);
				}
				else
				{
					// Without an items source the text is the literal "0.0", not a value formatted
					// with StringFormat.
					Text = "0.0";
				}
			}
			catch
			{
				// Any exception while summing or formatting shows "Error" in place of a number.
				Text = "Error";
			}
		});

	}

	private object GetValue(object o, string prop)
	{
		return ReflectionEX.GetProperty(o, prop);
	}

	protected override void ItemsChanged()
	{
		UpdatePropertyWatching();
	}

	protected override void SetupItemsSource()
	{
		base.SetupItemsSource();
		
		UpdatePropertyWatching();
	}

	private string[] allProperties
	{
		get
		{
			var props = new System.Collections.Generic.List<string>();
			if (_propertyName != null) props.Add(_propertyName);
			if (_watchProperties != null)
			{
				// Splits on commas and semicolons without trimming, so "A, B" yields " B" with a
				// leading space, and empty entries are kept.
				string[] additional = _watchProperties.Split(new char[] { ',', ';' });
				props.AddRange(additional);
			}
			return props.ToArray();
		}
	}

	[System.Runtime.Versioning.SupportedOSPlatform("windows10.0.19041.0")]
	private void UpdatePropertyWatching()
	{
		try
		{
			// The previous subscription is disposed first, so at most one is active at a time.
			propChanges?.Dispose();
			
			if (allProperties.Any())
			{
				// Watching works only if ItemsSource is an IEnumerable of INotifyPropertyChanged.
				// Otherwise no subscription is made.
				var itemsSource = ItemsSource as System.Collections.Generic.IEnumerable<System.ComponentModel.INotifyPropertyChanged>;
				if (itemsSource != null)
				{
					propChanges = itemsSource
						.AsObservableChangeSet(false)
						.WhenAnyPropertyChanged(allProperties)
						.Subscribe(c => Refresh());
				}
			}
		}
		catch (Exception ex)
		{
			ex.ToString();
		}
	}
}
