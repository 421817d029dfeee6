/*
 * Supplies two fixed colors as static properties, each read building a new opaque Color value.
 */
using UnityEngine;

public static class ColorEx {
    public static Color DarkGreen {
        get {
            return new Color(0.0f, 0.4f, 0.0f);
        }
    }
    
    public static Color Blue5151255 {
        get {
            return new Color(51 / 255f, 51 / 255f, 255 / 255f);
        }
    }
}
