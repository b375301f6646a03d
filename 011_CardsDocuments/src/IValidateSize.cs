/*
 * A size that raises change and error notifications, with methods to set the grade, update from an
 * msize, and add or clear errors.
 */
using System.ComponentModel;
namespace Cards.Documents
{
    public interface IValidateSize : ISize, INotifyPropertyChanged, INotifyDataErrorInfo
    {
        void SetGrade(string defaultGrade);
        void UpdateWeightSfCost(msize a);
        void AddTypeError();
        void AddSizeError();
        void ClearErrors();
        void AddGradeError();
    }
}
