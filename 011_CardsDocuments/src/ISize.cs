/*
 * Adds grade, size and type strings to the length and quantity contracts.
 */
using Calteto.Tools;
namespace Cards.Documents
{
    public interface ISize : ILength, IQuan
    {
        public string grade { get; set; }
        public string size { get; set; }
        public string type { get; set; }
    }


}
