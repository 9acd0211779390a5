/*
 * Holds a button's kind, its content text and an IsClean flag.
 */
using Plugin.App.Enums;

namespace Plugin.App.Models
{
    public class ButtonData
    {
        public ButtonType Type { get; set; }

        public string Content { get; set; }

        public bool IsClean { get; set; }
    }
}
