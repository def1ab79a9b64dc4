/*
 * Holds a fixed set of interface colors; all four are read-only after construction, and the text
 * box background always copies the background color.
 */
using System.Drawing;

namespace Power_Cast
{
    public class Theme
    {
        public Color BackgroundColor { get; }
        public Color TextColor { get; }
        public Color ButtonColor { get; }
        public Color TextBoxBack { get; }

        /// <summary>
        /// Only three colors are passed in, because the fourth is derived.
        /// </summary>
        public Theme(Color background, Color text, Color button)
        {
            BackgroundColor = background;
            TextColor = text;
            ButtonColor = button;
            TextBoxBack = background; // Set equal to BackgroundColor
        }
    }
}
