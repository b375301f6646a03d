/*
 * Parses shortcut definitions of the form "Action=Key+Key;..." into entries that each pair an
 * action name with a list of keys. Entries compare by key set, so the order of pressed keys does
 * not matter, and Equal lets a caller test pressed keys against an entry. Execute then runs either
 * the assigned delegate or a public parameterless method found by name on a context object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;

namespace Cards.Micro
{
    public class KeyCombinationAction
    {
        /// <summary>
        /// These are the modifier names accepted in expressions. TryParseKey maps each one to its
        /// left-side key, so a combination parsed from them holds only left-side keys.
        /// </summary>
        public const string SHIFT = "Shift";
        public const string CTRL = "Control";
        public const string ALT = "Alt";
        public const string MENU = "Menu";
        public const string WINDOWS = "Windows";

        public string ActionString { get; set; }

        public Action Action { get; set; }

        public IList<Key> Keys { get { return _keys; } set { _keys = value; } }

        IList<Key> _keys = new List<Key>();
        public KeyCombinationAction()
        {
            Keys = new List<Key>();
        }

        public static List<KeyCombinationAction> Parse(string expression)
        {
            var ret = new List<KeyCombinationAction>();
            try
            {
                // For example, "Save=Control+S; Close=Alt+F4" yields two entries: Save with
                // LeftCtrl and S, and Close with LeftAlt and F4. Empty segments between semicolons
                // are skipped.
                var qry = expression.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var q in qry)
                {
                    var filter = q.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    // A part without '=', or with nothing after it, makes filter[1] throw. A null
                    // expression throws as well, and both surface as the wrapped exception below.
                    var keys = filter[1].Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries);
                    var kca = new KeyCombinationAction();
                    kca.ActionString = filter[0].Trim();
                    foreach (var key in keys)
                    {
                        // Unknown key names are dropped silently, so an entry can end up with
                        // fewer keys or none.
                        if (TryParseKey(key.Trim(), out Key k))
                        {
                            kca.Keys.Add(k);
                        }
                    }

                    ret.Add(kca);
                }
            }
            catch (Exception)
            {
                throw new Exception("Error parsing KeyCombinationAction " + expression);
            }

            return ret;
        }

        private static bool TryParseKey(string name, out Key key)
        {
            switch (name)
            {
                case SHIFT: key = Key.LeftShift; return true;
                case CTRL: key = Key.LeftCtrl; return true;
                case ALT:
                case MENU: key = Key.LeftAlt; return true;
                case WINDOWS: key = Key.LWin; return true;
                default: return Enum.TryParse(name, out key);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is KeyCombinationAction kca)
            {
                var kca2 = (KeyCombinationAction)obj;
                // Compares key sets, so order and duplicates of keys do not matter and the
                // action name is ignored.
                return new HashSet<Key>(kca.Keys).SetEquals(Keys);
            }
            else if (obj is string kcastr)
            {
                var kca2 = Parse(kcastr).FirstOrDefault();
                return kca2 != null && new HashSet<Key>(kca2.Keys).SetEquals(Keys);
            }

           return false;
        }

        /// <summary>
        /// Squared key values are combined with bitwise OR, so equal key sets give equal hashes
        /// whatever their order or duplicates.
        /// </summary>
        public override int GetHashCode()
        {
            int mult = 0;
            foreach (Key key in Keys)
            {
                mult = mult | (int)Math.Pow((int)key, 2);
            }

            return mult;
        }

        /// <summary>
        /// Returns true if the key combinations are the same
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public bool Equal(IEnumerable<Key> keys)
        {
            // The keys are wrapped in a temporary entry so the set comparison in Equals applies.
            var otherKey = new KeyCombinationAction();
            otherKey.Keys = keys.ToList();
            return Equals(otherKey);
        }

        public void Execute(object context)
        {
            // A delegate takes precedence, and ActionString is used only when Action is null.
            if (Action != null)
            {
                Action();
            }
            else if (!String.IsNullOrWhiteSpace(ActionString))
            {
                // Only a public method with no parameters is found, and a null context or no match
                // does nothing.
                var meth = context?.GetType().GetRuntimeMethod(ActionString, new Type[] { });
                if (meth != null)
                {
                    meth.Invoke(context, null);
                }
            }
        }
    }
}
