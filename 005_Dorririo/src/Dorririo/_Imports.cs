/*
 * Declares an empty class whose protected Execute method does nothing.
 */
namespace DorriRio {
    public class _Imports {
        protected void Execute() {
        }
    }
}
