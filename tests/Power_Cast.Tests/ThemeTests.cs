/*
 * Checks that a Theme returns the three colours it was built with and that its text-box background
 * equals the background colour.
 */
using System.Drawing;
using Xunit;

namespace Power_Cast.Tests
{
    public class ThemeTests
    {
        [Fact]
        public void GivesBackItsColoursWithTheTextBoxTakingTheBackground()
        {
            var theme = new Theme(Color.Black, Color.White, Color.Red);

            Assert.Equal(Color.Black, theme.BackgroundColor);
            Assert.Equal(Color.White, theme.TextColor);
            Assert.Equal(Color.Red, theme.ButtonColor);
            Assert.Equal(Color.Black, theme.TextBoxBack);
        }
    }
}
