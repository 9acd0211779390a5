/*
 * Tells the order side whether an OrderExternalData message adds its data to an order or removes
 * it.
 */
namespace Plugin.App.Enums
{
    public enum ExternalDataOperation
    {
        Add = 0,
        Remove = 1
    }
}
