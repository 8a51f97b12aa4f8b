using System.Collections.Generic;
using System.Windows.Media;

namespace CircuitTools
{
    /// <summary>
    /// A lap colour and whether it is currently used by a displayed lap.
    /// </summary>
    public class ColourInUse : IEqualityComparer<ColourInUse>
    {
        public Brush Colour;

        public bool InUse;

        /// <summary>
        /// Two entries are equal when their colours are close.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(ColourInUse x, ColourInUse y)
        {
            // The brush's string form is parsed back into a Color, so both entries need brushes
            // that print as a colour, such as SolidColorBrush.
            Color color1 = (Color)ColorConverter.ConvertFromString(x.Colour.ToString());
            Color color2 = (Color)ColorConverter.ConvertFromString(y.Colour.ToString());

            if (Color.AreClose(color1, color2))
            {
                return true;
            }
            return false;
        }

        public int GetHashCode(ColourInUse obj)
        {
            // Hash-based collections call this, so the comparer only works where just Equals is
            // used.
            throw new System.NotSupportedException();
        }

        public ColourInUse(string colourCode)
        {
            this.Colour = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colourCode));
        }

        public ColourInUse(Brush colour)
        {
            this.Colour = colour;
        }
    }
}
