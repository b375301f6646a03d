using Cards.Services;
using Calteto.Repository;

namespace Cards.Documents;

public partial class MTypeMSizeCache
{
}
