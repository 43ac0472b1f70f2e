/*
 * Declares an enum with two values, New and Edit, in order.
 */
namespace FieldUpdater.Classes
{
    public enum PageMode
    {
        New,
        Edit
    }
}
