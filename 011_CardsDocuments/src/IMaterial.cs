/*
 * Declares the contract for a material line: cost, weight, square-feet and labor-hour values,
 * along with size, length, quantity and FOB members it inherits, plus setters for size, type,
 * grade, cost and quantity. SetQuan is asynchronous and needs a locator.
 */
using System.Text.Json.Serialization;
using Cards.Documents.Tools;
using Calteto.Repository;

namespace Cards.Documents;

/// <summary>
/// A material line carrying cost, size, weight, and labor fields.
/// </summary>
public interface IMaterial : ISize, ILength, IQuan, IJustFob, IDataErrorActions, IDocumentBase
{
    costdesig costdesig { get; set; }
    decimal costper { get; set; }
    bool manualWeight { get; set; }
    decimal? squarefeet { get; set; }
    decimal totalcost { get; set; }
    decimal weight { get; set; }
    decimal weightPer { get; set; }
    string? mtypeId { get; set; }
    string? msizeId { get; set; }
    decimal fieldhours { get; set; }
    decimal hours { get; set; }
    Nestable Nestable { get; set; }
    bool IsEditable { get; }
    bool CalcCost { get; set; }

    void SetSize(string sizeAlias);
    void SetType(string typeAlias);
    void SetGrade(string grade);
    void SetTotalCost(decimal value);
    void SetCostPer(decimal value);
    Task SetQuan(int q, ILocator loc);
    void SetCostDesig(costdesig desig);

    BusyTasks Processing { get; }
    bool NeedsValidation { get; set; }
    bool IsAncillary { get; set; }
    bool IsFieldLabor { get; set; }
    bool IsShopLabor { get; set; }

    /// <summary>
    /// Computed from the line itself by materialEX and marked JsonIgnore, so it is not written into
    /// serialized documents.
    /// </summary>
    [JsonIgnore]
    public string Description => materialEX.Description(this);
}
