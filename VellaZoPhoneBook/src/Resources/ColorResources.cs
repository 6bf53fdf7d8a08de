/*
 * Holds the app's fixed colour palette as static read-only values, so every screen draws with the
 * same shades.
 */
using Xamarin.Forms;

namespace VellaZo.PhoneBook.Resources
{
    public static class ColorResources
    {
        public readonly static Color Black = Color.Black;
        public readonly static Color White = Color.White;
        public readonly static Color FCBlue = Color.FromHex ("00457c");
        public readonly static Color FCDarkBlue = Color.FromHex ("001c33");
        public readonly static Color FCLightBlue = Color.FromHex ("0082ed");
        public readonly static Color FCYellow = Color.FromHex ("ffc324");
        public readonly static Color FCDarkGray = Color.FromHex ("818181");
        public readonly static Color FCLightGray = Color.FromHex ("e6e6e6");
        /// <summary>
        /// Eight hex digits are read with alpha first, so this is FCLightGray's shade made partly
        /// transparent.
        /// </summary>
        public readonly static Color FCLightGray60 = Color.FromHex ("96e6e6e6");
    }
}
