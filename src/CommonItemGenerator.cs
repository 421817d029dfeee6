/*
 * Picks a random jelly color for generated elements from a pool of available colors. The
 * constructor splits all enum colors into that pool and a waiting list, and AddOneColor moves
 * waiting colors into the pool one at a time. Because the field holds the caller's list itself,
 * removals and additions change that list too.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// sub class of ElementGenerator
/// 特殊：返回的永不为null
/// </summary>
public class CommonItemGenerator {
    private List<ElementColor> availableColors;
    private List<ElementColor> waitingColors;

    public CommonItemGenerator(List<ElementColor> colors) {
        availableColors = colors; //这个数也是全局的
        waitingColors = new List<ElementColor> ();
        var list = System.Enum.GetValues (typeof(ElementColor));
        foreach (ElementColor color in list) {
            bool available = availableColors.Contains (color);
            // None, Popcorn and MagicMirror end up in neither list: they are removed from the pool
            // if present and never queued.
            if (color == ElementColor.None ||
                color == ElementColor.Popcorn ||
                color == ElementColor.MagicMirror) {
                if (available) {
                    availableColors.Remove (color);
                }
                continue;
            }

            if (!available) {
                waitingColors.Add (color);
            }
        }
    }

    public bool AddOneColor() {
        if (waitingColors.Count <= 0) {
            return false;
        }

        // Waiting colors were added in enum order, so the last one is the largest enum value still
        // waiting.
        int index = waitingColors.Count - 1; //最后颜色最大
        availableColors.Add (waitingColors[index]);
        waitingColors.RemoveAt (index);
        return true;
    }

    public ElementModel GenerateElementModel() {
        // The integer Random.Range excludes its upper bound, so every index from 0 to Count - 1
        // can be drawn.
        var eleColor = availableColors[Random.Range (0, availableColors.Count)];
        return new ElementModel (ElementType.Jelly, 0, eleColor, 1, 1, 1, false);
    }
}
