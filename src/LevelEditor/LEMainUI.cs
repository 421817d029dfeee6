/*
 * Drives the editor's main screen: level and seed labels, toolbar buttons that forward to
 * LevelEditorController.current or OperationManager.Current, a palette of draw items and a
 * slide-out panel of operation details. Awake wires each palette button to a handler, hooks the
 * details background click, and selects the first common draw item. Picking from the full palette
 * either selects the matching common item or copies the picked cell into the last common slot and
 * moves that slot to the front. Either way the item is then selected and its cell is passed to
 * OperationManager. The details panel opens and closes by moving its content sideways by its own
 * width, and the background's active state records which position it is in.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using QuabeRex.Utils;

namespace LevelEditor
{
	public class LEMainUI : MonoBehaviour
	{
		public Text textLevel;
		public Text textSeed;
		public RectTransform commonDrawItems;
		public GameObject moreMenuItemsView;
		public GameObject operationDetailsBg;
		public RectTransform operationDetailsContent;
		public ScrollRect operationDetailsScrollRect;
		public RectTransform operationDetailsItems;
		public GameObject allDrawItemsView;
		public RectTransform allDrawItems;
		public GameObject levelsAlertIcon;

		/// <summary>
		/// The currently highlighted palette entry; selectedDrawCell reads its LECellView.
		/// </summary>
		private Transform _selectedDrawItem;

		public LECellView selectedDrawCell
		{
			get { return _selectedDrawItem.GetComponent<LECellView>(); }
		}


		private void Awake()
		{
			levelsAlertIcon.SetActive(false);
			// Has effect only if the background starts active, in which case the content moves to
			// its hidden position.
			HideOperationDetails();

			for (int i = 0, count = commonDrawItems.childCount; i < count; i++)
			{
				// Declared inside the loop so each listener captures its own item rather than a
				// shared loop variable.
				var item = commonDrawItems.GetChild(i);

				var button = item.GetComponent<Button>();
				button.onClick.AddListener(() =>
				{
					OnCommonDrawItemClick(item);
				});
			}

			for (int i = 0, count = allDrawItems.childCount; i < count; i++)
			{
				var item = allDrawItems.GetChild(i);

				var button = item.GetComponent<Button>();
				button.onClick.AddListener(() =>
				{
					OnAllDrawItemClick(item);
				});
			}

			EventTriggerListener.Get(operationDetailsBg).onClick += OnOperationDetailsBgClick;

			// Requires at least one common draw item.
			SelectDrawItem(commonDrawItems.GetChild(0));
		}

		public void SetLevelInfo(int level, int seed)
		{
			textLevel.text = "Level " + level;
			textSeed.text = "Seed " + seed;
		}

		public void SetOperationDetailsContent(RectTransform[] children)
		{
			// Old rows are removed before the new ones are laid out.
			TransformUtil.RemoveAllChildren(operationDetailsItems);

			if (children == null || children.Length == 0)
			{
				// With no rows the container collapses to zero size and the panel closes.
				operationDetailsItems.sizeDelta = Vector2.zero;

				HideOperationDetails();
				return;
			}

			var size = Vector2.zero;

			for (int i = 0, count = children.Length; i < count; i++)
			{
				var child = children[i];
				// Each row is anchored to the container's top-left corner, so the positions below
				// are measured from there.
				child.anchorMin = Vector2.up;
				child.anchorMax = Vector2.up;

				Vector3 localPosition = child.localPosition;
				Vector2 pivot = child.pivot;
				float width = child.rect.width;
				float height = child.rect.height;
				// Offsets by the pivot so the row's left edge is at x 0 and its top edge at
				// -size.y, just under the rows already placed; heights 40 and 60 with pivot y 0.5
				// give y -20 and -70 and a total height of 100.
				localPosition.x = width * pivot.x;
				localPosition.y = -size.y - height * (1 - pivot.y);
				child.localPosition = localPosition;

				// worldPositionStays false keeps the local position just computed.
				child.SetParent(operationDetailsItems, false);

				if (width > size.x)
				{
					size.x = width;
				}
				size.y += height;
			}

			// The container is as wide as the widest row and as tall as all rows together.
			operationDetailsItems.sizeDelta = size;
			// Scrolls back to the top for the new list.
			operationDetailsScrollRect.verticalNormalizedPosition = 1;

			ShowOperationDetails();
		}

		public void OnButtonNewClick()
		{
			LevelEditorController.current.New();
		}

		public void OnButtonTestClick()
		{
			LevelEditorController.current.Test();
		}

		public void OnButtonConfigClick()
		{
			LevelEditorController.current.ShowConfigPanel();
		}

		public void OnButtonSeedsClick()
		{
			LevelEditorController.current.ShowSeedsPanel();
		}

		public void OnButtonSaveClick()
		{
			LevelEditorController.current.Save(null);
		}

		public void OnButtonSaveAsClick()
		{
			LevelEditorController.current.SaveAs();
		}

		public void OnButtonPushClick()
		{
			LevelEditorController.current.Push();
		}

		public void OnButtonLevelsClick()
		{
			LevelEditorController.current.ShowLevelsPanel();
		}

		public void OnButtonMoreClick()
		{
			bool active = moreMenuItemsView.activeSelf;
			moreMenuItemsView.SetActive(!active);
		}

		public void OnButtonVersionsClick()
		{
			moreMenuItemsView.SetActive(false);
			LevelEditorController.current.ShowVersionsPanel();
		}

		public void OnButtonGotoMapClick()
		{
			moreMenuItemsView.SetActive(false);
			LevelEditorController.current.GotoMap();
		}

		public void OnOperationButtonClick(Button target)
		{
			OperationManager.Current.OnOperationButtonClick(target);
		}

		public void OnButtonAllDrawItemsClick()
		{
			bool active = allDrawItemsView.activeSelf;
			allDrawItemsView.SetActive(!active);
		}

		public void OnAllDrawItemsButtonCloseClick()
		{
			allDrawItemsView.SetActive(false);
		}

		public void OnDetailsButtonHandleClick()
		{
			if (operationDetailsBg.activeSelf)
			{
				HideOperationDetails();
			}
			else
			{
				ShowOperationDetails();
			}
		}

		public void ShowOperationDetails()
		{
			if (operationDetailsBg.activeSelf)
			{
				return;
			}

			operationDetailsBg.SetActive(true);

			Vector3 localPosition = operationDetailsContent.localPosition;
			// Slides the content left by its own width; HideOperationDetails moves it back by the
			// same amount.
			localPosition.x -= operationDetailsContent.rect.width;
			operationDetailsContent.localPosition = localPosition;
		}

		public void HideOperationDetails()
		{
			if (!operationDetailsBg.activeSelf)
			{
				return;
			}

			operationDetailsBg.SetActive(false);

			Vector3 localPosition = operationDetailsContent.localPosition;
			localPosition.x += operationDetailsContent.rect.width;
			operationDetailsContent.localPosition = localPosition;
		}

		private void OnOperationDetailsBgClick(GameObject target)
		{
			HideOperationDetails();
		}

		private void OnCommonDrawItemClick(Transform target)
		{
			SelectDrawItem(target);

			OperationManager.Current.DrawItem(selectedDrawCell);
		}

		private void OnAllDrawItemClick(Transform target)
		{
			var sourceCell = target.GetComponent<LECellView>();

			// Looks for a common item showing the same cell, compared with LECellView.Equals.
			Transform destTransform = null;
			for (int i = 0, count = commonDrawItems.childCount; i < count; i++)
			{
				var item = commonDrawItems.GetChild(i);

				var cell = item.GetComponent<LECellView>();
				if (cell.Equals(sourceCell))
				{
					destTransform = item;
					break;
				}
			}

			if (destTransform == null)
			{
				// With no match, the last common slot is overwritten with a copy of the picked
				// cell and moved to the front, so the next miss overwrites the slot now last.
				destTransform = commonDrawItems.GetChild(commonDrawItems.childCount - 1);
				var destCell = destTransform.GetComponent<LECellView>();
				destCell.CopyFrom(sourceCell, true);

				destTransform.SetAsFirstSibling();
			}

			if (_selectedDrawItem == destTransform)
			{
				// Clearing the selection makes SelectDrawItem apply the highlight to this item
				// again instead of returning early.
				_selectedDrawItem = null;
			}

			// Selects the item and hands its cell to OperationManager, as a direct click on a
			// common item would.
			OnCommonDrawItemClick(destTransform);

			allDrawItemsView.SetActive(false);
		}

		private void SelectDrawItem(Transform item)
		{
			// Reselecting the same item changes nothing.
			if (_selectedDrawItem == item)
			{
				return;
			}

			if (_selectedDrawItem != null)
			{
				// The previous item gets the unselected color and the new one the selected color.
				_selectedDrawItem.GetComponent<Image>().color = new Color32(0x8f, 0xed, 0xcc, 0xff);
			}
			_selectedDrawItem = item;
			
			if (_selectedDrawItem != null)
			{
				_selectedDrawItem.GetComponent<Image>().color = new Color32(0xff, 0xeb, 0x00, 0xff);
			}
		}
	}
}
