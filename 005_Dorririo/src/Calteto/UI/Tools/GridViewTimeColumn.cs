/*
 * Shows and edits cells as a time of day with a DateTime-masked date editor in the short time
 * format "t". The constructor installs one settings object per column, and a later NullString
 * change updates that same object.
 */
using System;
using System.Windows;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;

namespace Calteto.UI.Tools
{
    public class GridViewTimeColumn : GridColumn
    {
        /// <summary>
        /// MaskUseAsDisplayFormat makes idle cells use the editor's "t" format too.
        /// </summary>
        private readonly DateEditSettings _settings = new DateEditSettings
        {
            MaskType = MaskType.DateTime,
            Mask = "t",
            MaskUseAsDisplayFormat = true
        };

        public static readonly DependencyProperty NullStringProperty = DependencyProperty.Register(
            "NullString",
            typeof(string),
            typeof(GridViewTimeColumn),
            new PropertyMetadata(string.Empty, OnNullStringChanged)
        );

        public GridViewTimeColumn()
        {
            EditSettings = _settings;
        }

        public string NullString
        {
            get => (string)GetValue(NullStringProperty);
            set => SetValue(NullStringProperty, value);
        }

        private static void OnNullStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not GridViewTimeColumn column)
                return;

            var nullString = e.NewValue as string;

            column._settings.NullText = nullString;
            // Null input is allowed only while there is null text to show; setting NullString to
            // null or empty turns it off.
            column._settings.AllowNullInput = !string.IsNullOrEmpty(nullString);
        }
    }
}
