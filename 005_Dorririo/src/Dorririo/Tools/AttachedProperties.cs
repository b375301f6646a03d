/*
 * Attached properties that add keyboard and focus behaviour to WPF elements. Each property's
 * change callback subscribes or unsubscribes a static event handler on the element, and the
 * handler reads the element's attached values when the event fires. The Enter and key-combination
 * handlers first push the edited value to its binding source through UpdateBinding. They then
 * invoke an ICommand, or a public method found by name through reflection on the element's
 * DataContext. Parsed key combinations live in a static dictionary keyed by element, and
 * KeyCombinationAction turns text such as "Save=Ctrl+S" into key and modifier matches.
 */
using System.Collections;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;

namespace DorriRio.Tools;


public static class AttachedProperties
{

	#region Properties

	/// <summary>
	/// When set to a non-null command, Enter on the element updates the binding and then runs this
	/// command with CommandKeyDownParameter.
	/// </summary>
	public static readonly DependencyProperty CommandKeyDownProperty =
		DependencyProperty.RegisterAttached("CommandKeyDown", typeof(ICommand), typeof(AttachedProperties), 
			new PropertyMetadata(OnCommandKeyDownChanged));

	public static readonly DependencyProperty UpperCaseTextProperty =
		DependencyProperty.RegisterAttached("UpperCaseText", typeof(bool), typeof(AttachedProperties), 
			new PropertyMetadata(OnOnUpperCaseTextChanged));

	/// <summary>
	/// The value is a list of 'Method=Mod+Key' entries separated by ';'. Setting it to null unhooks
	/// the handler and drops the parsed entries.
	/// </summary>
	public static readonly DependencyProperty KeyCombinationProperty =
		DependencyProperty.RegisterAttached("KeyCombination", typeof(string), typeof(AttachedProperties), 
			new PropertyMetadata(null, OnKeyCombinationChanged));

