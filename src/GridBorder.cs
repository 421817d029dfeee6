using UnityEngine;

/// <summary>
/// The frame round the board; borderRange is the board's rectangle in world units.
/// </summary>
public class GridBorder : MonoBehaviour
{
    public Rect borderRange;
}
