/*
 * Describes a key plus Shift, Ctrl and Alt flags tied to an action, parsed from text such as
 * "Save=Ctrl+S;Close=Alt+F4". Parse produces a list of these. Equal tests a live key event against
 * one of them. Execute runs the delegate, or else a public parameterless method named by
 * ActionString on a context object. Equality goes through GetHashCode, which packs the key and the
 * flags into one int.
 */
using System.Windows.Input;
using System.Windows;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Calteto.UI.Tools
{
    public class KeyCombinationAction
    {
        public const string SHIFT = "Shift";
        public const string CTRL = "Ctrl";
        public const string ALT = "Alt";

        public Key Key { get; set; }
        public bool Shift { get; set; }
        public bool Ctrl { get; set; }
        public bool Alt { get; set; }
        public string ActionString { get; set; }
        public Action Action { get; set; }

        /// <summary>
        /// Entries are split on ';', each entry on '=' into a name and keys, and the keys on '+'.
        /// Tokens match Shift, Ctrl and Alt case-sensitively, and other tokens are parsed as Key
        /// names. Unknown tokens are skipped, and a later key replaces an earlier one. An entry
        /// with no key part, such as "bad" or "=Ctrl+S", throws on kv[1]. The catch then reports
        /// through ErrorCatcher and returns only the entries parsed before it, so "Save=Ctrl+S;bad"
        /// yields just Save.
        /// </summary>
        public static List<KeyCombinationAction> Parse(string expression)
        {
            var results = new List<KeyCombinationAction>();

            try
            {
                string[] items = expression.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string item in items)
                {
                    var kv = item.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    string[] combinations = kv[1].Split(new char[] { '+' }, StringSplitOptions.RemoveEmptyEntries);
                    var ret = new KeyCombinationAction();
                    ret.ActionString = kv[0].Trim();

                    foreach (var combination in combinations)
                    {
                        var combVal = combination.Trim();
                        if (combVal == SHIFT)
                        {
                            ret.Shift = true;
                        }
                        else if (combVal == CTRL)
                        {
                            ret.Ctrl = true;
                        }
                        else if (combVal == ALT)
                        {
                            ret.Alt = true;
                        }
                        else if (Enum.TryParse(combVal, out Key result))
                            ret.Key = result;
                    }

                    results.Add(ret);
                }
            }
            catch (Exception)
            {
                ErrorCatcher.RaiseError(new Exception("Error parsing KeyCombinationAction " + expression));
            }

            return results;
        }
        /// <summary>
        /// Compares only key and modifiers through the hash; ActionString and Action are ignored. A
        /// string must parse to exactly one entry to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is KeyCombinationAction)
            {
                var kca = (KeyCombinationAction)obj;
                return kca.GetHashCode() == GetHashCode();
            }
            else if (obj is string)
            {
                return Parse((string)obj) is [var parsed] && parsed.GetHashCode() == GetHashCode();
            }
            return false;
        }
        public override int GetHashCode()
        {
            // The flags add 1024, 2048 and 4096 to the key value, so Ctrl+S gives 62 + 2048 =
            // 2110. Combinations stay distinct while the key value is below 1024.
            int ret = (int)Key;
            if (Shift)
                ret += 1024;
            if (Ctrl)
                ret += 2048;
            if (Alt)
                ret += 4096;
            return ret;
        }

        public bool Equal(KeyEventArgs e)
        {
            // A modifier key pressed on its own never matches.
            if (e.Key == Key.LeftAlt || e.Key == Key.LeftCtrl || e.Key == Key.LeftShift || e.Key == Key.RightAlt || e.Key == Key.RightCtrl || e.Key == Key.RightShift)
            {
                return false;
            }

            var test = new KeyCombinationAction()
            {
                Key = e.Key == Key.System ? e.SystemKey : e.Key,
                Shift = KeyboardModifiersEX.IsShiftDown(Keyboard.Modifiers),
                Ctrl = KeyboardModifiersEX.IsControlDown(Keyboard.Modifiers),
                Alt = KeyboardModifiersEX.IsAltDown(Keyboard.Modifiers),
            };
            return test.Equals(this);
        }

        /// <summary>
        /// A set Action delegate wins. Otherwise the public method named by ActionString is looked
        /// up on the context's runtime type and invoked with no arguments. Nothing runs when the
        /// context is null or no such method exists.
        /// </summary>
        public void Execute(object context)
        {
            if (Action != null)
            {
                Action();
            }
            else if (!string.IsNullOrWhiteSpace(ActionString))
            {
                var m = context?.GetType().GetMethod(ActionString);
                if( m != null)
                    m.Invoke(context, null);
            }
        }
    }
}