	public static readonly DependencyProperty IsFocusedProperty =
		DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(AttachedProperties), 
			new PropertyMetadata(false, OnFocusChanged));

	/// <summary>
	/// Holds a method name, not a command. On Enter, that public method is called with no arguments
	/// on the element's DataContext.
	/// </summary>
	public static readonly DependencyProperty EnterKeyDownProperty =
		DependencyProperty.RegisterAttached("EnterKeyDown", typeof(string), typeof(AttachedProperties), 
			new PropertyMetadata(null, OnEnterKeyDownChanged));

	/// <summary>
	/// The default is true, so the callback runs only once the value moves away from true. It then
	/// sets IsEnabled on the element and on every Control below it in the visual tree.
	/// </summary>
	public static readonly DependencyProperty IsEnabledProperty =
		DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(AttachedProperties), 
			new PropertyMetadata(true, OnIsEnabledChanged));

	public static readonly DependencyProperty CommandKeyDownParameterProperty =
		DependencyProperty.RegisterAttached("CommandKeyDownParameter", typeof(object), typeof(AttachedProperties), 
			new PropertyMetadata(null));

	public static readonly DependencyProperty AutoSelectTextProperty =
		DependencyProperty.RegisterAttached("AutoSelectText", typeof(bool), typeof(AttachedProperties), 
			new PropertyMetadata(OnAutoSelectTextChanged));

	public static readonly DependencyProperty UpdateBindingOnEnterProperty =
		DependencyProperty.RegisterAttached("UpdateBindingOnEnter", typeof(bool), typeof(AttachedProperties), 
			new PropertyMetadata(UpdateBindingOnEnterChanged));

	/// <summary>
	/// Has no change callback. It is read only by OnGotFocus, to exempt a single TextBox from
	/// AutoSelectText.
	/// </summary>
	public static readonly DependencyProperty PreventAutoSelectTextProperty =
		DependencyProperty.RegisterAttached("PreventAutoSelectText", typeof(bool), typeof(AttachedProperties), 
			new PropertyMetadata());
	#endregion

	#region IsEnabled Property

	private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
		ChangeIsEnabled(d, (bool)e.NewValue);
	}

	/// <summary>
	/// Walks the visual tree depth-first. Nodes that are not Controls, such as panels, are left
	/// unchanged, but their children are still visited.
	/// </summary>
	private static void ChangeIsEnabled(DependencyObject d, bool isenabled) {
		// start is parent
		if (d is Control c) {
			c.IsEnabled = isenabled;
		}

		// Visit all children
		int childs = VisualTreeHelper.GetChildrenCount(d);
		for (int i = 0; i < childs; i++) {
			ChangeIsEnabled(VisualTreeHelper.GetChild(d, i), isenabled);
		}
	}

	#endregion

	#region IsFocused Property

	private static void OnFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
		// Only a change to true focuses the control. The callback fires only when the value
		// changes, so focusing again needs the value to go to false and back to true.
		if ((bool)e.NewValue && d is Control control) {
			control.Focus();
		}
	}
	#endregion

	#region KeyCombination Property
	/// <summary>
	/// Static map from each element to its parsed combinations, created on first use by
	/// KeyCombinations. An element's entry is replaced when its property changes and removed when
	/// the property is set to null.
	/// </summary>
	private static Dictionary<FrameworkElement, List<KeyCombinationAction>>? _keycombinations;
	private static void OnKeyCombinationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
		if (d is FrameworkElement f) {
			if (e.NewValue != null) {
				f.KeyDown += KeyCombination_KeyDown;
				SetKeyCombinations(f, (string)e.NewValue);
			}
			else {
				f.KeyDown -= KeyCombination_KeyDown;
				DeleteKeyCombinations(f);
			}

		}
	}

	private static Dictionary<FrameworkElement, List<KeyCombinationAction>> KeyCombinations =>
		_keycombinations ??= new Dictionary<FrameworkElement, List<KeyCombinationAction>>();

	private static void DeleteKeyCombinations(FrameworkElement tb) {
		if (KeyCombinations.ContainsKey(tb)) {
			KeyCombinations.Remove(tb);
		}
	}

	private static void SetKeyCombinations(FrameworkElement tb, string expression) {
		// Parse out the Keycombinations 
		var keycombinationActions = KeyCombinationAction.Parse(expression);
		if (!KeyCombinations.ContainsKey(tb)) {
			KeyCombinations.Add(tb, keycombinationActions);
		}
		else {
			KeyCombinations[tb] = keycombinationActions;
		}

	}

	/// <summary>
	/// Returns an empty sequence for elements with no entry, so the key handler can loop without a
	/// null check.
	/// </summary>
	private static IEnumerable<KeyCombinationAction> GetKeyCombinations(FrameworkElement tb) {
		if (KeyCombinations.ContainsKey(tb)) {
			return KeyCombinations[tb];
		}

		return Array.Empty<KeyCombinationAction>();
	}

	#endregion

	#region UpperCaseText Property
	public static bool GetUpperCaseText(DependencyObject target) {
		return (bool)target.GetValue(UpperCaseTextProperty);
	}
	public static void SetUpperCaseText(DependencyObject target, bool value) {
		target.SetValue(UpperCaseTextProperty, value);
	}
	private static void OnOnUpperCaseTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
		if (d is FrameworkElement f) {
			if ((bool)e.NewValue) {
				// Subscribes on the element itself. Because KeyDown bubbles, a TextBox nested
				// inside is covered too, since the handler checks OriginalSource.
				f.KeyDown += TextBox_KeyDown;
			}
			else {
				f.KeyDown -= TextBox_KeyDown;
			}
		}
	}
	#endregion

	#region UpdateBindingOnEnter Property

	private static void UpdateBindingOnEnterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
		if (d is FrameworkElement f) {
			if ((bool)e.NewValue) {
				f.KeyUp += UpdateBinding_Enter_KeyUp;
			}
			else {
				f.KeyUp -= UpdateBinding_Enter_KeyUp;
			}
		}
	}

	private static void UpdateBinding_Enter_KeyUp(object sender, KeyEventArgs e) {
		if (e.Key == Key.Enter) {
			UpdateBinding(sender);
		}
	}

	/// <summary>
	/// Maps the sender's type to the dependency property its binding is read from and calls
	/// UpdateSource on that binding; senders of other types are left alone. Every caller ignores
	/// the returned value.
	/// </summary>
	private static bool UpdateBinding(object sender) {
		DependencyProperty? prop=null;

		var f = sender as FrameworkElement;

		if (sender is TextBox)
			prop = TextBox.TextProperty;
		else if (sender is PasswordBox)
			prop = PasswordBox.PasswordCharProperty;
		else if (sender is DateEdit)
			prop = DateEdit.EditValueProperty;
		else if (sender is DatePicker)
			prop = DatePicker.SelectedDateProperty;
		else if (sender is CheckBox)
			prop = CheckBox.IsCheckedProperty;
		else
			return true;

		if (f != null && prop != null) {
			var be = f.GetBindingExpression(prop);
			if (be != null) {
				be.UpdateSource();
				if (sender is TextBox) {
					var tb = (TextBox)sender;
					// After the text is pushed to the source, the caret is moved to the end of the
					// TextBox.
					tb.SelectionStart = tb.Text.Length;
				}
			}
			return true;
		}

		return false;
	}

	/// <summary>
	/// Pushes the bound value first, so the command's CanExecute and Execute see what was just
	/// typed. The command and its parameter are read from the element that carries the attached
	/// property.
	/// </summary>
	private static void EnterCommand_KeyDown(object sender, KeyEventArgs e) {
		if (e.Key == Key.Enter && sender is DependencyObject dp) {
			UpdateBinding(sender);
			ICommand? c = GetCommandKeyDown(dp);
			object? cp = GetCommandKeyDownParameter(dp);
			if (c is not null && c.CanExecute(cp))
				c.Execute(cp);
		}
	}

	private static void TextBox_KeyDown(object sender, KeyEventArgs e) {
		if (e.OriginalSource is not TextBox txtbox)
			return;
		// Example: Shift+a and plain a both arrive as Key.A. ToString gives "A", which is inserted
		// at the caret, so the text always gets an upper-case letter.
		if (IsKeyLetter(e.Key)) {
			// Only Ctrl, Alt or Windows held alone let the key pass through for shortcuts.
			// Combinations such as Ctrl+Shift fall through to the insert branch.
			if (Keyboard.Modifiers == ModifierKeys.Control) {
				return;
			}
			else if (Keyboard.Modifiers == ModifierKeys.Alt) {
				return;
			}
			else if (Keyboard.Modifiers == ModifierKeys.Windows) {
				return;
			}
			else {
				if (txtbox.SelectedText.Length > 0)
					txtbox.SelectedText = "";
				string s = e.Key.ToString();
				int index = txtbox.SelectionStart;
				txtbox.Text = txtbox.Text.Insert(index, s);
				txtbox.Select(index + 1, 0);

				// Stops further handling of the key so the letter is not entered a second time.
				e.Handled = true;
			}
		}
	}

	/// <summary>
	/// Enum GetHashCode yields the underlying value, and A through Z form one contiguous range in
	/// Key, so this is a range check on the key code.
	/// </summary>
	public static bool IsKeyLetter(Key key) {
		int v = key.GetHashCode();
		var first = Key.A.GetHashCode();
		var last = Key.Z.GetHashCode();

		return v >= first && v <= last;
	}
	#endregion

	#region AutoSelectText Property

	private static void OnAutoSelectTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
		if (d is FrameworkElement f) {
			// Setting up the GotFocus Event to de-register it first to avoid duplicated Events (otherwise CleanUp problems)
			f.GotFocus -= OnGotFocus;
			// If it was set to True, new registering of the Events for GotFocus
			if ((bool)e.NewValue) {
				f.GotFocus += OnGotFocus;
			}
		}
	}

	private static void OnCommandKeyDownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
		if (d is FrameworkElement f) {
			// Lets completely de-register event handler first
			f.KeyDown -= EnterCommand_KeyDown;
			// If set, we want it back again
			if (e.NewValue is not null) {
				f.KeyDown += EnterCommand_KeyDown;
			}
		}
	}

	private static void OnEnterKeyDownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
		if (d is FrameworkElement f) {
			// Lets completely de-register event handler first
			f.KeyDown -= Enter_KeyDown;
			// If set, we want it back again
			if (e.NewValue != null) {
				f.KeyDown += Enter_KeyDown;
			}
		}
	}

	private static void Enter_KeyDown(object sender, KeyEventArgs e) {
		if (e.Key == Key.Enter) {
			var sf = sender as FrameworkElement;
			var f = e.OriginalSource as FrameworkElement;
			if (f != null && sf != null) {
				// Updates the binding of the element that raised the key event, which may be a
				// child of the element holding the property.
				UpdateBinding(f);
				object? dc = sf.DataContext;
				if (dc != null) {
					var command = GetEnterKeyDown(sf);
					if (command != null) {
						// GetMethod finds only public methods. If no method has that name, the key
						// press does nothing further.
						MethodInfo? mi = dc.GetType().GetMethod(command);
						if (mi != null) {
							mi.Invoke(dc, null);
						}
					}
				}
			}
		}
	}

	private static void KeyCombination_KeyDown(object sender, KeyEventArgs e) {
		if (sender is FrameworkElement fe) {

			// Lets search for the matching Action to the key combination

			foreach (var action in GetKeyCombinations(fe)) {
				// if the key combination matched 
				if (action.Equal(e)) {
					// Only the first matching combination is considered. If the event did not come
					// from a FrameworkElement, the loop still stops without running anything.
					if (e.OriginalSource is FrameworkElement targetElement) {
						UpdateBinding(targetElement);
						// The method is resolved on the DataContext of the element holding the
						// property, not on the inner element that had focus.
						action.Execute(fe.DataContext);
						e.Handled = true; //no further keydown events are fired!
					}
					break;
				}
			}
		}
	}

	private static void OnGotFocus(object sender, RoutedEventArgs e) {
		// Prefers the focused element in the sender's focus scope over the event source. Nothing
		// is selected when that TextBox has PreventAutoSelectText set.
		if (((object?)FocusManager.GetFocusedElement(sender as DependencyObject) ?? e.OriginalSource) is TextBox tb && !(bool)tb.GetValue(PreventAutoSelectTextProperty)) {
			tb.Select(0, tb.Text.Length);
		}
	}

	public static bool GetAutoSelectText(DependencyObject target) {
		return (bool)target.GetValue(AutoSelectTextProperty);
	}

	public static void SetAutoSelectText(DependencyObject target, bool value) {
		target.SetValue(AutoSelectTextProperty, value);
	}

	public static bool GetPreventAutoSelectText(DependencyObject target) {
		return (bool)target.GetValue(PreventAutoSelectTextProperty);
	}
	public static void SetPreventAutoSelectText(DependencyObject target, bool value) {
		target.SetValue(PreventAutoSelectTextProperty, value);
	}
	#endregion

	#region Generic getters and setters
	public static ICommand? GetCommandKeyDown(DependencyObject target) => (ICommand?)target.GetValue(CommandKeyDownProperty);
	public static void SetCommandKeyDown(DependencyObject target, ICommand value) => target.SetValue(CommandKeyDownProperty, value);
	public static bool GetIsFocused(DependencyObject target) => (bool)target.GetValue(IsFocusedProperty);
	public static void SetIsFocused(DependencyObject target, bool value) => target.SetValue(IsFocusedProperty, value);
	public static bool GetIsEnabled(DependencyObject target) => (bool)target.GetValue(IsEnabledProperty);
	public static void SetIsEnabled(DependencyObject target, bool value) => target.SetValue(IsEnabledProperty, value);
	public static string? GetEnterKeyDown(DependencyObject target) => (string?)target.GetValue(EnterKeyDownProperty);
	public static void SetEnterKeyDown(DependencyObject target, string? value) => target.SetValue(EnterKeyDownProperty, value);

	public static string? GetKeyCombination(DependencyObject target) => (string?)target.GetValue(KeyCombinationProperty);
	public static void SetKeyCombination(DependencyObject target, string? value) => target.SetValue(KeyCombinationProperty, value);


	public static object? GetCommandKeyDownParameter(DependencyObject target) => (object?)target.GetValue(CommandKeyDownParameterProperty);
	public static void SetCommandKeyDownParameter(DependencyObject target, object? value) => target.SetValue(CommandKeyDownParameterProperty, value);

	public static bool GetUpdateBindingOnEnter(DependencyObject target) => (bool)target.GetValue(UpdateBindingOnEnterProperty);
	public static void SetUpdateBindingOnEnter(DependencyObject target, bool value) => target.SetValue(UpdateBindingOnEnterProperty, value);
	#endregion
}

