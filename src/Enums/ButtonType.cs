/*
 * Names three button kinds that ButtonData.Type can hold, with explicit values zero to two.
 */
namespace Plugin.App.Enums
{
    public enum ButtonType
    {
        Num = 0,
        Separation = 1,
        Clear = 2
    }
}
