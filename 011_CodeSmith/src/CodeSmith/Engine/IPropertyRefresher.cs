/*
 * Declares one method that takes a PropertyRefresherContext and returns an object.
 */
namespace CodeSmith.Engine
{
    public interface IPropertyRefresher
    {
        object Refresh(PropertyRefresherContext context);
    }
}
