/*
 * A grid column whose cells edit through text edit settings, exposing line-break entry and
 * upper-case forcing as plain bool properties that read and write those settings.
 */
namespace DorriRio.Controls;

using System.Windows.Controls;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;

public class GridViewTextBoxColumn : GridColumn {
    public GridViewTextBoxColumn() {
        this.EditSettings = new TextEditSettings();
    }

    public bool AcceptsReturn {
        get {
            return this.EditSettings is TextEditSettings editSettings && editSettings.AcceptsReturn;
        }
        set {
            // If EditSettings was replaced by another settings type, the getter returns false and
            // the setter does nothing.
            if (this.EditSettings is TextEditSettings editSettings) {
                editSettings.AcceptsReturn = value;
            }
        }
    }

    public bool UpperCase {
        get {
            return this.EditSettings is TextEditSettings editSettings && editSettings.CharacterCasing == CharacterCasing.Upper;
        }
        set {
            if (this.EditSettings is TextEditSettings editSettings) {
                // Setting false picks Normal, so a Lower casing also reads as false.
                editSettings.CharacterCasing = value ? CharacterCasing.Upper : CharacterCasing.Normal;
            }
        }
    }
}
