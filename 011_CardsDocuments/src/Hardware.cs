/*
 * Document keeping a list of authorized hardware entries, which starts empty for each new
 * instance.
 */
using System.Collections.Generic;

namespace Cards.Documents
{
    public class Hardware : TDocument
    {
        public Hardware()
        {
            AuthorizedHardware = new List<string>();
        }
        public List<string> AuthorizedHardware { get; set; }
    }
}
