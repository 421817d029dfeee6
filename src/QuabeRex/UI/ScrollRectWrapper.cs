using UnityEngine.UI;

namespace QuabeRex
{
    /// <summary>The scroll view of the map; ScrollHelper drives its content.</summary>
    public class ScrollRectWrapper : ScrollRect
    {
    }
}
