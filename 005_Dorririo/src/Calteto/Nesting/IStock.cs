using System.Collections.Generic;

namespace Calteto.Nesting
{
    /// <summary>
    /// A piece of stock that parts are nested on.
    /// </summary>
    public interface IStock
    {
        bool Reserved { get; }

        void ClearReserve();

        StockReserve Reserve();

        int PartCount { get; }
        /// <summary>
        /// Width lost at each cut between parts.
        /// </summary>
        int kerf { get; set; }  // Cut kerf (Blade Width)
        int length { get; set; } // Usable Overall Length
        List<int> Parts { get; }

        /// <summary>
        /// Remnant is what is left of length after the parts and their kerfs.
        /// </summary>
        int PartsTotalLength { get; }

        int Remnant { get; }
        bool Nested { get; }
    }
}
