// Stand-in for DevExpress.Xpf.Editors.Settings (DevExpress WPF editors): the editor settings of a grid column,
// which build the cell's editor and the text it shows.
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data.Filtering;

namespace DevExpress.Xpf.Editors.Settings
{
    public abstract class BaseEditSettings : DependencyObject
    {
        /// <summary>
        /// NullText only affects the cell text from GetDisplayText and no editor built here
        /// receives it, unlike DevExpress, where an empty editor also shows NullText.
        /// </summary>
        public string NullText { get; set; }
        public bool AllowNullInput { get; set; } = true;
        public string DisplayFormat { get; set; }

        /// <summary>A new editor set up from these settings.</summary>
        public abstract BaseEdit CreateEditor();

        /// <summary>The text a cell shows for a value.</summary>
        public virtual string GetDisplayText(object value)
        {
            if (value == null)
                return NullText ?? "";
            if (!string.IsNullOrEmpty(DisplayFormat))
                return string.Format(CultureInfo.CurrentCulture, DisplayFormat.Contains('{') ? DisplayFormat : "{0:" + DisplayFormat + "}", value);
            return value.ToString();
        }
    }

    public class TextEditSettings : BaseEditSettings
    {
        public bool AcceptsReturn { get; set; }
        public CharacterCasing CharacterCasing { get; set; }
        public MaskType MaskType { get; set; }
        public string Mask { get; set; }
        public bool MaskUseAsDisplayFormat { get; set; }

        /// <summary>
        /// Only AcceptsReturn and CharacterCasing reach the editor, so Mask and MaskType do not
        /// restrict typing here, unlike DevExpress, where the column's editor applies the mask.
        /// </summary>
        public override BaseEdit CreateEditor() => Apply(new TextEdit());

        protected T Apply<T>(T edit) where T : TextEditBase
        {
            edit.AcceptsReturn = AcceptsReturn;
            edit.CharacterCasing = CharacterCasing;
            return edit;
        }

        public override string GetDisplayText(object value)
        {
            if (value is IFormattable f && MaskUseAsDisplayFormat && !string.IsNullOrEmpty(Mask))
                return f.ToString(Mask, CultureInfo.CurrentCulture);
            return base.GetDisplayText(value);
        }
    }

    public class ButtonEditSettings : TextEditSettings
    {
        public bool? IsTextEditable { get; set; }

        public override BaseEdit CreateEditor() => Apply(new ButtonEdit { IsTextEditable = IsTextEditable });
    }

    public class LookUpEditSettingsBase : ButtonEditSettings
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource),
            typeof(object), typeof(LookUpEditSettingsBase), new PropertyMetadata(null));

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public bool ImmediatePopup { get; set; }
        public bool IncrementalFiltering { get; set; }
        public bool AutoComplete { get; set; }
        public FilterCondition FilterCondition { get; set; } = FilterCondition.StartsWith;
        public bool ValidateOnTextInput { get; set; } = true;

        protected T ApplyLookUp<T>(T edit) where T : LookUpEditBase
        {
            Apply(edit);
            edit.IsTextEditable = IsTextEditable;
            edit.DisplayMember = DisplayMember;
            edit.ValueMember = ValueMember;
            edit.ImmediatePopup = ImmediatePopup;
            edit.IncrementalFiltering = IncrementalFiltering;
            edit.AutoComplete = AutoComplete;
            edit.FilterCondition = FilterCondition;
            edit.ItemsSource = ItemsSource;
            return edit;
        }

        /// <summary>The display member of the item whose value member is the value.</summary>
        public override string GetDisplayText(object value)
        {
            var item = (ItemsSource as IEnumerable)?.Cast<object>().FirstOrDefault(i => Equals(LookUpEditBase.Member(i, ValueMember), value));
            if (item != null)
                return LookUpEditBase.Member(item, DisplayMember)?.ToString() ?? "";
            return base.GetDisplayText(value);
        }
    }

    public class ComboBoxEditSettings : LookUpEditSettingsBase
    {
        public override BaseEdit CreateEditor() => ApplyLookUp(new ComboBoxEdit());
    }

    public class DateEditSettings : TextEditSettings
    {
        public override BaseEdit CreateEditor() => Apply(new DateEdit
        {
            MaskType = MaskType,
            Mask = string.IsNullOrEmpty(Mask) ? "d" : Mask,
            MaskUseAsDisplayFormat = MaskUseAsDisplayFormat,
            StyleSettings = Mask is "t" or "T" ? new DateEditTimePickerStyleSettings() : null
        });

        public override string GetDisplayText(object value) =>
            value is DateTime d ? d.ToString(string.IsNullOrEmpty(Mask) ? "d" : Mask, CultureInfo.CurrentCulture) : base.GetDisplayText(value);
    }

    public class AutoSuggestEditSettings : BaseEditSettings
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource),
            typeof(IEnumerable), typeof(AutoSuggestEditSettings), new PropertyMetadata(null));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public bool ImmediatePopup { get; set; }
        public string DisplayMember { get; set; }
        public string TextMember { get; set; }

        public override BaseEdit CreateEditor() => new AutoSuggestEdit
        {
            ItemsSource = ItemsSource,
            ImmediatePopup = ImmediatePopup,
            DisplayMember = DisplayMember,
            TextMember = TextMember
        };
    }
}
