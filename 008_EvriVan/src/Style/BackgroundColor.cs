/*
 * Three named System.Drawing colors for notice backgrounds, held in static fields shared across
 * the program.
 */
using System.Drawing;

namespace EvriVan.Style
{
    /// <summary>
    /// 提示信息背景色
    /// </summary>
    public static class BackgroundColor
    {
        public static Color RedColor = Color.Red;
        public static Color DarkOrangeColor = Color.DarkOrange;
        public static Color DarkGreenColor = Color.DarkGreen;
    }
}
