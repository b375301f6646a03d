/*
 * Interface with a static helper that converts an INest into a sovNest.
 */
using Calteto.Repository;
using static Calteto.Repository.ObjectCopier;

namespace Cards.Documents
{
    public interface ISOVNest : ISOV, ICalculation
    {
        public static sovNest CreateCopy(INest nest) => Transform<INest, sovNest>(nest);
    }
}
