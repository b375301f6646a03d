/*
 * Callback signature for handlers that receive a ParentInfo.
 */
using Calteto.Repository;

namespace Cards.Documents
{
    public delegate void ParentInfoChanged(ParentInfo info);
}
