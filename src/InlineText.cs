using UnityEngine.UI;

/// <summary>A text that may carry inline images in its rich text; it draws as a Text here.</summary>
public class InlineText : Text
{
}
