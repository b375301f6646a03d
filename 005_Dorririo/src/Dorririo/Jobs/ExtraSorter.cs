/*
 * Orders job extras by comparing their Number values with NaturalComparer; a null x is placed
 * before y, and a null y after x.
 */
using Calteto.Tools;
using Cards.Documents;


namespace DorriRio.Jobs;

public class ExtraSorter : IComparer<jobExtra>
{
    
    NaturalComparer comp = new NaturalComparer();

    public int Compare(jobExtra? x, jobExtra? y)
    {
        if (x == null)
            return -1;
        if(y == null)return 1;
        return comp.Compare(x.Number, y.Number);
    }
}