/// <summary>
/// One parsed 'Method=Keys' entry: the key, the modifiers that must be held, and what to run when
/// they match.
/// </summary>
public class KeyCombinationAction
{
	public Key Key { get; set; }
	public bool Shift { get; set; }
	public bool Ctrl { get; set; }
	public bool Alt { get; set; }
	public string? ActionString { get; set; }

	/// <summary>
	/// When set, Execute runs this delegate instead of resolving ActionString.
	/// </summary>
	public Action? Action { get; set; }

	public const string SHIFT = "Shift";
	public const string CTRL = "Ctrl";
	public const string ALT = "Alt";

	/// <summary>
	/// Example: "Save=Ctrl+S; Close=Alt+F4" yields Save with Ctrl and Key.S, and Close with Alt and
	/// Key.F4. Empty pieces between separators are dropped, an unknown key token leaves Key at its
	/// default, and a later key token overwrites an earlier one. An entry with nothing after '='
	/// makes keys[1] fail; any exception is rethrown with the whole expression in its message.
	/// </summary>
	public static List<KeyCombinationAction> Parse(string expression) {
		List<KeyCombinationAction> result = [];
		try {
			var actions = expression.Split([';'], StringSplitOptions.RemoveEmptyEntries);
			foreach (var a in actions) {
				var keys = a.Split(['='], StringSplitOptions.RemoveEmptyEntries);

				var keyCombinations = keys[1].Split(['+'], StringSplitOptions.RemoveEmptyEntries);

				var kca = new KeyCombinationAction() { ActionString = keys[0].Trim() };

				foreach (var s in keyCombinations) {
					var keyString = s.Trim();
					if (keyString == SHIFT) {
						kca.Shift = true;
						continue;
					}

					if (keyString == CTRL) {
						kca.Ctrl = true;
						continue;
					}

					if (keyString == ALT) {
						kca.Alt = true;
						continue;
					}

					if (Enum.TryParse<Key>(keyString, out var key)) {
						kca.Key = key;
					}
				}

				result.Add(kca);
			}
		}
		catch (Exception) {
			throw new Exception("Error parsing KeyCombinationAction " + expression);
		}

		return result;
	}

