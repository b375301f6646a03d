/*
 * Attaches merge group types to a class; it may be applied several times and is inherited.
 */
namespace Cards.Documents;

[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
public sealed class ThreeWayMergeGroupAttribute : Attribute
{
    public ThreeWayMergeGroupAttribute(Type group) => Group = group;
    public Type Group { get; }
}
