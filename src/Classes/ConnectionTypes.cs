/*
 * Lists the kinds of connection a field association can use.
 */
namespace FieldUpdater.Classes
{
    public enum ConnectionTypes
    {
        SharePointLookup,
        Oracle,
        DateDay
    }
}
