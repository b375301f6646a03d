/*
 * Declares list types over enumerations, each subclassing EnumList or AutoEnumList with its own
 * enum, plus a helper that turns an enum value into display text and a parameter holder carrying
 * one date.
 */
using Calteto.Tools;

namespace Cards.Documents;

public class WIPParameters {
    public DateTime Date { get; set; }
}

public class AssemblyStatusList:EnumList<AssemblyStatus> { }

public class BreakTypeList:EnumList<BreakType> { } 

public class HoursTypeList:EnumList<HoursType> { }

public class ClockActionList:EnumList<ClockAction> { }

public class CommunicationTypeList:EnumList<communicationType> { }

public class CostDesigList:EnumList<costdesig> { }

public class AutoList:AutoEnumList<AUTO> { }

public class DescritionGetter {
    /// <summary>
    /// Looks up the enum member named by the value's ToString and returns its first
    /// DescriptionAttribute text, or else the name itself; a combined flags value or an undefined
    /// number finds no member and falls back to ToString.
    /// </summary>
    public static string GetDescription(Enum en){
            var memberInfo = en.GetType().GetMember(en.ToString());
            if (memberInfo != null && memberInfo.Length >0){
                var attrs = memberInfo[0].GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                if(attrs != null && attrs.Length> 0)
                    return ((System.ComponentModel.DescriptionAttribute)attrs[0]).Description;
            }
            return en.ToString();
        }
}

public class TakeoffStatusList:AutoEnumList<TakeoffStatus> { }

public class DrawingStatusList:AutoEnumList<DrawingStatus> { }

public class NestableList:EnumList<Nestable> { }

public class PartStatusList:EnumList<PartStatus> { }

public class WeightDesigList:EnumList<weightdesig> { }
