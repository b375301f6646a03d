/*
 * Backs a question dialog: it holds the question text, the typed answer and a focus flag. Its
 * static Ask methods build one and hand it, with a success callback, to DialogViewModel.
 * Afterwards callers read Answer as text, or convert it to a type through GetAnswer or
 * TryGetAnswer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using Calteto.Repository;
using Cards.Micro;

namespace DorriRio;

public class QuestionViewModel(ILocator loc) : ScreenViewModel(loc)
{
   private string _answer = string.Empty;
   private bool _isanswerFocused = false;
   private string _question = string.Empty;

   public string Answer
   {
      get => _answer; set
      {
         _answer = value;
         // Raises the change notice on every assignment, even when the value is unchanged.
         RaisePropertyChanged(nameof(Answer));       }

   }

   public bool IsAnswerFocused
   {
      get => _isanswerFocused;
      set => Set(ref _isanswerFocused, value);
   }

   public string Question
   {
      get => _question;
      set => Set(ref _question, value);
   }

   public static void Ask(string question, Action<QuestionViewModel> success,    ILocator loc)
   {
      DialogViewModel.Show(new QuestionViewModel(loc) { Question = question }, success, loc!);
   }

   public static void Ask(string question, string answer, Action<QuestionViewModel> success, ILocator loc)
   {
      DialogViewModel.Show(new QuestionViewModel(loc) { Question = question, Answer = answer }, success, loc!);
   }

   public T? GetAnswer<T>()
   {
      // Uses the type's registered converter, so for int an Answer of "42" gives 42; exceptions
      // from ConvertFromString pass to the caller.
      var converter = TypeDescriptor.GetConverter(typeof(T));
      if (converter != null)
         return (T?)converter.ConvertFromString(Answer);

        return default(T?);


   }

   public bool TryGetAnswer<T>(out T? value, IValueConverter converter)
   {
      if (converter != null)
      {
         try
         {
            // On success returns true with the converted value; any exception shows an alert and
            // falls through to default and false.
            value = (T?)converter?.ConvertBack(Answer, typeof(T), null, null);
            return true;

         }
         catch 
         {
            Shell.DialogService.Alert("Error converting to date");

         }
      }

      value = default;

      return false;

   }

}
