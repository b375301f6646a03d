/*
 * Holds one in-memory list of copied job codes; each CopyCodes replaces it and PasteCodes returns
 * that list.
 */
using System.Collections.Generic;
using System.Linq;
using Cards.Documents;

namespace Cards.Services
{
    public class CodeCopyService
    {
        List<jobcode> copiedCodes;

        public void CopyCodes(IEnumerable<jobcode> codes)
        {
            copiedCodes = codes.ToList();
        }
        public IEnumerable<jobcode> PasteCodes()
        {
            return copiedCodes.AsEnumerable();
        }
    }
}
