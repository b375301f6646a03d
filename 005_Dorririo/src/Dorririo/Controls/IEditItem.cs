/*
 * Contract for an item that can be activated as a whole or at one named property.
 */
namespace DorriRio.Controls
{
    public interface IEditItem
    {
        void Activate();

        void Activate(string prop);
    }
}
