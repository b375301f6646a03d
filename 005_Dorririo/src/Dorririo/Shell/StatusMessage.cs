/*
 * Wraps one status content item in a settable Content property.
 */
using Cards.Services;

namespace DorriRio.Shell
{
    public class StatusMessage 
    {
        public IStatusContent Content { get; set; }
    }
}
