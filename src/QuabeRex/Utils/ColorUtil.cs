using UnityEngine;

namespace QuabeRex.Utils {
    /// <summary>
    /// 颜色转换 
    /// </summary>
    public class ColorUtil {
        public ColorUtil () {

        }

        /// <summary>
        /// 传入 数值形式的Color ， 返回Color形式的颜色
        /// </summary>
        /// <returns>The to color.</returns>
        /// <param name="hexVal">Hex value.</param>
        public static Color HexToColor(int hexVal) {
            byte r = (byte)((hexVal >> 16) & 0xFF);
            byte g = (byte)((hexVal >> 8) & 0xFF);
            byte b = (byte)((hexVal) & 0xFF);
            
            return new Color32(r, g, b, 255);
        }
    }
}