	public override bool Equals(object? obj) {
		if (obj is KeyCombinationAction kca) {
			return obj.GetHashCode() == GetHashCode();
		}

		if (obj is string s) {
			return Parse(s).GetHashCode() == GetHashCode();
		}

		return false;
	}

	/// <summary>
	/// The modifiers add 1024, 2048 and 4096 on top of the key's hash, so Ctrl+S and Shift+Ctrl+S
	/// differ. Equals compares only these numbers.
	/// </summary>
	public override int GetHashCode() {
		// just hashing the key is not good enough: there may be same keys with different combinations (Shift,Ctrl,Alt)

		var result = Key.GetHashCode();
		if (Shift) result += 1024;
		if (Ctrl) result += 2048;
		if (Alt) result += 4096;

		return result;
	}

	/// <summary>
	/// Builds an action from the pressed key and the current modifiers and compares it with this
	/// one. With Alt held, WPF reports Key.System and the real key is in SystemKey; for example,
	/// Alt+F4 gives F4.
	/// </summary>
	public bool Equal(KeyEventArgs e) {
		return new KeyCombinationAction() {
			Key = e.Key == Key.System ? e.SystemKey : e.Key,
			Shift = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift),
			Ctrl = Keyboard.Modifiers.HasFlag(ModifierKeys.Control),
			Alt = Keyboard.Modifiers.HasFlag(ModifierKeys.Alt),
		}.Equals(this);
	}

	/// <summary>
	/// The context is the DataContext passed in by the key handler. If it is null, or it has no
	/// public method with that name, nothing runs.
	/// </summary>
	public void Execute(Object context) {
		if (Action is not null) {
			Action();
			return;
		}

		if (!string.IsNullOrWhiteSpace(ActionString)) {
			MethodInfo? mi = context?.GetType().GetMethod(ActionString);
			if (mi != null) {
				mi.Invoke(context, null);
			}
		}
	}

}
