/*
 * Pairs a computer with a version string, a user id and name, and a last-updated time, and every
 * setter goes through the base class's Set helper.
 */
using System;
using Calteto.Documents;

namespace Cards.Documents
{
    [CardsAuth("Administrator")]
    public class ComputerVersion : TDocument
    {
        private string version;
        private string computer;
        private string userId1;
        private string userName1;
        private DateTime lastUpdated;
        public string Version { get => version; set => Set(ref version, value); }
        public string Computer { get => computer; set => Set(ref computer, value); }
        /// <summary>
        /// The public names userId and userName are lower-case and are backed by userId1 and
        /// userName1.
        /// </summary>
        public string userId { get => userId1; set => Set(ref userId1, value); }
        public string userName { get => userName1; set => Set(ref userName1, value); }
        public DateTime LastUpdated { get => lastUpdated; set => Set(ref lastUpdated, value); }
    }
}
