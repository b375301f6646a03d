/*
 * A list of SOVStatus values whose behaviour comes wholly from AutoEnumList.
 */
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

public class SOVStatusList : AutoEnumList<SOVStatus>
{
    public SOVStatusList()
    {
    }
}
