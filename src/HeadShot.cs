/*
 * Holds a head image and swaps its sprite for a given one.
 */
using UnityEngine;
using QuabeRex;
using UnityEngine.UI;

public class HeadShot : MonoBehaviour {
    public Image headImage;

 
    public void UpdateHeadImage(Sprite newImage)
    {
        headImage.sprite = newImage;
    }
}
