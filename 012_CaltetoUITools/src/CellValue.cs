/*
 * Wraps one list cell's value as an edit control's data context; setting Value writes it back
 * through the owning item's CommitValue, then raises PropertyChanged. Member and Context read
 * through to the item.
 */
using System;
using System.ComponentModel;

namespace Calteto.UI.Tools
    {
    public class CellValue : INotifyPropertyChanged
        {
        private Object _value;
        private Action<CellValue> _commitValue;
        private EditableListBoxItem _item;

        /// <summary>
        /// item must not be null, since its CommitValue delegate is taken here.
        /// </summary>
        public CellValue(Object value, EditableListBoxItem item)
            {
            _value = value;
            _commitValue = item.CommitValue;
            _item = item;
            }

        public Object Value
            {
            get
                {
                return _value;
                }
            set
                {
                // Comparison is by reference, so an equal boxed number still counts as a change.
                if (value != _value)
                    {
                    this._value = value;

                    // Committing before PropertyChanged means listeners see the source already
                    // updated.
                    if (this._commitValue != null)
                        this._commitValue(this);

                    if (this.PropertyChanged != null)
                        this.PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                    }
                }
            }

        public object Member
            {
            get
                {
                return _item.ListItem();
                }
            }

        public object Context
            {
            get
                {
                return _item.GetContext();
                }
            }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        }
    }
