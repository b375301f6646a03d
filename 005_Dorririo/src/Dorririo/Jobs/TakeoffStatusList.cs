/*
 * Names EnumList over TakeoffStatus as its own non-generic type.
 */
using Cards.Documents;
using Calteto.Tools;

namespace DorriRio.Jobs;

public class TakeoffStatusList : EnumList<TakeoffStatus>;
