/*
 * Keeps a process-wide set of employee templates in an observable list and in a dictionary keyed
 * by Id, both created lazily on first access. SetTemplates and SaveTemplate update the two
 * together so they stay in step.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cards.Documents;


namespace Cards.Documents
{
    public static class EmployeeTemplates
    {
        /// <summary>
        /// Replaces the contents of the list and the dictionary with the given templates; null
        /// entries are skipped.
        /// </summary>
        public static void SetTemplates(IEnumerable<employee?>? temps)
        {
            // A null argument leaves the current templates untouched. If two templates share an
            // Id, the later one replaces the earlier in the same list position.
            if (temps != null)
            {
                Templates.Clear();
                TemplatesDictionary.Clear();
                foreach (var t in temps)
                {
                    if (t != null)
                    {
                        t.SaveTemplate();
                    }
                }
            }
        }

        /// <summary>
        /// An Id already in the dictionary is replaced there and swapped into the list at the same
        /// index, so list order is kept, or appended when the list lacks it. A new Id is added to
        /// both. A null Id makes the dictionary throw ArgumentNullException.
        /// </summary>
        public static void SaveTemplate(this employee temp)
        {
            if (EmployeeTemplates.TemplatesDictionary.ContainsKey(temp.Id))
            {
                EmployeeTemplates.TemplatesDictionary[temp.Id] = temp;
                var t = EmployeeTemplates.Templates.Where(e => e.Id == temp.Id).FirstOrDefault();
                if (t != null)
                {
                    // RemoveAt followed by Insert at the same index means list observers see a
                    // removal and then an addition rather than a single replacement.
                    var i = EmployeeTemplates.Templates.IndexOf(t);
                    EmployeeTemplates.Templates.RemoveAt(i);
                    EmployeeTemplates.Templates.Insert(i, temp);
                }
                else
                {
                    EmployeeTemplates.Templates.Add(temp);
                }
            }
            else
            {
                EmployeeTemplates.Templates.Add(temp);
                EmployeeTemplates.TemplatesDictionary.Add(temp.Id, temp);
            }


        }

        public static ObservableCollection<employee> Templates
        {
            get
            {
                if (EmployeeTemplates.templates == null)
                {
                    EmployeeTemplates.templates = new ObservableCollection<employee>();
                }
                return EmployeeTemplates.templates;
            }
        }
        static Dictionary<string, employee> TemplatesDictionary
        {
            get
            {
                if (EmployeeTemplates.emp_templates == null)
                {
                    EmployeeTemplates.emp_templates = new Dictionary<string, employee>();
                }
                return EmployeeTemplates.emp_templates;
            }
        }
        static Dictionary<string, employee>? emp_templates;
        static ObservableCollection<employee>? templates;
    }
}
