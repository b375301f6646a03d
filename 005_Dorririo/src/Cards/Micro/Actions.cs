/*
 * Binds WPF elements to their data context by naming convention. Rules sit in a static registry
 * per exact control type, keyed by ActionBinding.Id, and are read at bind time, so they must be
 * registered before elements bind. Setting Bind waits for the element's first Loaded. It then
 * binds each registered property to a same-named view-model property, subscribes each event to a
 * same-named method, or hands the control to the view model. Can<name> and Hide<name> properties,
 * when present, drive IsEnabled and Visibility. Further attached properties map key combinations
 * and arbitrary events to view-model methods.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Grid;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Calteto.Repository;
using Calteto.UI.Tools;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using TextBox = System.Windows.Controls.TextBox;

namespace Cards.Micro
{
	public static class Actions
	{
		#region Variables
		public static readonly DependencyProperty BindProperty = DependencyProperty.RegisterAttached("Bind",
			typeof (string), typeof (Actions), new PropertyMetadata(null, OnBindChanged));

		public static readonly DependencyProperty BindSelectorProperty =
			DependencyProperty.RegisterAttached("BindSelector", typeof (IBindSelector), typeof (Actions),
				new PropertyMetadata(null, OnBindSelectorChanged));

		public const string STAR = "*";

		/// <summary>
		/// Lookup uses dep.GetType() exactly, so a control derived from TextBox or Button finds no
		/// rules unless its own type is registered.
		/// </summary>
		private static Dictionary<Type, Dictionary<string, ActionBinding>> multibindings = new();
		/// <summary>
		/// One live event subscription per element and event name, so rebinding the same element
		/// replaces its handler instead of stacking a second one. Elements are held weakly, so a
		/// closed view and its view model can still be collected.
		/// </summary>
		private static ConditionalWeakTable<DependencyObject, Dictionary<string, IDisposable>> eventBindSubscriptions = new();

		#endregion

		#region Bind Methods

		/// <summary>
		/// Button and MenuItem clicks first commit the focused element's pending edit, so typed
		/// text reaches the view model before the method runs. TabControl gets two rules with
		/// different Ids, so both survive. SelectedItem binds to CurrentItem unless Bind names an
		/// explicit target.
		/// </summary>
		public static void RegisterDefaultBindings(ILocator loc)
		{
			RegisterEvent(typeof(Button), "Click", beforeEvent:CommitFocusedElement);
			RegisterEvent(typeof(MenuItem), "Click", beforeEvent: CommitFocusedElement);

			RegisterBind(typeof(TextBox), TextBox.TextProperty, mode: BindingMode.TwoWay);
			RegisterBind(typeof(TextBlock), TextBlock.TextProperty, mode: BindingMode.OneWay);
			RegisterBind(typeof(CheckBox), CheckBox.IsCheckedProperty, mode: BindingMode.TwoWay);
			RegisterBind(typeof(ItemsControl), ItemsControl.ItemsSourceProperty, mode: BindingMode.OneWay);
			RegisterBind(typeof(ViewSelectorControl), ViewSelectorControl.ViewModelProperty, mode: BindingMode.OneWay);
			RegisterBind(typeof(ContentControl), ContentControl.ContentProperty, mode: BindingMode.OneWay, converter: new ViewModelContentConverter(loc));
			RegisterBind(typeof(TabControl), TabControl.ItemsSourceProperty, mode: BindingMode.OneWay);
			RegisterBind(typeof(TabControl), TabControl.SelectedItemProperty, mode: BindingMode.OneWay,BindTo:"CurrentItem");
			RegisterBind(typeof(PasswordBox));
		}

		/// <summary>
		/// Checks both the main window's logical focus and the keyboard focus, since they can
		/// differ. Any exception is swallowed so the click's view-model method still runs
		/// afterwards.
		/// </summary>
		public static void CommitFocusedElement()
		{
			try
			{
				CommitFocus(FocusManager.GetFocusedElement(Application.Current.MainWindow));
				CommitFocus(Keyboard.FocusedElement);
			}
			catch
			{
			}
		}

		/// <summary>
		/// A TextBox pushes its Text binding first. A GridControl then commits its own editing; any
		/// other element, that TextBox included, looks up the visual tree for an enclosing grid so
		/// an open cell editor commits too.
		/// </summary>
		private static void CommitFocus(IInputElement kfocus)
		{
			if (kfocus is TextBox tb)
			{
				tb.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
			}
			if (kfocus is GridControl grid)
			{
				grid.View?.CommitEditing();
				return;
			}
			if (kfocus is DependencyObject dep)
			{
				FindParentGrid(dep)?.View?.CommitEditing();
			}
		}

		private static GridControl FindParentGrid(DependencyObject current)
		{
			for (; current != null; current = VisualTreeEX.GetParent(current))
			{
				if (current is GridControl grid)
				{
					return grid;
				}
			}
			return null;
		}

		static void RegisterBind(Type control)
		{
			var b = new ActionBinding(control);
			AddBind(control, b);
		}

		public static void RegisterBind(Type type, DependencyProperty prop, BindingMode mode = BindingMode.TwoWay,
			IValueConverter converter = null, string BindTo = null)
		{
			var b = new ActionBinding(prop, BindType.PROPERTY, mode, converter, BindTo);
			AddBind(type, b);
		}

		public static void RegisterBind<T>(DependencyProperty prop, BindingMode mode = BindingMode.TwoWay,
			IValueConverter converter = null, string BindTo = null)
		{
			// BindTo is forwarded so registrations made through this overload keep their target.
			RegisterBind(typeof (T), prop, mode, converter, BindTo);
		}

		public static void RegisterBind(Type type, string eventName, string methodName = null)
		{
			var b = ActionBinding.RegisterEvent(eventName, BindType.EVENT, methodName);
			AddBind(type, b);
		}

		public static void RegisterEvent(Type type, string eventName, string methodName = null, Action beforeEvent = null, Action afterEvent = null)
		{
			var b = ActionBinding.RegisterEvent(eventName, BindType.EVENT, methodName, beforeEvent,afterEvent);
			AddBind(type, b);
		}

		public static void RegisterBind<T>(string eventName, string methodName = null)
		{
			RegisterBind(typeof (T), eventName, methodName);
		}

		/// <summary>
		/// A second rule with the same Id on the same type replaces the first, e.g. registering
		/// TextBox.TextProperty again swaps its mode or converter.
		/// </summary>
		private static void AddBind(Type type, ActionBinding bind)
		{
			var bs = GetDict(type);
			if (bs.ContainsKey(bind.Id))
			{
				bs[bind.Id] = bind;
			}
			else
			{
				bs.Add(bind.Id, bind);
			}
		}

		private static Dictionary<string, ActionBinding> GetDict(Type type)
		{
			Dictionary<string, ActionBinding> d = null;
			if (!multibindings.ContainsKey(type))
			{
				d = new Dictionary<string, ActionBinding>();
				multibindings.Add(type, d);
			}
			else
			{
				d = multibindings[type];
			}
			return d;
		}

		private static void CreateBinding(string id, ActionBinding bind)
		{
		}

		/// <summary>
		/// Only a non-null string on a FrameworkElement starts binding. Clearing the value leaves
		/// earlier bindings and subscriptions in place.
		/// </summary>
		public static void OnBindChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var fe = d as FrameworkElement;
			if (fe != null)
			{
				var v = e.NewValue as string;
				if (v != null)
				{
					BindWhenLoaded(fe, v);
				}
			}
		}

		/// <summary>
		/// The selector is asked once, with the DataContext present at the moment the property
		/// changes. With no DataContext yet, nothing is bound.
		/// </summary>
		static void OnBindSelectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var fe = d as FrameworkElement;
			if (fe != null)
			{
				var selector = e.NewValue as IBindSelector;
				object ctx = fe.DataContext;
				if (selector != null && ctx is not null)
				{
					var bindTo = selector.GetPropertyName(ctx);
					BindSelectorWhenLoaded(fe, bindTo);
				}
			}
		}

		/// <summary>
		/// An element that is not loaded waits for its first Loaded event, and Take(1) ends that
		/// subscription afterwards. After binding, BootStrapper.Invoke is asked to run "Loaded" on
		/// the data context with the element as argument. An element already loaded is bound at
		/// once without that call.
		/// </summary>
		public static void BindWhenLoaded(this DependencyObject obj, string bindTo = STAR)
		{
			FrameworkElement fe = obj as FrameworkElement;
			if (fe is not null && !fe.IsLoaded)
			{
				Observable.FromEventPattern(fe, "Loaded").Take(1).Subscribe(ev =>
				{
					Bind(obj, bindTo);
					if (fe?.DataContext is { } ctx)
					{
						BootStrapper.Invoke(ctx, "Loaded", [fe]);
					}
				});
			}
			else
			{
				Bind(obj, bindTo);
			}
		}

		/// <summary>
		/// Same deferral as BindWhenLoaded, without the Loaded call on the view model.
		/// </summary>
		public static void BindSelectorWhenLoaded(this DependencyObject obj, string bindTo = STAR)
		{
			if (obj is FrameworkElement fe && !fe.IsLoaded)
			{
				Observable.FromEventPattern(fe, "Loaded").Take(1).Subscribe(ev =>
				{
					Bind(fe, bindTo);
				});
			}
			else
			{
				Bind(obj, bindTo);
			}
		}

		public static void SetBind(DependencyObject element, string value)
		{
			element.SetValue(BindProperty, value);
		}

		public static string GetBind(DependencyObject element)
		{
			return (string) element.GetValue(BindProperty);
		}

		public static void SetBindSelector(DependencyObject element, IBindSelector value)
		{
			element.SetValue(BindSelectorProperty, value);
		}

		public static IBindSelector GetBindSelector(DependencyObject element)
		{
			return (IBindSelector) element.GetValue(BindSelectorProperty);
		}

		/// <summary>
		/// Runs a public InitializeComponent found by reflection. Bind calls this on each
		/// registered element every time it visits it.
		/// </summary>
		public static void Initialize(this DependencyObject element)
		{
			var flags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance;
			var m = element.GetType().GetMethod("InitializeComponent", flags);

			m?.Invoke(element,null);
		}

		/// <summary>
		/// With STAR, every element in obj's tree is bound, each rule using its own BindTo or the
		/// element's Name; unnamed elements without BindTo are skipped. Any other non-blank value
		/// binds only obj and uses that value for every rule of its type. For example, a TextBox
		/// with Bind="UserName" gets Text two-way bound to UserName, plus CanUserName and
		/// HideUserName if they exist. Null or blank does nothing.
		/// </summary>
		public static void Bind(DependencyObject obj, string bindTo)
		{
			if (obj == null)
			{
				return;
			}
			if(obj is FrameworkElement fe)
			{
				var ctx = fe.DataContext;
			}

			if (bindTo == STAR)
			{
				void BindAction(DependencyObject dep)
				{
					if (dep == null)
					{
						return;
					}
					var type = dep.GetType();
					if (multibindings.ContainsKey(type) && dep is FrameworkElement fv)
					{
						fv.Initialize();
						object dc = fv.GetDataContext();
						Type ct = dc?.GetType();
						foreach (var b in multibindings[type].Values)
						{
							var bname = b.BindTo ?? fv?.Name;
							if (string.IsNullOrWhiteSpace(bname))
							{
								continue;
							}
							// Without a data context nothing is bound, Can and Hide included.
							if(ct is not null)
							{
								switch (b.type)
								{
									case BindType.EVENT:
										BindWithEvent(bname, ct, dep, b, dc);
										break;
									case BindType.PROPERTY:
										BindWithProperty(dep, b, bname, ct, fv);
										break;
									case BindType.CONTROL:
										BindWithControl(dep, bname, dc);
										break;
								}
							}
						}
					}
				}

				TreeWalker.ForMeAndAllChildren(obj, BindAction);
			}
			else if (!string.IsNullOrWhiteSpace(bindTo))
			{
				void BindAction(DependencyObject dep)
				{
					if (dep == null)
					{
						return;
					}
					var type = dep.GetType();
					if (multibindings.ContainsKey(type) && dep is FrameworkElement fv)
					{
						fv.Initialize();
						object dc = fv.GetDataContext();
						Type ct = dc?.GetType();
						foreach (var b in multibindings[type].Values)
						{
							string bname;
							// Here the explicit name overrides every rule's own BindTo, so a
							// TabControl bound as "Tabs" binds both ItemsSource and SelectedItem
							// to Tabs.
							if(bindTo != STAR && !string.IsNullOrEmpty(bindTo))
							{
								bname = bindTo;
							}
							else
							{
								bname = b.BindTo ?? fv.Name;
							}
							if (string.IsNullOrWhiteSpace(bname))
							{
								continue;
							}

							if (ct is not null)
							{
								switch (b.type)
								{
									case BindType.EVENT:
										BindWithEvent(bname, ct, dep, b, dc);
										break;
									case BindType.PROPERTY:
										BindWithProperty(dep, b, bname, ct, fv);
										break;
									case BindType.CONTROL:
										BindWithControl(dep, bname, dc);
										break;
								}
							}
						}
					}
				}

				BindAction(obj);
			}
		}

		/// <summary>
		/// Passes the element itself to ctx.SetProperty under bname, so the view model can hold the
		/// control.
		/// </summary>
		private static void BindWithControl(DependencyObject dep, string bname, object ctx)
		{
			ctx.SetProperty(bname, dep);
		}

		/// <summary>
		/// True for a ContentControl or ViewSelectorControl when TreeWalker.IsParent reports a
		/// not-yet-loaded ContentControl or ViewSelectorControl. Button derives from
		/// ContentControl, so such a button gets neither its Click rule nor Can and Hide.
		/// </summary>
		public static bool IsContainedContent(this DependencyObject obj)
		{
			if (obj is ContentControl || obj is ViewSelectorControl)
			{
				return TreeWalker.IsParent(obj, p => (p is ContentControl || p is ViewSelectorControl) && !((FrameworkElement)p).IsLoaded);
			}
			return false;
		}

		/// <summary>
		/// Binds only when the rule has a property, that property has no binding yet, and the
		/// context type has a public property named bname; a binding written in XAML therefore
		/// wins. The Binding has no Source, so it resolves against the element's DataContext. Can
		/// and Hide are applied even when this binding is skipped.
		/// </summary>
		private static void BindWithProperty(DependencyObject dep, ActionBinding b, string bname, Type ct, FrameworkElement fe)
		{
			if (b.property != null && !dep.HasBinding(b.property) &&
			    ct.GetRuntimeProperty(bname) != null)
			{
				var bind = new Binding()
				{
					Path = new PropertyPath(bname),
					Converter = b.Converter,
					Mode = b.Mode,
				};
				fe.SetBinding(b.property, bind);
			}
			SetCan(bname, ct, fe);
			SetHide(bname, ct, fe);
		}

		/// <summary>
		/// For bname "Save", a CanSave property is bound one-way to IsEnabled, replacing any
		/// IsEnabled binding already set.
		/// </summary>
		private static void SetCan(string bname, Type ct, FrameworkElement fe)
		{
			var cname = $"Can{bname}";
			if (ct.GetRuntimeProperty(cname) != null)
			{
				var bind = new Binding()
				{
					Path = new PropertyPath(cname),
					Mode = BindingMode.OneWay,
				};
				fe.SetBinding(UIElement.IsEnabledProperty, bind);
			}
		}

		private static void SetHide(string bname,Type ct, FrameworkElement fe)
		{
			var cname = $"Hide{bname}";
			if (ct.GetRuntimeProperty(cname) != null)
			{
				var bind = new Binding()
				{
					Path = new PropertyPath(cname),
					Mode = BindingMode.OneWay,
				};
				// Uses the application resource HideToVisibilityConverter when it exists;
				// otherwise the binding has no converter.
				bind.Converter = Application.Current.Resources.Contains("HideToVisibilityConverter") ? Application.Current.Resources["HideToVisibilityConverter"] as IValueConverter : null;
				fe.SetBinding(UIElement.VisibilityProperty, bind);
			}
		}

		/// <summary>
		/// Only Click rules can be skipped. When the element already has a Command, set or bound,
		/// or Click handlers of its own, the view-model method is not attached on top of them.
		/// </summary>
		static bool ShouldSkipEventBinding(DependencyObject dep, ActionBinding b)
		{
			if (b.name != "Click")
			{
				return false;
			}
			if (HasCommandSet(dep))
			{
				return true;
			}
			if (dep is UIElement ui)
			{
				var routedEvent = GetClickRoutedEvent(dep.GetType());
				if (routedEvent != null && HasRoutedEventHandlers(ui, routedEvent))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks the Command value, then any public static CommandProperty declared along the type
		/// chain. The binding check catches a Command binding that has not produced a value yet.
		/// </summary>
		static bool HasCommandSet(DependencyObject dep)
		{
			if (dep is ICommandSource cs && cs.Command != null)
			{
				return true;
			}
			for (Type type = dep.GetType(); type != null; type = type.BaseType)
			{
				var field = type.GetField("CommandProperty", BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Static);
				if (field?.GetValue(null) is DependencyProperty prop && dep.HasBinding(prop))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the nearest public static ClickEvent field up the type chain, such as
		/// ButtonBase.ClickEvent for a Button.
		/// </summary>
		static RoutedEvent? GetClickRoutedEvent(Type type)
		{
			for (Type? t = type; t != null; t = t.BaseType)
			{
				var field = t.GetField("ClickEvent", BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Static);
				if (field?.GetValue(null) is RoutedEvent re)
				{
					return re;
				}
			}
			return null;
		}

		/// <summary>
		/// Reads UIElement's non-public EventHandlersStore by reflection and asks it for the
		/// event's handlers. Returns false when the element has no store or either member is not
		/// found.
		/// </summary>
		static bool HasRoutedEventHandlers(UIElement element, RoutedEvent routedEvent)
		{
			var storeProp = typeof(UIElement).GetProperty("EventHandlersStore", BindingFlags.Instance | BindingFlags.NonPublic);
			var store = storeProp?.GetValue(element);
			if (store is null) return false;
			var getHandlers = store.GetType().GetMethod("GetRoutedEventHandlers",
				BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			if (getHandlers is null) return false;
			var handlers = getHandlers.Invoke(store, [routedEvent]) as Array;
			return handlers is not null && handlers.Length > 0;
		}

		/// <summary>
		/// Stops for a null element, contained content, skipped clicks or an unnamed event. If the
		/// context type has a matching method, each raise runs BeforeEvent, the method with default
		/// parameters against ctx, then AfterEvent. ctx is captured now, so a later DataContext
		/// change is not followed. Without a method, Can and Hide still use bname.
		/// </summary>
		private static void BindWithEvent(string bname, Type ct, DependencyObject? dep, ActionBinding b, object? ctx)
		{
			if (dep == null || dep.IsContainedContent())
			{
				return;
			}
			if (ShouldSkipEventBinding(dep, b))
			{
				return;
			}
			if (string.IsNullOrEmpty(b.name))
			{
				return;
			}
			var ename = b.name;
			var mname = bname;
			var methodInfo = ct.GetFirstMethod(bname);
			if (methodInfo != null)
			{
				var key = (dep, b.name);
				CancelSubscription(key);
				var sub = Observable.FromEventPattern<RoutedEventArgs>(dep, b.name).Subscribe(se =>
				{
					b.BeforeEvent?.Invoke();
					methodInfo.InvokeWithDefaultParameters(ctx);
					b.AfterEvent?.Invoke();
				});
				StoreSubscription(key, sub);
				mname = methodInfo.Name; // Make Can and Hide use the actual method name that was bound, not the Bind name
			}

			// Set can (on event bindings)
			if (dep is FrameworkElement fe)
			{
				SetCan(mname, ct, fe);
				SetHide(mname, ct, fe);
			}
		}

		/// <summary>
		/// Cancels again before Add because Dictionary.Add throws on a duplicate event name.
		/// GetOrCreateValue creates the element's dictionary on first use.
		/// </summary>
		static void StoreSubscription((DependencyObject element, string ename) key, IDisposable sub)
		{
			CancelSubscription(key);
			eventBindSubscriptions.GetOrCreateValue(key.element).Add(key.ename, sub);
		}

		/// <summary>
		/// Disposing the removed subscription detaches its event handler.
		/// </summary>
		static void CancelSubscription((DependencyObject element, string ename) key)
		{
			if (eventBindSubscriptions.TryGetValue(key.element, out var subs) && subs.Remove(key.ename, out var sub))
			{
				sub.Dispose();
			}
		}

		/// <summary>
		/// True for any BindingBase on the property, including MultiBinding and PriorityBinding.
		/// </summary>
		public static bool HasBinding(this DependencyObject element, DependencyProperty property)
		{
#pragma warning disable CS8600
			return BindingOperations.GetBindingBase(element, property) != null;
#pragma warning restore CS8600
		}
		#endregion

		#region KeyCombinations

		/// <summary>
		/// The string is parsed by KeyCombinationAction.Parse into the combinations checked on
		/// KeyDown.
		/// </summary>
		public static readonly DependencyProperty KeyCombinationProperty = DependencyProperty.RegisterAttached("KeyCombination",
			typeof(string), typeof(Actions), new PropertyMetadata(null, OnKeyCombinationChanged));

		/// <summary>
		/// Keys collected per element by KeyCombination_KeyDown and compared with that element's
		/// combinations.
		/// </summary>
		static Dictionary<FrameworkElement, List<Key>> currentKeys = new Dictionary<FrameworkElement, List<Key>>();
		static Dictionary<FrameworkElement, List<KeyCombinationAction>> _keycombinations;

		static Dictionary<FrameworkElement, List<KeyCombinationAction>> KeyCombinations
		{
			get
			{
				if (_keycombinations == null)
				{
					_keycombinations = new Dictionary<FrameworkElement, List<KeyCombinationAction>>();
				}
				return _keycombinations;
			}
		}

		static IEnumerable<KeyCombinationAction> GetKeyCombinations(FrameworkElement tb)
		{
			if (KeyCombinations.ContainsKey(tb))
			{
				return KeyCombinations[tb];
			}
			return [];
		}

		static void DeleteKeyCombinations(FrameworkElement tb)
		{
			if (KeyCombinations.ContainsKey(tb))
			{
				KeyCombinations.Remove(tb);
			}
		}

		/// <summary>
		/// A new expression replaces the element's previous combinations rather than adding to
		/// them.
		/// </summary>
		static void SetKeyCombinations(FrameworkElement tb, string expression)
		{
			var l = KeyCombinationAction.Parse(expression);
			if (!KeyCombinations.ContainsKey(tb))
			{
				KeyCombinations.Add(tb, l);
			}
			else
			{
				KeyCombinations[tb] = l;
			}
		}

		/// <summary>
		/// A null value detaches both key handlers and forgets the element's combinations.
		/// </summary>
		static void OnKeyCombinationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var fe = d as FrameworkElement;
			if (fe != null)
			{
				if (e.NewValue != null)
				{
					fe.KeyDown += KeyCombination_KeyDown;
					fe.KeyUp += KeyCombination_KeyUp;

					SetKeyCombinations(fe, (string)e.NewValue);
				}
				else
				{
					fe.KeyDown -= KeyCombination_KeyDown;
					fe.KeyUp -= KeyCombination_KeyUp;

					DeleteKeyCombinations(fe);
				}
			}
		}

		static void KeyCombination_KeyUp(object sender, KeyEventArgs e)
		{
		}

		/// <summary>
		/// With Alt held, WPF reports Key.System and puts the real key in SystemKey, so Alt+S is
		/// recorded as S. The first combination equal to the collected keys wins and the loop stops
		/// there. It runs against the DataContext and marks the event handled only when
		/// OriginalSource is a FrameworkElement.
		/// </summary>
		public static void KeyCombination_KeyDown(object sender, KeyEventArgs e)
		{
			var fe = sender as FrameworkElement;
			var key = e.Key == Key.System ? e.SystemKey : e.Key;
			if (fe is not null)
			{
				if(currentKeys.ContainsKey(fe))
				{
					if (currentKeys[fe] != null)
					{
						currentKeys[fe].Add(key);
					}
					else
					{
						currentKeys[fe] = [key];
					}
				}
				else
				{
					currentKeys.Add(fe, [key]);
				}
				var currentKey = currentKeys[fe];
				foreach (var kca in GetKeyCombinations(fe))
				{
					if (kca.Equal(currentKey))
					{
						if (e.OriginalSource is FrameworkElement)
						{
							kca.Execute(fe.DataContext);
							e.Handled = true;
						}
						return;
					}
				}
			}
		}
        #endregion

		/// <summary>
		/// The value is "Event=Method", or just "Event" when the method has the same name. For
		/// example, "MouseDoubleClick=Open" calls Open on the data context with no arguments on
		/// each MouseDoubleClick. Text after a second '=' is ignored.
		/// </summary>
		public static readonly DependencyProperty EventBindingProperty = DependencyProperty.RegisterAttached("EventBinding",
			typeof(string), typeof(Actions), new PropertyMetadata(null, EventBindingChanged));

        public static void EventBindingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
      var fe = d as FrameworkElement;
      if (e.NewValue is string v && fe is not null)
			{
				var evt = v.Split('=');
				var ev = evt[0].Trim();
				var meth = evt.Length > 1 ? evt[1].Trim() : ev;

				// Waits for the first Loaded event, then reads the data context and looks up the
				// method. With no context or no method, nothing is subscribed.
				Observable.FromEventPattern(fe, "Loaded").Take(1).Subscribe(evi=> { Subscribe(ev, meth); });
			}

			void Subscribe(string ev, string meth)
			{
				object ctx = fe.GetDataContext();
				if (ctx != null)
				{
					var mi = BootStrapper.GetMethodInvoker(ctx, meth);
					if (mi != null)
					{
							Observable.FromEventPattern(d, ev).Subscribe(
								evp => mi.Invoke(ctx, null));
					}
				}
      }
		}

		public static void SetEventBinding(DependencyObject element, string value)
		{
			element.SetValue(EventBindingProperty, value);
		}

		public static string GetEventBinding(DependencyObject element)
		{
			return (string)element.GetValue(EventBindingProperty);
		}

  }
}
