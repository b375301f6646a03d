/*
 * Turns a Glue bound to a row into display text for WPF bindings. It asks DescriptionFor with the
 * configured type name, or uses Description when that name is null.
 */
using System.Globalization;
using System.Windows.Data;
using Cards.Documents;
using DorriRio.Jobs;

namespace DorriRio.Tasks
{
    public class GlueDescriptionConverter : IValueConverter
    {
        public string DescriptionTypeName { get; set; } = string.Empty;


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Glue? glue = value as Glue;
            if (glue != null) // called for each row
                if (this.DescriptionTypeName != null)
                {
                    // A null from DescriptionFor becomes an empty string, so the row shows blank
                    // text rather than null.
                    return glue.DescriptionFor(this.DescriptionTypeName) ?? string.Empty;
                }
                else
                {
                    return glue.Description;
                }

            // Values that are not a Glue, including null, also display as empty text.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
