/*
 * Writes a Unity console message wrapped in rich-text color tags, optionally bold, with an
 * optional bracketed tag and tab prefix.
 */
using UnityEngine;

public static class DebugEx {
    public static void Log(string tag, string log, Color color = new Color(), bool isBold = false) {
        // Alpha is ignored and each channel is truncated, so (1, 0.5, 0) gives FF7F00 and the
        // default Color() gives 000000.
        string hexColor = string.Format("{0:X2}{1:X2}{2:X2}",
            (int)(color.r * 255),
            (int)(color.g * 255),
            (int)(color.b * 255));

        if (!string.IsNullOrEmpty(tag)) {
            tag = "[" + tag + "]" + "\t";
        }
        string retLog = string.Format("<color=#{0}>{1}{2}</color>", hexColor, tag, log);
        if (isBold) {
            retLog = "<b>" + retLog + "</b>";
        }
        Debug.Log(retLog);
    }
}
