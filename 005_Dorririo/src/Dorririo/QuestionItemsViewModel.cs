/*
 * Holds a question dialog model that also carries a list of string items. It opens the dialog
 * through DialogViewModel with the question, an optional preset answer and the items, passing the
 * success callback on.
 */
using System.Collections.ObjectModel;
using Cards.Micro;
using Calteto.Repository;

namespace DorriRio;

public class QuestionItemsViewModel(ILocator loc) : QuestionViewModel(loc)
{
    private ObservableCollection<string> items;

    public ObservableCollection<string> Items
    {
        // Creates an empty collection on first read, so reading Items never gives null to
        // bindings.
        get => items ??= [];
        set => Set(ref items, value);
    }

    public static void Ask(string question, Action<QuestionItemsViewModel> success, ObservableCollection<string> items, ILocator loc)
    {
        DialogViewModel.Show(new QuestionItemsViewModel(loc) { Items = items, Question = question }, success, loc!);
    }

    public static void Ask(string question, string answer, Action<QuestionItemsViewModel> success, ObservableCollection<string> items, ILocator loc)
    {
        DialogViewModel.Show(new QuestionItemsViewModel(loc) { Question = question, Answer = answer, Items = items }, success, loc!);
    }
}
