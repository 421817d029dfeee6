/*
 * Edits the gift-pack drop tables of a level: each drop id maps to a model that holds a JSON list
 * of weighted elements. The MonoBehaviour loads the models from the level model, keeps the ids
 * sorted in a list, and tracks the selected position in that list. It reuses child rows under two
 * containers, one for id buttons and one for element-weight rows, by activating, renaming and
 * hiding them instead of destroying them. Before another drop is shown, and on Save, SaveCurrDrop
 * writes the visible rows back into the selected model. In the drop list the last active row is
 * the add button, and saving leaves it out. Init must run before the handlers, because it creates
 * the dictionary and the id list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor {
	public class LEGiftPackDropModel {
		/// <summary>
		/// A JSON list of dicts, each holding an "element" dict (type plus optional subType, color
		/// and hp) and a "weight".
		/// </summary>
		private QuabeRex.Utils.MTJSONObject _items = QuabeRex.Utils.MTJSONObject.CreateList();


		public LEGiftPackDropModel() {
		}

		public int itemCount {
			get { return _items.count; }
		}

		public void Deserialize(QuabeRex.Utils.MTJSONObject data) {
			// Both directions clone, so the model and the caller's JSON never share an object.
			_items = data.Clone();
		}

		public QuabeRex.Utils.MTJSONObject Serialize() {
			return _items.Clone();
		}

		/// <summary>
		/// Fills the given component instead of returning a value; a missing subType or color reads
		/// as 0 and a missing hp as 1, while type and weight must be present.
		/// </summary>
		public void GetElementWeight(int index, LEElementWeight elementWeight) {
			QuabeRex.Utils.MTJSONObject item = _items[index];
			elementWeight.type = (ElementType)item["element"]["type"].i;
			elementWeight.subtype = item["element"].GetInt("subType", 0);
			elementWeight.color = (ElementColor)item["element"].GetInt("color", 0);
			elementWeight.hp = item["element"].GetInt("hp", 1);
			elementWeight.weight = item["weight"].i;
		}

		/// <summary>
		/// Rewrites the list in place and reuses existing item dicts by position, so keys not
		/// touched here survive on reused entries; a null or empty array clears the list.
		/// </summary>
		public void SetElementWeights(LEElementWeight[] elementWeights) {
			if (elementWeights == null || elementWeights.Length == 0) {
				_items.list.Clear();
				return;
			}

			List<QuabeRex.Utils.MTJSONObject> items = _items.list;
			for (int i = 0, count = elementWeights.Length; i < count; i++) {
				QuabeRex.Utils.MTJSONObject item = null;
				if (i < items.Count) {
					item = items[i];
				} else {
					item = QuabeRex.Utils.MTJSONObject.CreateDict();
					items.Add(item);
				}
				QuabeRex.Utils.MTJSONObject element = item["element"];
				if (element == null) {
					element = QuabeRex.Utils.MTJSONObject.CreateDict();
					item.Add("element", element);
				}

				LEElementWeight elementWeight = elementWeights[i];
				element.Set("type", (int)elementWeight.type);
				// Optional keys are stored only when they differ from the defaults
				// GetElementWeight reads back; an hp of 1 or less is removed and reads back as 1.
				if (elementWeight.subtype > 0) {
					element.Set("subType", elementWeight.subtype);
				} else {
					element.Remove("subType");
				}

				if (elementWeight.color != ElementColor.None) {
					element.Set("color", (int)elementWeight.color);
				} else {
					element.Remove("color");
				}

				if (elementWeight.hp > 1) {
					element.Set("hp", elementWeight.hp);
				} else {
					element.Remove("hp");
				}

				item.Set("weight", elementWeight.weight);
			}

			// Trims leftover entries, e.g. 5 stored and 3 passed removes 2 starting at index 3.
			if (items.Count > elementWeights.Length) {
				items.RemoveRange(elementWeights.Length, items.Count - elementWeights.Length);
			}
		}
	}

	public class LEGiftPackDrops : MonoBehaviour {
		public ScrollRect idsScrollRect;
		public RectTransform idItems;
		public RectTransform dropItems;
		public ScrollRect dropsScroller;

		private Dictionary<int, LEGiftPackDropModel> _models;
		/// <summary>
		/// Drop ids in ascending order; a position in this list equals the sibling index of its id
		/// button.
		/// </summary>
		private List<int> _dropIds;
		/// <summary>
		/// Position of the selected drop in _dropIds, or -1 for none; SaveCurrDrop and ShowDrop
		/// skip any out-of-range value.
		/// </summary>
		private int _currIndex;

		public void Init() {
			_models = LevelEditorController.levelModel.GetGiftPackDrops();
			_dropIds = new List<int>(_models.Keys);
			_dropIds.Sort();
			// Reset so that the first ShowDrop saves nothing into a model and recolors no button.
			_currIndex = -1;
			UpdateIds(0);
			if (_dropIds.Count > 0) {
				ShowDrop(0);
			} else {
				ShowDrop(-1);
			}
		}

		public void Save() {
			SaveCurrDrop();
			LevelEditorController.levelModel.SetGiftPackDrops(_models);
		}

		public void OnButtonIdClick(RectTransform target) {
			int index = target.GetSiblingIndex();
			if (_currIndex == index) {
				return;
			}
			ShowDrop(index);
		}

		public void OnButtonAddDropClick() {
			int lastIndex = _dropIds.Count - 1;
			// The new id is one past the largest, so appending keeps the list sorted; ids [1, 2,
			// 5] give 6, and an empty list gives 1.
			int id = lastIndex < 0 ? 1 : _dropIds[lastIndex] + 1;
			_models.Add(id, new LEGiftPackDropModel());
			_dropIds.Add(id);
			++lastIndex;
			UpdateIds(lastIndex);
			ShowDrop(lastIndex);
		}

		public void OnButtonRemoveDropClick() {
			if (_currIndex < 0 || _currIndex >= _dropIds.Count) {
				return;
			}
			_models.Remove(_dropIds[_currIndex]);
			_dropIds.RemoveAt(_currIndex);
			int showIndex = -1;
			if (_dropIds.Count > 0) {
				// Shows the same position, or the previous one if the last was removed; removing
				// index 2 of 3 leaves a count of 2, so index 1 is shown.
				showIndex = _currIndex < _models.Count ? _currIndex : _currIndex - 1;
			}
			// Cleared so that ShowDrop does not save the removed drop's rows into another model or
			// recolor a button that has shifted.
			_currIndex = -1;
			UpdateIds(showIndex);
			ShowDrop(showIndex);
		}

		public void OnButtonAddDropItemClick() {
			int index = 0;
			// The last active child is the add-button row; it becomes an element row, and the next
			// child (or a clone) becomes the new add-button row.
			for (int i = dropItems.childCount - 1; i >= 0; --i) {
				if (dropItems.GetChild(i).gameObject.activeSelf) {
					index = i;
					break;
				}
			}

			Transform itemTrans = dropItems.GetChild(index);
			itemTrans.Find("ButtonAdd").gameObject.SetActive(false);
			LEElementWeight elementWeight = itemTrans.GetComponent<LEElementWeight>();
			elementWeight.name = "Item" + index;
			elementWeight.gameObject.SetActive(true);
			elementWeight.Reset();
			elementWeight.UpdateView();

			++index;
			if (index < dropItems.childCount) {
				itemTrans = dropItems.GetChild(index);
			} else {
				itemTrans = Instantiate(itemTrans);
				itemTrans.SetParent(dropItems, false);
			}
			itemTrans.gameObject.SetActive(true);
			itemTrans.name = "ItemButtonAdd";
			itemTrans.Find("ButtonAdd").gameObject.SetActive(true);

			UpdateDropListSize();
			// Scrolls to the bottom so the new row is visible.
			dropsScroller.verticalNormalizedPosition = 0f;
		}

		/// <summary>
		/// Renames the later active rows one step down, then moves the removed row to the end and
		/// hides it, so the active rows stay contiguous from the first child.
		/// </summary>
		public void OnButtonRemoveDropItemClick(RectTransform target) {
			for (int i = target.GetSiblingIndex() + 1, count = dropItems.childCount; i < count; ++i) {
				GameObject go = dropItems.GetChild(i).gameObject;
				if (go.activeSelf) {
					go.name = "Item" + (i - 1);
				} else {
					break;
				}
			}

			target.name = "Item";
			target.SetAsLastSibling();
			target.gameObject.SetActive(false);

			UpdateDropListSize();
		}

		/// <summary>
		/// showIndex only sets the scroll position; highlighting follows _currIndex.
		/// </summary>
		private void UpdateIds(int showIndex = -1) {
			Color commonColor = Color.white;
			Color highlightedColor = new Color(1.0f, 0.9215687f, 0.0f);
			RectTransform newItemTrans = null;
			int dropCount = _dropIds.Count;
			for (int i = 0, count = dropCount; i < count; ++i) {
				if (idItems.childCount > i) {
					newItemTrans = idItems.GetChild(i) as RectTransform;
				} else {
					// Clones the previous button, so idItems needs at least one child to start
					// from.
					newItemTrans = Instantiate(newItemTrans);
					newItemTrans.SetParent(idItems, false);
				}
				newItemTrans.gameObject.SetActive(true);
				newItemTrans.name = "Item" + i;
				newItemTrans.GetComponentInChildren<Text>().text = _dropIds[i].ToString();
				newItemTrans.GetComponent<Image>().color = i == _currIndex ? highlightedColor : commonColor;
			}

			for (int i = dropCount, count = idItems.childCount; i < count; ++i) {
				GameObject go = idItems.GetChild(i).gameObject;
				go.name = "Item";
				go.GetComponent<Image>().color = commonColor;
				go.SetActive(false);
			}

			Vector2 size = idItems.sizeDelta;
			// 80 units per button minus one 20-unit gap, e.g. 3 ids give 220.
			size.x = dropCount > 0 ? dropCount * 80 - 20 : 0;
			idItems.sizeDelta = size;

			UpdateScrollable(idsScrollRect, idItems);

			if (showIndex != -1) {
				float containerWidth = (idsScrollRect.transform as RectTransform).rect.width;
				float maxPadding = size.x;
				float range = maxPadding - containerWidth;
				// Centres the shown button in the viewport, clamped to the scroll range; index 5
				// of 10 with content 780 and viewport 300 gives padding 240, range 480, position
				// 0.5.
				float padding = ((float)showIndex / (float)dropCount) * maxPadding - containerWidth * 0.5f;
				padding = Mathf.Max(0f, Mathf.Min(padding, range));
				idsScrollRect.horizontalNormalizedPosition = padding / range;
			}
		}

		private void UpdateDropList(LEGiftPackDropModel model) {

			int dropCount = 0;
			if (model != null) {
				LEElementWeight elementWeight = null;
				dropCount = model.itemCount;
				// One row per item plus a trailing add-button row; missing rows are cloned from
				// the previous row.
				for (int i = 0, count = dropCount + 1; i < count; ++i) {
					if (dropItems.childCount > i) {
						elementWeight = dropItems.GetChild(i).GetComponent<LEElementWeight>();
					} else {
						elementWeight = Instantiate(elementWeight);
						elementWeight.transform.SetParent(dropItems, false);
					}

					elementWeight.gameObject.SetActive(true);
					if (i < dropCount) {
						elementWeight.transform.Find("ButtonAdd").gameObject.SetActive(false);
						elementWeight.name = "Item" + i;
						model.GetElementWeight(i, elementWeight);
						elementWeight.UpdateView();
					} else {
						elementWeight.transform.Find("ButtonAdd").gameObject.SetActive(true);
						elementWeight.name = "ItemButtonAdd";
					}
				}
				// Counts the add-button row so that hiding starts after it.
				++dropCount;
			}

			for (int i = dropCount, count = dropItems.childCount; i < count; ++i) {
				GameObject go = dropItems.GetChild(i).gameObject;
				go.name = "Item";
				go.SetActive(false);
			}
			
			UpdateDropListSize();
			dropsScroller.verticalNormalizedPosition = 1f;
		}

		private void UpdateDropListSize() {
			int count = dropItems.childCount;
			// count ends just past the last active child; each row takes 110 units minus one
			// 10-unit gap, e.g. 4 rows give 430.
			for (; count > 0 && !dropItems.GetChild(count - 1).gameObject.activeSelf; --count) { }

			Vector2 size = dropItems.sizeDelta;
			size.y = count > 0 ? count * 110 - 10 : 0;
			dropItems.sizeDelta = size;

			UpdateScrollable(dropsScroller, dropItems);
		}

		private void ShowDrop(int index) {
			SaveCurrDrop();

			if (_currIndex >= 0 && _currIndex < _dropIds.Count) {
				idItems.GetChild(_currIndex).GetComponent<Image>().color = Color.white;
			}

			_currIndex = index;
			bool validIndex = (_currIndex >= 0 && _currIndex < _dropIds.Count);
			if (validIndex) {
				idItems.GetChild(_currIndex).GetComponent<Image>().color = new Color(1.0f, 0.9215687f, 0.0f);
				int id = _dropIds[_currIndex];
				// Same highlight yellow that UpdateIds uses.
				UpdateDropList(_models[id]);
			} else {
				UpdateDropList(null);
			}
		}

		private void SaveCurrDrop() {
			if (_currIndex < 0 || _currIndex >= _dropIds.Count) {
				return;
			}

			int count = dropItems.childCount;
			for (; count > 0 && !dropItems.GetChild(count - 1).gameObject.activeSelf; --count) { }
			// Excludes the trailing add-button row; rows still of type None are skipped below.
			--count;

			List<LEElementWeight> elementWeights = new List<LEElementWeight>(count);
			for (int i = 0; i < count; ++i) {
				LEElementWeight elementWeight = dropItems.GetChild(i).GetComponent<LEElementWeight>();
				if (elementWeight.type != ElementType.None) {
					elementWeights.Add(elementWeight);
				}
			}

			int id = _dropIds[_currIndex];
			LEGiftPackDropModel model = _models[id];
			model.SetElementWeights(elementWeights.ToArray());
		}

		/// <summary>
		/// Allows scrolling only along an axis where the content exceeds the viewport, and disables
		/// the ScrollRect when neither axis does.
		/// </summary>
		private void UpdateScrollable(ScrollRect sr, RectTransform content) {
			Rect containerRect = sr.viewport.rect;
			Rect contentRect = content.rect;
			sr.horizontal = contentRect.width > containerRect.width;
			sr.vertical = contentRect.height > containerRect.height;
			sr.enabled = sr.horizontal || sr.vertical;
		}
	}
}
