/*
 * Pairs an image type with a view that is shown only when the level's image type matches.
 * GetImageType derives that type from a target's item type and subtype.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class LevelImageItem {
	public LevelImageType imageType;
	public GameObject view;

	public void UpdateView(LevelImageType type) {
		if (this.view != null) {
			this.view.SetActive(this.imageType == type);
		}
	}

	/// <summary>
	/// Element targets map only for subtypes 6 and 111; every other type or subtype combination
	/// yields Default.
	/// </summary>
	public static LevelImageType GetImageType(ItemType type, int subType) {
		LevelImageType imageType = LevelImageType.Default;
		if (type == ItemType.Collection) {
			imageType = LevelImageType.Collection;
		}
		else if (type == ItemType.Element && subType == 6) {
			imageType = LevelImageType.Music;
		}
		else if (type == ItemType.Jam) {
			imageType = LevelImageType.JamJar;
		}
		else if (type == ItemType.Element && subType == 111) {
			imageType = LevelImageType.Walk;
		}
        return imageType;
	}
}
