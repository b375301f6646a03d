/*
 * Combines ISOV with the calculation, part, material and grand-total contracts into one interface
 * for parts.
 */
using Cards.Documents;
using System.Security.Cryptography;
using Calteto.Repository;
using System.ComponentModel.DataAnnotations;
using Calteto.Tools;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Immutable;
using System.Net.Http;
using NCalc;
using System.Threading.Tasks.Sources;
namespace Cards.Documents
{
    public interface ISOVPart : ISOV, ICalculation, IBasePart, IMaterial, IGrandTotal
    {
        /// <summary>
        /// The one member added on top of the inherited contracts; the caller passes in the
        /// ILocator.
        /// </summary>
        public void OnquanPerChanged(ILocator loc);
    }
}
