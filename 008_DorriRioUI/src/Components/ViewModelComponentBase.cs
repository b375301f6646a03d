using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Dorririo.ViewModels.Abstractions;

namespace Dorririo.UI.Components;

/// <summary>
/// Re-renders the component whenever the bound view model, observed objects, their collections or
/// collection items change, coalescing bursts into a single render.
/// </summary>
public abstract class ViewModelComponentBase<TVm> : ComponentBase, IDisposable
    where TVm : class
{
	// Observation hooks, tree-shaped: hooking an observed object or collection
	// is idempotent per (scope x target) - a target already seen in the scope
	// is skipped - and a scope tears down only its own hooks. Children close
	// the moment a path holder swaps its value: the old subgraph's hooks go
	// with it.
	private HookScope _scope;

	[Parameter]
	public TVm VM { get; set; }

	private TVm _hooked;
	private int _queued;
	private int _disposed;

	protected ViewModelComponentBase() =>
		_scope = new HookScope(OnPropertyChanged);

	protected bool IsDisposed => Volatile.Read(ref _disposed) == 1;

	protected override void OnInitialized()
	{
		Bind();
		base.OnInitialized();
	}

	protected override void OnParametersSet()
	{
		Bind();
	}

	/// <summary>
	/// Runs after the VM is wired for observation. Override this for component setup
	/// that depends on VM, such as filter state, paging state, or dialog services.
	/// </summary>
	protected virtual void OnViewModelChanged()
	{
	}

	/// <summary>
	/// VM/model INotifyPropertyChanged and collection hooks route through the same deduped
	/// render queue. Call for objects a component reads (beyond VM, which base observes).
	/// deepItems subscribes collection items and child collections too; pass false for a
	/// shallow subscription, e.g. a lookup list the VM already reconciles into stable objects.
	/// </summary>
	protected void Observe(object source, bool deepItems = true)
	{
		if (IsDisposed || source == null)
			return;

		var scope = _scope.Current;

		// A source already seen in this scope is skipped, so observing it twice never doubles its
		// handlers.
		if (!scope.TryAdd(source))
			return;

		if (source is INotifyPropertyChanged npc)
		{
			npc.PropertyChanged += scope.OnPropertyChanged;
			// The unhook captures this scope's shared handler, so the removal matches the instance
			// that was added.
			scope.AddUnhook(source, () => npc.PropertyChanged -= scope.OnPropertyChanged);
		}

		if (source is INotifyCollectionChanged incc)
		{
			NotifyCollectionChangedEventHandler handler = (_, args) =>
			{
				// Shallow observation never attaches items, so there is nothing to reconcile on
				// change.
				if (deepItems)
					Rehook(scope, incc, args);

				OnObservedCollectionChanged(incc, args);
				RequestRender();
			};

			incc.CollectionChanged += handler;
			scope.AddUnhook(source, () => incc.CollectionChanged -= handler);

			// Tracked even when shallow, so the scope knows the collection.
			scope.RememberCollection(incc);

			if (deepItems && source is IEnumerable enumerable)
				foreach (var item in enumerable)
					AttachItem(scope, incc, item);
		}

		HookOnChange(scope, source);
		ObserveChildCollections(source);
	}

	/// <summary>
	/// Observe a path that bottoms out in an object this component holds (usually a
	/// collection) - e.g. () => VM.CurrentOrder.InspectionItems. Every notification
	/// fires at the source, so the object at the END of the path has to be located on
	/// each one; where the path has to cross a selection or a date-scoped copy, the
	/// caller writes that here once instead of at every site that observes.
	///
	/// Re-resolves on the owning model's PropertyChanged, the access expression's
	/// penultimate object - pick the path as seen from the object a component holds, so
	/// a rebuild of that property re-resolves what is rendered.
	/// </summary>
	protected void ObservePath<T>(Expression<Func<T>> path, Action<T> configure = null)
		where T : class
	{
		if (path == null)
			throw new ArgumentNullException(nameof(path));

		// The access on which the end object lives: the last relay before the object.
		if (path.Body is not MemberExpression member || member.Expression == null)
			throw new ArgumentException(
				"ObservePath expects a property access such as () => VM.CurrentOrder.",
				nameof(path));

		var read = path.Compile();

		// Compiles the owner part of the path separately, so the owner's PropertyChanged can
		// trigger re-resolution.
		var ownerOf = Expression.Lambda<Func<object>>(
			Expression.Convert(member.Expression, typeof(object))).Compile();
		var name = member.Member.Name;
		// The owner is read once here; if it is replaced later, this subscription stays on the old
		// owner.
		var target = ownerOf();

		// The last resolved object: re-resolution below is gated on the object
		// actually changing, so a notification that resolves to the same object
		// only renders.
		var holder = new PathHolder<T>();
		// Captured now so child scopes hang off the scope that was current at the call, even if
		// Current moves later.
		var owner = _scope.Current;

		void Resolve(bool render)
		{
			var current = read();

			// Same object as before: its content graph is already hooked,
			// only the render proceeds.
			if (holder.Has && ReferenceEquals(holder.Current, current))
			{
				if (render)
					RequestRender();

				return;
			}

			// A different object ends the path. Whatever the previous subgraph was
			// observing belongs to it - drop it first, so an object the path no
			// longer touches stops rendering this component.
			if (holder.Child != null)
				owner.Abandon(holder.Child);

			holder.Current = current;
			holder.Has = true;
			holder.Child = owner.BeginChild();

			var previous = _scope.Current;
			// Switching Current makes Observe and configure register their hooks in the child
			// scope, which Abandon later releases in one step.
			_scope.Current = holder.Child;

			try
			{
				Observe(current);
				configure?.Invoke(current);
			}
			finally
			{
				// Restored in finally so an exception in configure cannot leave later observations
				// in the child scope.
				_scope.Current = previous;
			}

			if (render)
				RequestRender();
		}

		// The first resolution does not render; the component is still initializing.
		Resolve(render: false);

		var npc = target as INotifyPropertyChanged;

		if (npc == null)
			return;

		PropertyChangedEventHandler onPath = (_, args) =>
		{
			// A null or empty property name means all properties changed, which also re-resolves
			// the path.
			if (!string.IsNullOrEmpty(args.PropertyName)
				&& !string.Equals(args.PropertyName, name, StringComparison.Ordinal))
				return;

			Resolve(render: true);
		};

		npc.PropertyChanged += onPath;
		// Keyed on the owner so closing the outer scope also removes this handler and the open
		// child subtree.
		owner.AddUnhook(target, () =>
		{
			npc.PropertyChanged -= onPath;

			// The owner is being closed wholesale; drop the open subgraph too.
			if (holder.Child != null)
				owner.Abandon(holder.Child);

			holder.Child = null;
		});
	}

	/// <summary>
	/// Collections hanging off an observed object that are not its own enumeration and
	/// do not reach a reference the view already holds too (reference-held lists and
	/// extensible label collections are found via PropertyChanged independently).
	/// Default none.
	/// </summary>
	protected virtual IEnumerable ChildCollections(object source) => null;

	/// <summary>Filter a fired notification before RequestRender. Default: always render.</summary>
	protected virtual bool ShouldRender(string propertyName) => true;

	protected virtual void OnObservedPropertyChanged(object sender, PropertyChangedEventArgs args)
	{
	}

	protected virtual void OnObservedCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
	{
	}

	protected virtual void OnPreparingRender()
	{
	}

	protected void RequestRender()
	{
		if (IsDisposed)
			return;

		// Only the first request queues a flush; later requests before the flush clears the flag
		// are absorbed.
		if (Interlocked.Exchange(ref _queued, 1) == 1)
			return;

		ScheduleRender(FlushRenderAsync);
	}

	/// <summary>
	/// Schedules the render callback on the component's dispatcher; overridable for tests.
	/// </summary>
	protected virtual void ScheduleRender(Func<Task> render)
	{
		_ = InvokeAsync(render);
	}

	/// <summary>The actual render trigger (StateHasChanged default; tests record or invoke).</summary>
	protected virtual void NotifyRender() => StateHasChanged();

	private async Task FlushRenderAsync()
	{
		// An async boundary before the flag clears coalesces notifications
		// arriving in the same turn (paired-list reconciliations, pasted rows)
		// into ONE frame instead of one frame per notification.
		await Task.Yield();

		// Cleared before rendering, so a change raised during OnPreparingRender or the render
		// queues a fresh frame instead of being lost.
		Interlocked.Exchange(ref _queued, 0);

		if (IsDisposed)
			return;

		OnPreparingRender();

		// OnPreparingRender may dispose the component, so the check is repeated.
		if (IsDisposed)
			return;

		NotifyRender();
	}

	private void Bind()
	{
		// Parameters are set on every parent render; rebinding only when the reference changes
		// keeps the subscriptions.
		if (IsDisposed || ReferenceEquals(_hooked, VM))
			return;

		// Re-bind to a newly supplied view model: close the previous subscriptions first.
		_scope.Dispose();
		_scope = new HookScope(OnPropertyChanged);

		_hooked = VM;

		if (VM != null)
			Observe(VM);

		// Called even when VM became null, so overrides can clear state that depended on it.
		OnViewModelChanged();
	}

	private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
	{
		OnObservedPropertyChanged(sender, args);

		if (ShouldRender(args.PropertyName))
			RequestRender();
	}

	private void HookOnChange(HookScope scope, object source)
	{
		// IViewModelRefresh: the VM's typed refresh signal.
		if (source is IViewModelRefresh watcher)
		{
			watcher.OnChange += RequestRender;
			scope.AddUnhook(source, () => watcher.OnChange -= RequestRender);
			// A watcher that implements the interface is not also hooked by reflection, which
			// would render twice.
			return;
		}

		// Fallback for VM-held watchers that do not implement the interface:
		// subscribe an Action-typed OnChange event when one is visible. The
		// handler is removed at scope teardown so re-binding to a new VM does
		// not pile up handlers on the old watcher.
		var evt = source.GetType().GetEvent("OnChange", BindingFlags.Public | BindingFlags.Instance);

		// Only a plain Action event fits RequestRender; an EventHandler-typed OnChange is skipped.
		if (evt?.EventHandlerType != typeof(Action))
			return;

		Action handler = RequestRender;
		evt.AddEventHandler(source, handler);
		scope.AddUnhook(source, () => evt.RemoveEventHandler(source, handler));
	}

	private void ObserveChildCollections(object source)
	{
		var children = ChildCollections(source);

		if (children == null)
			return;

		foreach (var child in children)
			Observe(child);
	}

	private void AttachItem(HookScope scope, INotifyCollectionChanged collection, object item)
	{
		if (item is not INotifyPropertyChanged npc)
			return;

		// The same item in several collections, or twice in one, gets a single hook; later holds
		// only add to the count.
		if (scope.AddItem(collection, npc))
			npc.PropertyChanged += scope.OnPropertyChanged;

		// Observe this item's child collections inside the same scope so their
		// collection hooks are registered under it and released with this item
		// (otherwise they'd leak, tied to no scope).
		var previous = _scope.Current;
		_scope.Current = scope;

		try
		{
			ObserveChildCollections(item);
		}
		finally
		{
			_scope.Current = previous;
		}
	}

	private void Rehook(
		HookScope scope,
		INotifyCollectionChanged collection,
		NotifyCollectionChangedEventArgs args)
	{
		// Reset carries no item lists to reconcile against: release EVERY
		// item this scope attached for the collection (all its holds) or
		// they leak and keep calling us.
		if (args.Action == NotifyCollectionChangedAction.Reset)
		{
			foreach (var (reset, holds) in scope.TakeItems(collection))
			{
				if (scope.Release(reset, holds))
					DetachItem(scope, reset);
			}

			// Attach the current items for a collection that enumerates them.
			if (collection is not IEnumerable enumerable)
				return;

			foreach (var reset in enumerable)
				AttachItem(scope, collection, reset);

			return;
		}

		if (args.OldItems != null)
		{
			foreach (var old in args.OldItems)
			{
				if (old is not INotifyPropertyChanged npc)
					continue;

				// Granular remove/replace: per-item detachment, once the
				// last hold on the item is released.
				if (!scope.ReleaseOne(collection, npc))
					continue;

				DetachItem(scope, npc);
			}
		}

		if (args.NewItems != null)
		{
			foreach (var item in args.NewItems)
				AttachItem(scope, collection, item);
		}
	}

	private void DetachItem(HookScope scope, object item)
	{
		// Release child collection subscriptions along with the item's own.
		var children = ChildCollections(item);

		if (children == null)
			return;

		foreach (var child in children)
		{
			if (child == null)
				continue;

			// Recursive: items released from a child collection have their own child collections
			// released as well.
			foreach (var detached in scope.Unobserve(child))
				DetachItem(scope, detached);
		}
	}

	public virtual void Dispose()
	{
		// Exchange makes Dispose idempotent, even when calls race.
		if (Interlocked.Exchange(ref _disposed, 1) == 1)
			return;

		_scope.Dispose();
		_hooked = null;
	}

	// One path resolution's memory: what it observes now, and the child scope
	// that holds its hooks - closing the child is what undoes them.
	private sealed class PathHolder<T>
		where T : class
	{
		public T Current;
		public bool Has;
		public HookScope Child;
	}

	/// <summary>
	/// One observation lifetime: the hooks and item reference-counts a close
	/// releases. A scope owns a tree of child scopes, closed together when
	/// their parent closes.
	/// </summary>
	private sealed class HookScope : IDisposable
	{
		private bool _disposed;

		private readonly HashSet<object> _seen =
			new HashSet<object>(ReferenceEqualityComparer.Instance);

		private readonly List<HookScope> _children = new List<HookScope>();

		private readonly Dictionary<object, List<Action>> _unhooks =
			new Dictionary<object, List<Action>>(ReferenceEqualityComparer.Instance);

		// Which items this scope subscribed per observed collection, with a
		// hold count per item; _itemRefs holds the scope's total holds per item.
		private readonly Dictionary<INotifyCollectionChanged, Dictionary<INotifyPropertyChanged, int>> _byCollection =
			new Dictionary<INotifyCollectionChanged, Dictionary<INotifyPropertyChanged, int>>(ReferenceEqualityComparer.Instance);

		private readonly Dictionary<INotifyPropertyChanged, int> _itemRefs =
			new Dictionary<INotifyPropertyChanged, int>(ReferenceEqualityComparer.Instance);

		public HookScope(PropertyChangedEventHandler onPropertyChanged)
		{
			OnPropertyChanged = onPropertyChanged;
			Current = this;
		}

		// One handler shared by every scope of the tree, so a removal always
		// matches the instance that was added.
		public PropertyChangedEventHandler OnPropertyChanged { get; }

		public HookScope Current { get; set; }

		public bool TryAdd(object source) => _seen.Add(source);

		public void AddUnhook(object source, Action unhook)
		{
			if (!_unhooks.TryGetValue(source, out var list))
			{
				list = new List<Action>();
				_unhooks[source] = list;
			}

			list.Add(unhook);
		}

		/// <summary>
		/// Record that the observed collection is watched. A shallow observation
		/// registers it too.
		/// </summary>
		public void RememberCollection(INotifyCollectionChanged collection)
		{
			if (!_byCollection.ContainsKey(collection))
				_byCollection[collection] = new Dictionary<INotifyPropertyChanged, int>(ReferenceEqualityComparer.Instance);
		}

		/// <summary>
		/// Count one subscription hold on the item. True when this scope takes the
		/// first hold, so the caller attaches the item hook - one hook per
		/// (scope, item) while holds are outstanding.
		/// </summary>
		public bool AddItem(INotifyCollectionChanged collection, INotifyPropertyChanged item)
		{
			if (!_byCollection.TryGetValue(collection, out var items))
			{
				items = new Dictionary<INotifyPropertyChanged, int>(ReferenceEqualityComparer.Instance);
				_byCollection[collection] = items;
			}

			// With item X present twice in one list: items[X] = 2 and _itemRefs[X] = 2, so one
			// hook serves both holds.
			items[item] = items.GetValueOrDefault(item) + 1;

			var holds = _itemRefs.GetValueOrDefault(item) + 1;

			_itemRefs[item] = holds;

			// holds > 1 already has our hook attached: the first hold attaches it.
			return holds == 1;
		}

		/// <summary>
		/// Drop this scope's hold for one item that left a collection. True
		/// when this scope no longer holds the item anywhere - the caller detaches.
		/// </summary>
		public bool ReleaseOne(INotifyCollectionChanged collection, INotifyPropertyChanged item)
		{
			if (!_byCollection.TryGetValue(collection, out var items)
				|| !items.TryGetValue(item, out var holds))
			{
				return false;
			}

			// Removing the last hold deletes the entry, so TakeItems never hands back zero-hold
			// items.
			if (holds <= 1)
				items.Remove(item);
			else
				items[item] = holds - 1;

			return Release(item, 1);
		}

		/// <summary>
		/// Empty this scope's record of one collection for a Reset batch,
		/// handing back every hold it held so the caller releases each item.
		/// </summary>
		public List<(INotifyPropertyChanged Item, int Holds)> TakeItems(INotifyCollectionChanged collection)
		{
			if (!_byCollection.TryGetValue(collection, out var items))
				return new List<(INotifyPropertyChanged, int)>();

			var taken = items
				.Select(pair => (pair.Key, pair.Value))
				.ToList();

			// Cleared, not removed, so the collection stays recorded for items attached after the
			// Reset.
			items.Clear();
			return taken;
		}

		/// <summary>
		/// Drop `times` holds on the item hook. True when this scope's holds are
		/// all gone - the hook is removed here, once, for the last hold.
		/// </summary>
		public bool Release(INotifyPropertyChanged item, int times)
		{
			if (!_itemRefs.TryGetValue(item, out var refs))
				return false;

			refs -= times;

			// Holds left from other collections keep the hook; with 3 holds, releasing 2 leaves 1
			// and no detach.
			if (refs > 0)
			{
				_itemRefs[item] = refs;
				return false;
			}

			_itemRefs.Remove(item);
			item.PropertyChanged -= OnPropertyChanged;
			return true;
		}

		public HookScope BeginChild()
		{
			var child = new HookScope(OnPropertyChanged);

			_children.Add(child);
			return child;
		}

		/// <summary>Close one child subtree and forget it (a re-resolved path).</summary>
		public void Abandon(HookScope child)
		{
			_children.Remove(child);
			child.Dispose();
		}

		/// <summary>
		/// Close the subscription of one object: in this scope when it observed
		/// the object, otherwise in the child scopes that did. A collection's
		/// recorded item holds are released too. Returns the items whose last
		/// hold was released, for the owner's detachment pass.
		/// </summary>
		public List<INotifyPropertyChanged> Unobserve(object source)
		{
			var released = new List<INotifyPropertyChanged>();

			UnobserveCore(source, released);
			return released;
		}

		private void UnobserveCore(object source, List<INotifyPropertyChanged> released)
		{
			// Not seen: this scope never observed it - the release lives in a
			// child branch (or nowhere).
			if (!_seen.Remove(source))
			{
				// ToList copies the child list before the children are walked.
				foreach (var child in _children.ToList())
					child.UnobserveCore(source, released);

				return;
			}

			if (_unhooks.Remove(source, out var hooks))
			{
				foreach (var unhook in hooks)
					unhook();
			}

			if (source is INotifyCollectionChanged collection
				&& _byCollection.Remove(collection, out var items))
			{
				// Only the holds this scope recorded for the collection go
				// (shallow watches never recorded items).
				foreach (var (subscribed, holds) in items)
				{
					if (Release(subscribed, holds))
						released.Add(subscribed);
				}
			}
		}

		public void Dispose()
		{
			if (_disposed)
				return;

			_disposed = true;

			foreach (var child in _children)
				child.Dispose();

			_children.Clear();

			// A throwing unhook must not escape Dispose and skip the rest.
			foreach (var unhook in _unhooks.Values.SelectMany(list => list))
			{
				try
				{
					unhook();
				}
				catch (Exception ex)
				{
					Console.WriteLine($"View model unhook failed: {ex.Message}");
				}
			}

			_unhooks.Clear();

			// Every item hook this scope subscribed, handler removed - otherwise
			// a list shared across views keeps firing into views that no longer
			// exist.
			foreach (var item in _itemRefs.Keys)
				item.PropertyChanged -= OnPropertyChanged;

			_itemRefs.Clear();
			_byCollection.Clear();
			_seen.Clear();
		}
	}
}
