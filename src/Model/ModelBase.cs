/*
 * Base for observable models that take colors from strings. It parses hex or named colors, and it
 * picks black or white text, or a _white or _black image variant, by how dark a background is.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Platform;

namespace norvinia.Model
{
    public class ModelBase : ObservableObject
    {
        protected Color _toColor(string strColor)
        {
            // Blank or null input yields white rather than failing to parse.
            if (string.IsNullOrWhiteSpace(strColor))
            {
                return Colors.White;
            }

            var firstChar = strColor.Substring(0,1);

            if (firstChar == "#")
            {
                return Color.FromRgba(strColor);
            }
            // Input without a leading '#', such as a color name, goes to Color.Parse.
            return Color.Parse(strColor);
        }

        protected Color DynamicTextColor(Color color)
        {
            return color.IsDarkForTheEye() ? Colors.White : Colors.Black;
        }


        protected string chooseResource(string resourceID, Color color)
        {
            return color.IsDarkForTheEye() ? $"{resourceID}_white.png" : $"{resourceID}_black.png";
        }

    }
}
