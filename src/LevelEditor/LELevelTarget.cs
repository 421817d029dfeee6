/*
 * A UI row for one level target (item type, subtype, color and amount), shown as an icon and an
 * amount field. UpdateView turns type and subtype into a sprite name looked up through LEAssets.
 * For rabbits it also shows the random-element limit and counts of random versus fixed rabbits on
 * the grid. Amount edits are parsed from text, and fairy targets are forced to an amount of 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor {
	public class LELevelTarget : MonoBehaviour {
		public ItemType type;
		public int subtype;
		public int amount;
		public ElementColor color;
		public Image icon;
		public InputField inputAmount;
		public InputField randomInput;
		public Text ext;

		public void Reset() {
			type = ItemType.None;
			subtype = 0;
			amount = 0;
			color = ElementColor.None;
		}

		private void Start() {
			UpdateView();
		}

		/// <summary>
		/// Copies the target's identity; the amount is copied only on request, then the view
		/// refreshes.
		/// </summary>
		public void CopyFrom(LELevelTarget other, bool copyAmount = false) {
			type = other.type;
			subtype = other.subtype;
			color = other.color;
			if (copyAmount) {
				amount = other.amount;
			}
			UpdateView();
		}

		public void UpdateView() {
			// Hidden by default; only the rabbit branch shows it again.
			if (randomInput) {
				randomInput.gameObject.SetActive(false);
			}
			string name = string.Empty;
			if (type == ItemType.Element) {
				if (subtype == (int)ElementType.Brick) {
					name = "brick" + (int)color;
				} else if (subtype == (int)ElementType.FlyMob) {
					name = "FlyMob" + (int)color;
				} else if (subtype == (int)ElementType.Gift) {
					name = "Gift_" + (int)color;
				} else if (subtype == (int)ElementType.Cake) {
					name = "Cake";
				} else if (subtype == (int)ElementType.MusicNote) {
					// A music note with no color uses the red sprite.
					if (color == ElementColor.None) {
						name = ElementType.MusicNote.ToString() + ElementColor.Red.ToString();
					} else {
						name = ElementType.MusicNote.ToString() + color.ToString();
					}
				} else if (subtype == (int)ElementType.AngryBirds) {
					name = "AngryBirds";
				} else if (subtype == (int)ElementType.Fairy) {
					name = "Fairy";
				} else if (subtype == (int)ElementType.Rabbit) {
					name = "Rabbit";
					if (randomInput) {
						randomInput.gameObject.SetActive(true);
						randomInput.text = LevelEditorController.levelModel.GetMaxRandomElement(ElementType.Rabbit).ToString();

						var elements = LevelEditorController.levelModel.grid.GetElements(ElementType.Rabbit);
						int randomCount = 0;
						int fixedCount = 0;
						for (int i = 0; i < elements.Count; ++i) {
							if (elements[i].GetBool("isRandomRabbit", false)) {
								randomCount++;
							} else {
								fixedCount++;
							}
						}

						// Shown as "/random+fixed", e.g. 2 random and 3 fixed rabbits give "/2+3".
						ext.text = "/" + randomCount + "+" + fixedCount;
					}
				} else if (subtype == (int)ElementType.Bat) {
					name = "Bat";
				} else {
					// Otherwise the element type's enum name is the sprite name.
					name = ((ElementType)subtype).ToString();
				}
			} else if (type == ItemType.Addition) {
				name = ((AdditionType)subtype).ToString();
			} else if (type == ItemType.Obstacle) {
				name = ((ObstacleType)subtype).ToString();
			} else if (type == ItemType.Collection) {
				name = "Toy";
			} else if (type == ItemType.Jam) {
				name = "Jam";
			}

			// An empty name, for types matched by no branch, clears the sprite.
			if (name != string.Empty) {
				icon.sprite = LEAssets.current.GetTargetSprite(name);
			} else {
				icon.sprite = null;
			}
			if (inputAmount != null) {
				inputAmount.text = amount.ToString();
			}
		}

		public void OnInputAmountEndEdit(string text) {
			// Empty text means 0; int.Parse throws on text that is not an integer.
			amount = string.IsNullOrEmpty(text) ? 0 : int.Parse(text);
			if (type == ItemType.Element && subtype == (int)ElementType.Fairy && amount != 1) {
				amount = 1;
				inputAmount.text = "1";
			}
		}
	}
}
