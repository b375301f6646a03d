/*
 * Holds the hub event name string "rejoinGroups" under RejoinGroups.
 */
using DynamicData;
using Calteto.Repository;
using Calteto.Tools;
namespace Cards.Documents
{
    public static class SignalRHubEvents
    {
        public const string RejoinGroups = "rejoinGroups";
    }
}
