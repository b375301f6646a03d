/*
 * A Nest with a Name that raises change notification when set.
 */
namespace Cards.Documents
{
    public class SandboxNest2 : Nest
    {
        private string _name;

        public string Name { get => _name; set => Set(ref _name , value); }
    }
}
