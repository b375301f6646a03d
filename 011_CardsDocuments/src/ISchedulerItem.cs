/*
 * Lets a scheduler entry expose an id and an untyped object category, and change that category.
 */
namespace Cards.Documents
{
    public interface ISchedulerItem
    {
        string Id { get; set; }
        object Category { get; set; }
        public void ChangeCategory(object newCategory);
    }
}
