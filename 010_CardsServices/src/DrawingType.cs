/*
 * Lists the four drawing kinds a caller can pick between.
 */
namespace Cards.Services
{
    public enum DrawingType
    {
        GA, Multi, Assembly, SinglePart
        
    }
}
