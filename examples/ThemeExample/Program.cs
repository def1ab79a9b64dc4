/*
 * Builds a dark theme from three colours and prints each colour the theme gives back, including a
 * text-box background it supplies beyond the three.
 */
using System;
using System.Drawing;
using Power_Cast;

namespace ThemeExample
{
    internal class Program
    {
        static void Main()
        {
            var theme = new Theme(Color.FromArgb(30, 30, 30), Color.WhiteSmoke, Color.SteelBlue);
            Console.WriteLine("Background: " + theme.BackgroundColor);
            Console.WriteLine("Text:       " + theme.TextColor);
            Console.WriteLine("Button:     " + theme.ButtonColor);
            Console.WriteLine("Text box:   " + theme.TextBoxBack);
        }
    }
}
