/*
 * Declares an AutoEnumList of NoteType values with no added members.
 */
using Calteto.Tools;

namespace Cards.Documents
{
    public class NoteTypeList : AutoEnumList<NoteType>
    {
        public NoteTypeList()
        {
        }
    }
}
