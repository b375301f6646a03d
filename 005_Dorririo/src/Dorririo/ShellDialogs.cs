/*
 * Shows modal dialogs around a view or view model and reports how they closed. It also finds
 * grids, edit views and other controls in a WPF visual tree so their selection can be read. Each
 * static helper on DialogViewModel builds an instance, picks which of the Ok, Cancel and Apply
 * buttons show and what their labels read, and hooks the caller's callbacks to the Success, Apply
 * and Closed events. It then calls Show, which blocks in ShowDialog until the window closes. Ok
 * and Cancel set DialogResult and raise their own event before closing the window, so that event
 * comes before Closed. GridFinderExtensions searches depth first from a screen's first view and
 * returns the first match, or every grid for the multi-grid queries.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Xpf.Core;
using System.Windows;
using DevExpress.Xpf.Grid;
using Cards.Micro;
using Calteto.Repository;
using Calteto.UI.Tools;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Messaging.Messages;
using DorriRio.Services;
using DorriRio.Shell;
using DorriRio.Controls;
using System.Windows.Controls;

namespace DorriRio;


/// <summary>
/// Holds the dialog's window: rw when opened with Show, hostWindow when opened with ShowInWindow.
/// viewmodel is the content shown when no element is given, and view is an element placed directly
/// into the dialog's content area.
/// </summary>
public class DialogViewModel : ScreenViewModel
{
  DevExpress.Xpf.Core.ThemedWindow rw;
  private System.Windows.Window hostWindow;
  private object viewmodel;
  private DependencyObject view;
  private ContentControl _owner;
  /// <summary>
  /// Checked by Ok before anything changes; returning false keeps the dialog open and raises
  /// nothing. Left null, Ok always proceeds.
  /// </summary>
  public Func<bool> CanSucceed { get; set; }


  public DialogViewModel(object content, ILocator loc, ContentControl owner = null) : base(loc)
  {
    // Without an explicit owner the main window is used, so Show can make it the Owner when it is
    // a Window.
    _owner = owner ?? Locator.Current.GetMainWindow();
    this.viewmodel = content;

  }


  private bool _buttonsVisible = true;

  public bool ButtonsVisible
  {
    get { return _buttonsVisible; }
    set { _buttonsVisible = value; RaisePropertyChanged("ButtonsVisible"); }
  }

  private bool _cancelVisible = true;

  public bool CancelVisible
  {
    get { return _cancelVisible; }
    set { Set(ref _cancelVisible, value); }
  }

  private bool _applyVisible = true;

  public bool ApplyVisible
  {
    get { return _applyVisible; }
    set { Set(ref _applyVisible, value); }
  }

  private object _content;

  /// <summary>
  /// Filled by PrepareView with the view model only when no view element was supplied.
  /// </summary>
  public object DialogContent
  {
    get { return _content; }
    set { _content = value; RaisePropertyChanged("DialogContent"); }
  }

  private bool _dialogResult;

  /// <summary>
  /// Starts false and is set true only by Ok, so a dialog closed any other way reports false.
  /// </summary>
  public bool DialogResult
  {
    get { return _dialogResult; }
    set { _dialogResult = value; RaisePropertyChanged("DialogResult"); }
  }

  /// <summary>
  /// Runs okCallback only for an affirmative answer. A FrameworkElement is shown in a Yes/No dialog
  /// and fires the callback on true; any other content goes to DialogService.Ask and fires it when
  /// Ask returns true.
  /// </summary>
  public static void Confirm(object content, ILocator Locator, Action okCallback)
  {
    if (content is FrameworkElement fe)
    {
      ShowViewConfirm(fe, Locator, (bool? result) =>
      {
        if (result == true)
        {
          okCallback?.Invoke();
        }
      });

      return;
    }

    if (DialogService.Ask(content, Locator, null))
    {
      okCallback?.Invoke();
    }
  }

  /// <summary>
  /// Unlike the overload above, the callback runs for every outcome and receives the Yes/No result
  /// or Ask's bool.
  /// </summary>
  public static void Confirm(object content, ILocator Locator, Action<bool?> callback)
  {
    if (content is FrameworkElement fe)
    {
      ShowViewConfirm(fe, Locator, callback);
      return;
    }

    callback?.Invoke(DialogService.Ask(content, Locator, null));
  }

  public static void Alert(object content)
  {
    DialogService.Alert(content, null);
  }

  /// <summary>
  /// Needs a parameterless constructor; the new instance is shown with OK/Cancel labels and passed
  /// to okCallback on success.
  /// </summary>
  public static void Show<T>(Action<T> okCallback, ILocator loc) where T : new()
  {
    Show(new T(), okCallback, loc);
  }

  /// <summary>
  /// The view model is resolved from the locator's container rather than constructed here; the
  /// Apply button stays visible only when applyCallback is given.
  /// </summary>
  public static void ShowVM<T>(Action<T> okCallback, ILocator Locator, Action<T> applyCallback = null) where T : class
  {
    var vm = Locator.Current.Resolve<T>();
    Show(vm, okCallback, Locator, applyCallback);
  }




  /// <summary>
  /// Success fires from Ok after CanSucceed passes, Canceled from Cancel and Apply from OnApply;
  /// the helpers subscribe the caller's callbacks before calling Show.
  /// </summary>
  public event Action Success;
  public event Action Canceled;
  public event Action Apply;

  /// <summary>
  /// viewmodel is null here, so the title comes out empty; button visibility keeps its defaults and
  /// the labels stay at the field values Ok and Cancel.
  /// </summary>
  public static DialogViewModel ShowView(FrameworkElement view, ILocator loc,
       Action okCallback = null, Action applyCallback = null, ContentControl owner = null)
  {
    var s = new DialogViewModel(null, loc, owner);
    s.view = view;
    if (okCallback != null)
    {
      s.Success += okCallback;
    }
    if (applyCallback != null)
    {
      s.Apply += applyCallback;
    }
    s.Show();
    return s;
  }

  public static DialogViewModel ShowViewOkCancel(FrameworkElement view, ILocator loc,
    Action okCallback = null, ContentControl owner = null)
  {
    var s = new DialogViewModel(null, loc, owner);
    s.view = view;
    s.ButtonsVisible = true;

    s.ApplyVisible = false;
    s.CancelVisible = true;
    if (okCallback != null)
    {
      s.Success += okCallback;
    }
    s.Show();
    return s;
  }

  /// <summary>
  /// Show blocks until the window closes, so the returned task is already complete when this
  /// returns. Its result is the dialog itself, and the caller reads DialogResult to tell Ok from
  /// Cancel.
  /// </summary>
  public static Task<DialogViewModel> ShowViewOkCancelAsync(FrameworkElement view, ILocator loc,
    ContentControl owner = null, Func<bool> CanSucceed = null)
  {
    var ts = new TaskCompletionSource<DialogViewModel>();
    var s = new DialogViewModel(null, loc, owner);
    s.view = view;
    s.ButtonsVisible = true;

    s.ApplyVisible = false;
    s.CancelVisible = true;
    s.CanSucceed = CanSucceed;
    ;
    s.Closed = () =>
    {
      ts.SetResult(s);
    };
    s.Show();
    return ts.Task;

  }

  public string OkContent
  {
    get { return _okContent; }
    set { Set(ref _okContent, value); }
  }

  public string CancelContent
  {
    get { return _cancelContent; }
    set { Set(ref _cancelContent, value); }
  }


  public static DialogViewModel ShowViewConfirm(FrameworkElement view, ILocator loc,
 Action<bool?> callback = null, ContentControl owner = null)
  {

    var w = loc.Current.GetMainWindow();
    if (w != null && w.IsLoaded)
    {
      owner = owner ?? w;
    }
    // The constructor falls back to the main window when owner is null, but the next line
    // overwrites that.
    var s = new DialogViewModel(null, loc, owner);
    // If no owner was passed and the main window is missing or not loaded, _owner ends up null and
    // Show sets no Owner.
    s._owner = owner;
    s.view = view;
    s.ButtonsVisible = true;

    s.ApplyVisible = false;
    s.CancelVisible = true;
    SetYesNo(s);
    // Closed fires however the window closes, so callback always runs: with true after Ok, false
    // after Cancel or any other close.
    s.Closed += (() =>
    {
      callback?.Invoke(s.DialogResult);
    }
    );

    s.Show();
    return s;
  }

  private static void SetYesNo(DialogViewModel d)
  {
    d.OkContent = "Yes";
    d.CancelContent = "No";
  }

  private static void SetOkCancel(DialogViewModel d)
  {
    d.OkContent = "OK";
    d.CancelContent = "Cancel";
  }

  public static DialogViewModel ShowViewOk(FrameworkElement view, ILocator loc,
    Action okCallback = null, ContentControl owner = null)
  {
    var s = new DialogViewModel(null, loc, owner);
    s.view = view;
    s.ButtonsVisible = true;

    s.ApplyVisible = false;
    s.CancelVisible = false;
    if (okCallback != null)
    {
      s.Success += okCallback;
    }
    s.Show();
    return s;
  }

  /// <summary>
  /// preShow configures the new instance before the window opens; it is invoked directly, so it
  /// must not be null.
  /// </summary>
  public static DialogViewModel Show<T>(Action<T> preShow, Action<T> okCallback, ILocator loc, ContentControl owner = null) where T : new()
  {
    var vm = new T();
    preShow(vm);
    return Show(vm, okCallback, loc, owner: owner);
  }

  /// <summary>
  /// The caller's vm is both the dialog content and the argument passed to each callback. Apply is
  /// shown only when applyCallBack is given, and Cancel keeps its default visibility.
  /// </summary>
  public static DialogViewModel Show<T>(T vm, Action<T> okCallback, ILocator loc, Action<T> applyCallBack = null, ContentControl owner = null)
  {
    var s = new DialogViewModel(vm, loc, owner);
    SetOkCancel(s);
    s.Success += () => { okCallback?.Invoke(vm); };
    if (applyCallBack == null)
    {
      s.ApplyVisible = false;
    }
    else
    {
      s.Apply += () =>
      {
        applyCallBack?.Invoke(vm);
      };
    }

    s.Show();
    return s;
  }


  /// <summary>
  /// Shows OK and Cancel with Apply hidden; okCallback receives vm after a successful Ok.
  /// </summary>
  public static DialogViewModel ShowOk<T>(T vm, Action<T> okCallback, ILocator loc, ContentControl owner = null)
  {

    var s = new DialogViewModel(vm, loc, owner)
    {
      CancelVisible = true,
      ApplyVisible = false
    };

    SetOkCancel(s);
    s.Success += (() => { okCallback?.Invoke(vm); });
    s.Show();
    return s;
  }

  /// <summary>
  /// Ok raises Success, which sets true, before InternalClose raises Closed, so the later
  /// TrySetResult(false) does nothing. Cancel or any other close reaches Closed first and completes
  /// the task with false. Because Show blocks in ShowDialog, the task already has its result when
  /// returned.
  /// </summary>
  public static Task<bool> ShowAsync<T>(T vm, ILocator loc, ContentControl owner = null)
  {

    var s = new DialogViewModel(vm, loc, owner);
    SetOkCancel(s);
    s.ButtonsVisible = true;

    s.ApplyVisible = false;
    s.CancelVisible = true;
    var stask = new TaskCompletionSource<bool>();
    s.Closed += () =>
    {
      // TrySetResult rather than SetResult, because the task may already hold true from Success.
      stask.TrySetResult(false);
    };
    s.Success += () =>
    {
      stask.SetResult(true);
    };
    s.Show();
    Task.Yield();
    return stask.Task;
  }

  /// <summary>
  /// Same completion logic as the overload above, with the caller choosing whether Cancel and Apply
  /// show.
  /// </summary>
  public static Task<bool> ShowAsync<T>(T vm, bool showCancel, bool showApply, ILocator loc, ContentControl owner = null)
  {

    var s = new DialogViewModel(vm, loc, owner);
    SetOkCancel(s);
    s.ButtonsVisible = true;

    s.ApplyVisible = showApply;
    s.CancelVisible = showCancel;
    var stask = new TaskCompletionSource<bool>();
    s.Success += () =>
    {
      stask.SetResult(true);
    };
    s.Closed += () =>
    {
      stask.TrySetResult(false);
    };

    s.Show();
    Task.Yield();
    return stask.Task;
  }

  /// <summary>
  /// buttonsVisible false hides the button row; Ok and Cancel remain callable as methods.
  /// </summary>
  public static DialogViewModel Show<T>(T vm, Action<T> okCallback, bool buttonsVisible, ILocator loc, ContentControl owner = null)
  {

    var s = new DialogViewModel(vm, loc, owner)
    {
      ButtonsVisible = buttonsVisible
    };

    SetOkCancel(s);
    s.Success += () => { okCallback?.Invoke(vm); };
    s.Show();
    return s;
  }

  /// <summary>
  /// Builds the dialog without opening it, so the caller must call Show or ShowInWindow. No labels
  /// are set, so they stay at the field defaults Ok and Cancel.
  /// </summary>
  public static DialogViewModel Create<T>(T vm, Action<T> okCallback, bool buttonsVisible, ILocator loc, ContentControl owner = null)
  {
    var s = new DialogViewModel(vm, loc, owner)
    {
      ButtonsVisible = buttonsVisible
    };

    s.Success += () => { okCallback?.Invoke(vm); };
    return s;
  }

  /// <summary>
  /// Sets no labels, so they keep their field defaults, and a null okCallback subscribes nothing.
  /// ShowOkCancel calls this with Cancel shown and Apply hidden.
  /// </summary>
  public static DialogViewModel Show<T>(T vm, Action<T> okCallback, bool showCancel, ILocator loc, bool showApply = true, ContentControl owner = null, Func<bool> canSucceed = null)
  {

    var s = new DialogViewModel(vm, loc, owner);
    s.CancelVisible = showCancel;
    s.ApplyVisible = showApply;
    s.CanSucceed = canSucceed;
    if (okCallback != null)
    {
      s.Success += (() => { okCallback?.Invoke(vm); });
    }
    s.Show();
    return s;
  }
  public static DialogViewModel ShowOkCancel<T>(T vm, Action<T> okCallback, ILocator loc, ContentControl owner = null)
  {
    return Show(vm, okCallback, true, loc, false, owner);
  }
  /// <summary>
  /// okCallback is awaited only when the dialog ended through Ok; a cancelled dialog completes
  /// without calling it.
  /// </summary>
  public static async Task ShowOkCancelAsync<T>(T vm, Func<T, Task> okCallback, ILocator loc, ContentControl owner = null)
  {
    if (await ShowAsync(vm, true, false, loc, owner))
    {
      await okCallback(vm);
    }
  }
  /// <summary>
  /// Raised from the themed window's Deactivated event in Show; ShowInWindow does not raise it.
  /// </summary>
  public event Action Deativated;
  /// <summary>
  /// Raised when either window closes, whatever the cause.
  /// </summary>
  public event Action Closed;
  /// <summary>
  /// Does not consult CanSucceed: it always sets DialogResult false, raises Canceled and closes.
  /// </summary>
  public void Cancel()
  {
    DialogResult = false;
    OnCancel();
    InternalClose();


  }

  /// <summary>
  /// Closes whichever window was opened; a window field that was never opened is null and skipped.
  /// </summary>
  private void InternalClose()
  {
    rw?.Close();
    hostWindow?.Close();
  }

  /// <summary>
  /// When CanSucceed returns false, DialogResult, events and the window are all left as they are.
  /// </summary>
  public void Ok()
  {
    if (OnCanSuceed())
    {
      DialogResult = true;
      OnSuccess();
      InternalClose();
    }
  }



  /// <summary>
  /// Raises Apply without closing or touching DialogResult, so it can run any number of times while
  /// the dialog is open.
  /// </summary>
  public void OnApply()
  {
    Apply?.Invoke();
  }

  /// <summary>
  /// Blocks in ShowDialog until the window closes, so every static helper that calls this returns
  /// only afterwards. Handlers and the view are set up before the window opens. Owner is set only
  /// when _owner is a Window.
  /// </summary>
  public void Show()
  {
    rw = new DevExpress.Xpf.Core.ThemedWindow();
    rw.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
    rw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
    rw.Deactivated += (object s, EventArgs e) =>
    {
      Deativated?.Invoke();
    };;
    var v = PrepareView();
    rw.Closed += (object s, EventArgs e) =>
    {
      Closed?.Invoke();
    };
    rw.Content = v;
    //Parent Window
    if (_owner is Window parentWindow)
    {
      rw.Owner = parentWindow;
    }
    rw.Title = viewmodel?.GetHeader() ?? string.Empty;
    rw.ShowDialog();
  }


  /// <summary>
  /// Opens the same DialogView in a plain resizable 480 by 560 window, centred on screen, kept on
  /// top and given no owner. Like Show, it blocks until the window closes.
  /// </summary>
  public void ShowInWindow()
  {
    var v = PrepareView();
    hostWindow = new System.Windows.Window
    {
      Content = v,// Use same view/viewmodel as the Popup
      Title = viewmodel?.GetHeader() ?? string.Empty,
      WindowStyle = WindowStyle.SingleBorderWindow,
      Width = 480,
      Height = 560,
      SizeToContent = SizeToContent.Manual,
      WindowStartupLocation = WindowStartupLocation.CenterScreen,
      ResizeMode = ResizeMode.CanResize,
      ShowInTaskbar = true,
      ShowActivated = true,
      Topmost = true,
      Background = Brushes.White
    };

    hostWindow.Closed += (_, _) =>
    {
      Closed?.Invoke();
    };

    // Activate as soon as the content is rendered
    hostWindow.ContentRendered += (_, _) =>
    {
      hostWindow.Activate();
    };

    hostWindow.ShowDialog();  // ShowDialog for modal behavior
  }


  /// <summary>
  /// The located view is cast to DialogView; if the cast gives null, a supplied element is not
  /// placed. With no element, the view model goes into DialogContent instead.
  /// </summary>
  private DialogView PrepareView()
  {
    var dv = BootStrapper.LocateAndBindView(this, Locator) as DialogView;

    if (view == null)
    {
      //default;
      DialogContent = viewmodel;
    }
    else if (view is DependencyObject dob && dv != null)
    {
      dv.DialogContent.Content = dob;
    }


    return dv;
  }

  private static void DoNothing<T>(T vm) where T : new()
  { }





  private void OnSuccess()
  {
    Success?.Invoke();

  }

  /// <summary>
  /// A null CanSucceed counts as success.
  /// </summary>
  private bool OnCanSuceed()
  {
    return CanSucceed?.Invoke() ?? true;
  }

  private void OnCancel()
  {
    Canceled?.Invoke();
  }

  private string _okContent = "Ok";
  private string _cancelContent = "Cancel";

}

/// <summary>
/// Searches cover only the elements below the start element, not the start element itself. Children
/// are visited in index order, each checked before its own descendants, and the first match wins.
/// For Root with children A (holding Grid1) then Grid2, GetGrid returns Grid1.
/// </summary>
public static class GridFinderExtensions
{
  private static GridControl GetGrid(DependencyObject d)
  {
    var children = VisualTreeHelper.GetChildrenCount(d);
    for (int i = 0; i < children; i++)
    {
      var ent = VisualTreeHelper.GetChild(d, i);
      var grid = ent as GridControl;
      if (grid != null)
        return grid;

      grid = GetGrid(ent);
      if (grid != null)
        return grid;
    }
    return null;
  }

  private static EditView GetEditView(DependencyObject d)
  {
    var children = VisualTreeHelper.GetChildrenCount(d);
    for (int i = 0; i < children; i++)
    {
      var ent = VisualTreeHelper.GetChild(d, i);
      var editView = ent as EditView;
      if (editView != null)
        return editView;

      editView = GetEditView(ent);
      if (editView != null)
        return editView;
    }
    return null;
  }

  /// <summary>
  /// The same search as GetGrid, for any FrameworkElement type T; null when none is found.
  /// </summary>
  private static T GetItemsControl<T>(DependencyObject d) where T : FrameworkElement
  {
    var children = VisualTreeHelper.GetChildrenCount(d);
    for (int i = 0; i < children; i++)
    {
      var ent = VisualTreeHelper.GetChild(d, i);
      var tv = ent as T;
      if (tv != null)
        return tv;

      tv = GetItemsControl<T>(ent);
      if (tv != null)
        return tv;
    }
    return default;
  }

  /// <summary>
  /// Collects every grid in depth-first order, including grids nested inside other grids; the list
  /// is empty when there are none.
  /// </summary>
  private static List<GridControl> GetGrids(this DependencyObject d)
  {
    var gridList = new List<GridControl>();
    var children = VisualTreeHelper.GetChildrenCount(d);
    for (int i = 0; i < children; i++)
    {
      var ent = VisualTreeHelper.GetChild(d, i);
      var grid = ent as GridControl;
      if (grid != null)
        gridList.Add(grid);

      var grids = GetGrids(ent);
      gridList.AddRange(grids);
    }
    return gridList;
  }

  /// <summary>
  /// Searches only the first view returned by GetViews; null when the screen has no view or no grid
  /// matches.
  /// </summary>
  public static GridControl GetGrid(this ScreenViewModel s, string gridName = null)
  {
    var d = s.GetViews<DependencyObject>().FirstOrDefault();
    if (d != null)
    {
      return GetGrid(d, gridName);
    }
    return null;
  }

  /// <summary>
  /// A null name goes to the private one-argument overload, which C# prefers because it needs no
  /// default argument, and returns the first grid of any name. With a name, only an exact Name
  /// match counts, and the search continues through grids with other names.
  /// </summary>
  public static GridControl GetGrid(this DependencyObject d, string name = null)
  {
    if (name == null)
    {
      return GetGrid(d);
    }
    var children = VisualTreeHelper.GetChildrenCount(d);
    for (int i = 0; i < children; i++)
    {
      var ent = VisualTreeHelper.GetChild(d, i);
      if (ent is GridControl grid && grid.Name == name)
        return grid;

      grid = GetGrid(ent, name);
      if (grid != null)
        return grid;
    }
    return null;
  }

  public static EditView GetEditView(this DependencyObject d, string name = null)
  {
    if (name == null)
    {

      return GetEditView(d);
    }
    var children = VisualTreeHelper.GetChildrenCount(d);
    for (int i = 0; i < children; i++)
    {
      var ent = VisualTreeHelper.GetChild(d, i);
      if (ent is EditView editView && editView.Name == name)
        return editView;

      editView = GetEditView(ent, name);
      if (editView != null)
        return editView;
    }
    return null;
  }

  public static T GetItemsControl<T>(this DependencyObject d, string name = null) where T : FrameworkElement
  {
    if (name == null)
    {

      return GetItemsControl<T>(d);
    }
    var children = VisualTreeHelper.GetChildrenCount(d);
    for (int i = 0; i < children; i++)
    {
      var ent = VisualTreeHelper.GetChild(d, i);
      if (ent is T tv && tv.Name == name)
        return tv;

      tv = GetItemsControl<T>(ent, name);
      if (tv != null)
        return tv;
    }
    return default;
  }


  /// <summary>
  /// Copies the selection with ToList, keeping only items of type T; an empty sequence when no grid
  /// is found.
  /// </summary>
  public static IEnumerable<T> GetSelectedItems<T>(this DependencyObject d, string name = null)
  {
    var grid = d.GetGrid(name);
    if (grid != null)
    {
      return grid.SelectedItems.OfType<T>().ToList();
    }
    return [];
  }

  public static IEnumerable<T> EditViewSelectedItems<T>(this DependencyObject d, string name = null)
  {
    var editView = d.GetEditView(name);
    if (editView != null)
    {
      return editView.Selection.GetSelectedItems().OfType<T>().ToList();
    }
    return [];
  }


  /// <summary>
  /// A TreeView's selection is read through TreeViewBehaviors; any other K is read through a
  /// dynamic SelectedItems property. Any exception, such as K lacking that property, is swallowed
  /// and an empty sequence returned.
  /// </summary>
  public static IEnumerable<T> GetSelectedItems<T, K>(this DependencyObject d, string name = null) where K : FrameworkElement
  {
    try
    {
      var ic = d.GetItemsControl<K>(name);
      if (ic is System.Windows.Controls.TreeView tv)
      {
        return TreeViewBehaviors.GetSelectedItems(tv).OfType<T>().ToList();
      }
      else if (ic != null)
      {
        dynamic g = (dynamic)ic;
        return ((System.Collections.IEnumerable)g.SelectedItems).OfType<T>().ToList();
      }
    }
    catch
    {
    }

    return [];
  }
  /// <summary>
  /// Concatenates the selections of all grids in tree order: a first grid selecting a, b and a
  /// second selecting c gives a, b, c.
  /// </summary>
  public static IEnumerable<T> GetAllSelectedItems<T>(this DependencyObject d)
  {
    var grids = d.GetGrids();
    if (grids.Any())
    {
      return grids.SelectMany(g => g.SelectedItems.OfType<T>()).ToArray();
    }
    return [];
  }

  /// <summary>
  /// Returns the grid's SelectedItem cast to T; null when it is another type or no grid is found.
  /// </summary>
  public static T GetSelectedItem<T>(this DependencyObject d, string name = null) where T : class
  {
    var t = d.GetGrid(name);
    if (t != null)
    {
      return t.SelectedItem as T;
    }
    return default;
  }

  public static T GetSelectedItem<T>(this ScreenViewModel s, string name = null) where T : class
  {
    var d = s.GetViews<DependencyObject>().FirstOrDefault();
    if (d != null)
    {
      return d.GetSelectedItem<T>(name);
    }
    return default;
  }

  /// <summary>
  /// Without a matching grid, nothing is refreshed.
  /// </summary>
  public static void RebindGrid(this ScreenViewModel s, string gridName = null)
  {
    var grid = s.GetGrid(gridName);
    grid?.RefreshData();
  }

  public static IEnumerable<T> GetSelectedItems<T>(this ScreenViewModel s, string name = null)
  {
    var d = s.GetViews<DependencyObject>().FirstOrDefault();
    if (d != null)
    {
      return d.GetSelectedItems<T>(name);
    }
    return [];
  }

  public static IEnumerable<T> EditViewSelectedItems<T>(this ScreenViewModel s, string name = null)
  {
    var d = s.GetViews<DependencyObject>().FirstOrDefault();
    if (d != null)
    {
      return d.EditViewSelectedItems<T>(name);
    }
    return [];
  }

  public static IEnumerable<T> GetSelectedItems<T, K>(this ScreenViewModel s, string name = null) where K : FrameworkElement
  {
    var d = s.GetViews<DependencyObject>().FirstOrDefault();
    if (d != null)
    {
      return d.GetSelectedItems<T, K>(name);
    }
    return [];
  }

  public static IEnumerable<T> GetAllSelectedItems<T>(this ScreenViewModel s)
  {
    var d = s.GetViews<DependencyObject>().FirstOrDefault();
    if (d != null)
    {
      return d.GetAllSelectedItems<T>();
    }
    return [];
  }

  /// <summary>
  /// Commits any pending edit on the grid before beginning an edit on item; a missing grid is
  /// ignored.
  /// </summary>
  public static void ActivateGrid(this ScreenViewModel s, object item, string gridName = null)
  {
    var grid = s.GetGrid(gridName);
    if (grid != null)
    {
      grid.CommitEdit();
      grid.BeginEdit(item, false);
    }
  }
}
