/*
 * Dialog content for picking a Teams team and entering a channel name. The constructor builds a
 * TeamsChannelDataContext holding the team list, chosen team and name text, and binds the control
 * to it; ItemsSource and SelectedItem forward to that object. CanSucceed validates on demand and
 * stores the messages in the Errors dependency property for the view to show.
 */
namespace DorriRio.Jobs;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;
using Cards.Graph;
using Calteto.Documents;
using Calteto.UI.Tools;
using System.Collections;
using System.Collections.Generic;

public partial class TeamsChannelCreator : UserControl
{
  public static readonly DependencyProperty ErrorsProperty = DependencyProperty.Register("Errors", typeof(List<string>), typeof(TeamsChannelCreator),new PropertyMetadata(null));


  TeamsGraphService _service;

        TeamsChannelDataContext ctx;
  /// <summary>
  /// Null teams become an empty array and a null name an empty string, so the bindings start from
  /// non-null values.
  /// </summary>
  public TeamsChannelCreator(TeamsGraphService gs, System.Collections.IEnumerable teams = null,object selectedTeam = null, string channelName = null)
  {
    _service = gs;
    ctx = new()
    {
      ItemsSource = teams ?? Array.Empty<object>(),
      SelectedItem = selectedTeam,
      Value = channelName??string.Empty,
    };
    DataContext = ctx;
    // DataContext is set first so bindings resolve against ctx as the XAML loads; the header can
    // only be set afterwards, once nameValue exists.
    InitializeComponent();
    nameValue.Header = "Job Channel Name";
  }

  public IEnumerable ItemsSource
  {
    get => ctx.ItemsSource;
    set => ctx.ItemsSource = value;
  }

  public object SelectedItem
  {
    get => ctx.SelectedItem;
    set => ctx.SelectedItem = value;
  }



  public bool CanSucceed()
  {
    return IsValid();
  }

  public EditControl nameValue => internalnameValue;
  private bool IsValid()
  {
    // The missing-team message goes first, ahead of any channel name messages.
    List<string> errors = TeamsChannelLogic.ValidateChannelName(ctx.Value as string).ToList();
    if(ctx.SelectedItem == null)
      errors.Insert(0, "Must Select Team");
    // A new list is assigned on each call, so the dependency property changes and bound views
    // refresh.
    Errors = errors;
    return Errors.Count == 0;

  }

  public List<string> Errors { get => (List<string>)GetValue(ErrorsProperty); set => SetValue(ErrorsProperty, value); }

}

public class TeamsChannelDataContext : PropertyChangedBase
{
  IEnumerable itemsSource; public IEnumerable ItemsSource { get => itemsSource; set => Set(ref itemsSource, value); }
  object selectedItem; public object SelectedItem { get => selectedItem; set => Set(ref selectedItem, value); }
  /// <summary>
  /// Read back with as string, so a non-string value reaches validation as null.
  /// </summary>
  object _value; public object Value { get => _value; set => Set(ref _value, value); }
  string name; public string Name { get => name; set => Set(ref name, value); }
}
