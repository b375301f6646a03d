/*
 * Builds hierarchical ids as '~'-separated segments. Each new id appends a random 8-character
 * segment to its parent. The parent is everything before the last '~', and the level is the number
 * of segments: "a~b~c" has parent "a~b" and level 3, while a single segment has parent "" and
 * level 1.
 */
using System;
using Calteto.Tools;

namespace Calteto.Repository
{
    /// <summary>
    /// Easy hierarhical id generation, segments separated by '~'.
    /// </summary>
    public class HierarchyIdService
    {
        GenerationOptions ops;
        public HierarchyIdService()
        {
            ops = new GenerationOptions(useNumbers: true, useSpecialCharacters: false, length: 8);
        }
        public string CreateHierarchyId(string startid = null)
        {
            var id = ShortId.Generate(ops);
            if (startid.IsEmpty())
                return id;
            return $"{startid}~{id}";
        }
        public string GetParentHierarchyId(string hid)
        {
            if (hid.IsEmpty())
                return string.Empty;
            var i = hid.LastIndexOf('~');
            if (i == -1)
                return string.Empty;
            return hid.Substring(0, i);
        }
        public int GetHierarchyLevel(string hid)
        {
            if (hid.IsEmpty())
                return 0;
            if (hid.LastIndexOf('~') == -1)
                return 1;
            return hid.Split('~').Length;
        }
    }
}
