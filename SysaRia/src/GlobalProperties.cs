/*
 * Holds one shared colour used to draw warning text.
 */
using System.Drawing;


namespace SysaRia
{
    public static class GlobalProperties
    {
        public static Color WarningTextColor = Color.SaddleBrown;
    }
}
