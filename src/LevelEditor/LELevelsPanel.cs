/*
 * A side panel for the level editor: it lists the level ids stored for the current model version,
 * shows details of the selected level, and sends pull, push, reset, edit and test requests to
 * LevelEditorController. Show slides the panel in and starts DelayInit, which fills the list
 * through UpdateLevels and selects a level through UpdateCurrLevel. Each active child of
 * levelListContent matches the entry at the same index in _currLevels, so list indices and sibling
 * indices can be used interchangeably. Swiping on the snapshot image steps through the levels, and
 * the seed dropdown picks which seed Edit and Test use.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuabeRex.Utils;
using UnityEngine.UI;

namespace LevelEditor {
	public class LELevelsPanel : MonoBehaviour {
		/// <summary>
		/// Set in Awake and cleared in OnDestroy, so other panels reach the live instance through
		/// current.
		/// </summary>
		private static LELevelsPanel _current;
		public static LELevelsPanel current { get { return _current; } }
		public GameObject blockingPanel;
		public ScrollRect levelListScrollRect;
		public RectTransform levelListContent;
		public InputField inputLevelId;
		public Dropdown dropdownSeed;
		public Text textDiffContent;
		public Text textMovesNum;
		public Image imageSnapshot;
		public GameObject pullAllAlertIcon;

		/// <summary>
		/// Level ids in the order the database returns them; index i matches child i of
		/// levelListContent while that child is active.
		/// </summary>
		private List<int> _currLevels = new List<int>();
		/// <summary>
		/// -1 means no selection; UpdateCurrLevel then falls back to _currLevel or the controller's
		/// level.
		/// </summary>
		private int _currLevelIndex = -1;
		private GameObject _currLevelItem;
		private int _currLevel;
		private int[] _currSeeds;
		private int _currSeedIndex = -1;
		/// <summary>
		/// -1 means no seed chosen, so UpdateDropdownSeed falls back to the controller's seed.
		/// </summary>
		private int _currSeed = -1;
		private Vector2 _pointerDownPos;

		/// <summary>
		/// True while the alert icon is visible; Awake hides the icon at start.
		/// </summary>
		public bool hasUpdate { get { return pullAllAlertIcon.activeSelf; } }

		#region Unity events

		void Awake() {
			_current = this;
			pullAllAlertIcon.SetActive(false);
			EventTriggerListener.Get(imageSnapshot.gameObject).onDown += OnSnapshotPointerDown;
			EventTriggerListener.Get(imageSnapshot.gameObject).onUp += OnSnapshotPointerUp;
		}

		void Start() {
			Hide();
		}
			
		void OnDestroy() {
			_current = null;
		}

		#endregion

		/// <summary>
		/// Clears all selection state and hides every list item, for example when the version has
		/// no levels left.
		/// </summary>
		public void Reset() {
			_currLevels.Clear();
			_currLevel = 0;
			_currLevelIndex = -1;
			_currSeeds = null;
			_currSeed = -1;
			_currSeedIndex = -1;
			_currLevelItem = null;
			inputLevelId.text = string.Empty;
			textDiffContent.text = string.Empty;
			textMovesNum.text = string.Empty;
			imageSnapshot.sprite = null;
			dropdownSeed.ClearOptions();
			HideAllLevelListItems();
		}

		/// <summary>
		/// Moves the panel to x = 0 and draws it above its siblings; the content fills in one frame
		/// later in DelayInit.
		/// </summary>
		public void Show(int level = 0, int seed = -1) {
			transform.SetAsLastSibling();
			TransformUtil.SetPositionX(transform, 0);
			StartCoroutine(DelayInit(level, seed));
		}

		/// <summary>
		/// The blocking panel stops input while the panel is moved right by its own width, off
		/// screen; DelayInit lifts it again after showing.
		/// </summary>
		public void Hide() {
			blockingPanel.SetActive(true);
			RectTransform thisTrans = transform as RectTransform;
			TransformUtil.SetPositionX(thisTrans, thisTrans.rect.width);
		}

		public void OnSnapshotPointerDown(GameObject target) {
			_pointerDownPos = Input.mousePosition;
		}

		public void OnSnapshotPointerUp(GameObject target) {
			Vector2 pointerUpPos = Input.mousePosition;
			float pointerDistance = Vector2.Distance(pointerUpPos, _pointerDownPos);
			// A swipe counts only if the pointer moved more than 0.1 inch (when the screen dpi is
			// known) or more than 5 pixels; shorter moves are treated as taps and ignored.
			if ((Screen.dpi != 0 && (pointerDistance / Screen.dpi) > 0.1f) || pointerDistance > 5) {
				Vector2 swipeVector = pointerUpPos - _pointerDownPos;
				// Keeps only the dominant axis, so after normalizing the vector is exactly one of
				// the four unit directions and can be compared with equality.
				if (Mathf.Abs(swipeVector.x) < Mathf.Abs(swipeVector.y)) {
					swipeVector.x = 0f;
				} else {
					swipeVector.y = 0f;
				}
				swipeVector.Normalize();
				// A left or up swipe goes to the next level; right or down goes to the previous
				// one.
				if (swipeVector == Vector2.left || swipeVector == Vector2.up) {
					NextLevel();
				} else {
					PrevLevel();
				}
			}
		}

		/// <summary>
		/// The dropdown index maps straight into _currSeeds, because UpdateDropdownSeed adds one
		/// option per seed in array order.
		/// </summary>
		public void OnDropdownSeedValueChanged(int value) {
			_currSeedIndex = value;
			_currSeed = _currSeeds[_currSeedIndex];
		}

		public void OnInputLevelIdEndEdit(string value) {
			OnButtonGoClick();
		}

		public void OnButtonBackClick() {
			Hide();
		}

		public void OnButtonPullAllClick() {
			LEAlertPanel.current.Show("Do you really want to pull all levels from the server?", LEAlertPanel.OPTION_TYPE_YES_NO, (optionType)=>{
				if (optionType == LEAlertPanel.OPTION_YES) {
					StartCoroutine(LevelEditorController.current.PullAllLevels(()=>{
						UpdateLevels();
						UpdateCurrLevel();
					}));
				}
			});
		}

		public void OnButtonPushAllClick() {
			// The prompt lists the levels currently marked red in the list, for example "[3, 7]",
			// taken from GetChangedLevelsInfo.
			LEAlertPanel.current.Show("Do you really want to push all levels to the server?\n" + GetChangedLevelsInfo(), LEAlertPanel.OPTION_TYPE_YES_NO, (optionType)=>{
				if (optionType == LEAlertPanel.OPTION_YES) {
					StartCoroutine(LevelEditorController.current.PushAllLevels(()=>{
						UpdateLevels();
						UpdateCurrLevel();
					}));
				}
			});
		}

		public void OnButtonResetClick() {
			if (_currLevel <= 0) {
				return;
			}
			// After a successful reset the level may no longer exist locally; in that case it is
			// removed from the list instead of being refreshed.
			LevelEditorController.current.ResetLevel(_currLevel, (succ)=>{
				if (succ) {
					if (LevelEditorController.db.HasLevelData(LevelEditorController.model.version, _currLevel)) {
						UpdateLevelItem(_currLevelIndex);
						UpdateCurrLevel();
					} else {
						OnLevelDeleted(_currLevel);
					}
				}
			});
		}

		public void OnButtonPullClick() {
			if (_currLevel <= 0) {
				return;
			}
			StartCoroutine(LevelEditorController.current.PullLevel(_currLevel, null, (succ, error)=>{
				if (succ) {
					UpdateLevelItem(_currLevelIndex);
					UpdateCurrLevel();
				}
			}));
		}

		public void OnButtonPushClick() {
			if (_currLevel <= 0) {
				return;
			}
			// Pushing to the current version refreshes the list item afterwards; pushing to
			// another version or level id runs without a completion callback, so the list is left
			// as it is.
			LEPushPanel.current.Show(_currLevel, (int toVersion, int toLevel)=>{
				if (toVersion > 0 && toLevel > 0) {
					if (toVersion == LevelEditorController.model.version) {
						StartCoroutine(LevelEditorController.current.PushLevel(_currLevel, (succ, error)=>{
							if (succ) {
								UpdateLevelItem(_currLevelIndex);
								UpdateCurrLevel();
							}
						}));
					} else {
						StartCoroutine(LevelEditorController.current.PushLevel(_currLevel, null, false, true, false, toVersion, toLevel));
					}
				}
			});
		}

		public void OnButtonGoClick() {
			if (_currLevels.Count == 0) {
				return;
			}
			if (string.IsNullOrEmpty(inputLevelId.text)) {
				return;
			}
			// Looks up the typed id among the loaded levels; unknown ids and the level already
			// selected leave the selection unchanged.
			int index = _currLevels.IndexOf(int.Parse(inputLevelId.text));
			if (index != -1 && index != _currLevelIndex) {
				_currLevelIndex = index;
				UpdateCurrLevel();
			}
		}

		public void OnButtonEditClick() {
			if (_currLevel <= 0) {
				return;
			}
			bool succ = LevelEditorController.current.OpenLevel(_currLevel, _currSeed);
			if (succ) {
				Hide();
			}
		}

		public void OnButtonTestClick() {
			if (_currLevel <= 0) {
				return;
			}
			bool succ = LevelEditorController.current.TestLevel(_currLevel, _currSeed);
			if (succ) {
				Hide();
			}
		}

		public void OnLevelItemClick(GameObject target) {
			// The sibling index doubles as the list index; the list is not scrolled because the
			// clicked item is already visible.
			_currLevelIndex = target.transform.GetSiblingIndex();
			UpdateCurrLevel(false);
		}

		private void OnLevelDeleted(int level) {
			// For the selected level the cached index is used, which skips the search.
			int index = (level == _currLevel ? _currLevelIndex : _currLevels.IndexOf(level));
			if (index < 0 || index >= _currLevels.Count) {
				return;
			}
			_currLevels.RemoveAt(index);
			if (_currLevels.Count > 0) {
				// The removed level's item is moved to the end and hidden, so the remaining active
				// children keep lining up with _currLevels.
				GameObject levelItem = levelListContent.GetChild(index).gameObject;
				levelItem.transform.SetAsLastSibling();
				levelItem.name = "LevelItem";
				levelItem.SetActive(false);
				if (index == _currLevelIndex) {
					// Deleting the last entry moves the selection back one, for example index 4 of
					// 5 becomes index 3 of the remaining 4.
					if (_currLevelIndex >= _currLevels.Count) {
						_currLevelIndex--;
					}
					UpdateCurrLevel(false);
				} else if (index < _currLevelIndex) {
					_currLevelIndex--;
				}
			} else {
				Reset();
			}
			UpdateLevelListContentSize();
		}

		private void PrevLevel() {
			if (_currLevels.Count == 0) {
				return;
			}
			if (_currLevelIndex > 0) {
				_currLevelIndex--;
				UpdateCurrLevel();
			}
		}

		private void NextLevel() {
			if (_currLevels.Count == 0) {
				return;
			}
			if (_currLevelIndex < _currLevels.Count) {
				_currLevelIndex++;
				UpdateCurrLevel();
			}
		}

		private void UpdateLevels() {
			// Reuses existing child items and clones an earlier item when more are needed, then
			// hides any spare children.
			int[] levelIds = LevelEditorController.db.GetAllLevelIds(LevelEditorController.model.version);
			_currLevels.Clear();
			_currLevels.AddRange(levelIds);
			if (_currLevels.Count == 0) {
				Reset();
				return;
			}
			GameObject levelItem = null;
			for (int i = 0, cnt = _currLevels.Count; i < cnt; ++i) {
				if (levelListContent.childCount > i) {
					levelItem = levelListContent.GetChild(i).gameObject;
				} else {
					levelItem = Instantiate(levelItem);
					levelItem.transform.SetParent(levelListContent, false);
				}
				levelItem.SetActive(true);
				UpdateLevelItem(i);
			}
			for (int i = _currLevels.Count, cnt = levelListContent.childCount; i < cnt; ++i) {
				levelItem = levelListContent.GetChild(i).gameObject;
				levelItem.name = "LevelItem";
				levelItem.SetActive(false);
			}
			UpdateLevelListContentSize();
		}

		private void UpdateLevelListContentSize() {
			float spacing = (levelListContent.GetComponent<VerticalLayoutGroup>() as VerticalLayoutGroup).spacing;
			Vector2 v = levelListContent.sizeDelta;
			// Each item is taken as 90 units tall; with spacing 10 and 3 levels the height is 100
			// * 3 - 10 = 290.
			v.y = (90 + spacing) * _currLevels.Count - spacing;
			levelListContent.sizeDelta = v;
		}

		private void UpdateLevelItem(int index) {
			GameObject levelItem = levelListContent.GetChild(index).gameObject;
			int level = _currLevels[index];
			MTJSONObject metaJson = LevelEditorController.db.ReadLevelMetaData(LevelEditorController.model.version, level);
			// A level differs from the server when its current and last-synced MD5 values differ,
			// and it has never been pulled when lastTime is 0.
			bool needsToPush = metaJson["currMD5"].s != metaJson["lastMD5"].s;
			bool needsToPull = metaJson["lastTime"].i == 0;
			string authorName = needsToPush ? LevelEditorController.model.username : metaJson["lastAuthor"].s;
			levelItem.name = "Lv. " + level;
			Image background = levelItem.GetComponent<Image>();
			background.color = Color.white;
			Text levelText = levelItem.transform.GetChild(0).GetComponent<Text>();
			levelText.text = levelItem.name;
			// Green for never pulled, red for local changes, black otherwise; GetChangedLevelsInfo
			// relies on the red colour.
			levelText.color = needsToPull ? new Color(0f, 150f / 255, 0f) : needsToPush ? Color.red : Color.black;
			Text authorText = levelItem.transform.GetChild(1).GetComponent<Text>();
			authorText.text = "(" + authorName + ")";
			authorText.color = levelText.color;
		}

		private void UpdateCurrLevel(bool centerLevelItem = true) {
			if (_currLevels.Count == 0) {
				_currLevel = 0;
				_currLevelIndex = -1;
				return;
			}
			// With no valid index the selection falls back to _currLevel, then to the controller's
			// level id, then to the first entry.
			if (_currLevelIndex < 0 || _currLevelIndex >= _currLevels.Count) {
				if (_currLevel <= 0) {
					_currLevel = LevelEditorController.levelModel.id;
				}
				_currLevelIndex = _currLevels.IndexOf(_currLevel);
				if (_currLevelIndex == -1) {
					_currLevelIndex = 0;
					_currLevel = _currLevels[_currLevelIndex];
				}
			} else {
				_currLevel = _currLevels[_currLevelIndex];
			}
			// Only one item is highlighted at a time, so the previously selected item goes back to
			// white.
			if (_currLevelItem != null) {
				_currLevelItem.GetComponent<Image>().color = Color.white;
			}
			_currLevelItem = levelListContent.GetChild(_currLevelIndex).gameObject;
			_currLevelItem.GetComponent<Image>().color = new Color(1f, 235f / 255, 0f);
			if (centerLevelItem) {
				float scrollRectHeight = (levelListScrollRect.transform as RectTransform).rect.height;
				float levelListContentHeight = levelListContent.rect.height;
				float maxValue = levelListContentHeight - scrollRectHeight;
				// Scrolls so the item sits near the middle of the view; with 10 items, a content
				// height of 1000 and a view height of 400, index 5 gives v = 0.5 * 1000 - 200 =
				// 300, which becomes a normalized position of 300 / 600 = 0.5.
				float v = (1f - 1f * _currLevelIndex / _currLevels.Count) * levelListContentHeight - scrollRectHeight * 0.5f;
				v = Mathf.Max(0f, Mathf.Min(v, maxValue));
				levelListScrollRect.verticalNormalizedPosition = v / maxValue;
			}
			int version = LevelEditorController.model.version;
			MTJSONObject json = LevelEditorController.db.ReadLevelData(version, _currLevel);
			inputLevelId.text = LELevelModel.GetLevelId(json).ToString();
			textDiffContent.text = LELevelModel.GetDiffContent(json);
			textMovesNum.text = LELevelModel.GetLevelMoves(json).ToString();
			imageSnapshot.sprite = LevelEditorController.db.ReadLevelSnapshot(version, _currLevel);
			// Refreshing the seeds keeps _currSeed when the new level also has that seed;
			// otherwise the first seed is chosen.
			_currSeeds = LELevelModel.GetAllSeedIds(json);
			UpdateDropdownSeed();
		}

		private void UpdateDropdownSeed() {
			dropdownSeed.ClearOptions();
			if (_currSeeds == null || _currSeeds.Length == 0) {
				_currSeed = -1;
				_currSeedIndex = -1;
				return;
			}
			// A negative seed falls back to the controller's seed, and if that seed is not in the
			// list, to the first seed.
			if (_currSeed < 0) {
				_currSeed = LevelEditorController.levelModel.seedId;
			}
			_currSeedIndex = System.Array.IndexOf(_currSeeds, _currSeed);
			if (_currSeedIndex == -1) {
				_currSeedIndex = 0;
				_currSeed = _currSeeds[_currSeedIndex];
			}
			List<Dropdown.OptionData> options = dropdownSeed.options;
			for (int i = 0, cnt = _currSeeds.Length; i < cnt; ++i) {
				options.Add(new Dropdown.OptionData(_currSeeds[i].ToString()));
			}
			// The dropdown value is set after the options are added, so the index points at an
			// existing option.
			dropdownSeed.value = _currSeedIndex;
			dropdownSeed.RefreshShownValue();
		}

		private IEnumerator HideBlockingPanel() {
			yield return new WaitForSeconds(0.5f);
			blockingPanel.SetActive(false);
		}

		/// <summary>
		/// Waits one frame before loading, then applies the requested level and seed only if that
		/// level exists; the seed index is reset so UpdateDropdownSeed looks the seed up again.
		/// </summary>
		private IEnumerator DelayInit(int level = 0, int seed = -1) {
			yield return null;
			UpdateLevels();
			if (_currLevels.Count > 0) {
				if (level > 0) {
					int index = _currLevels.IndexOf(level);
					if (index != -1) {
						_currLevelIndex = index;
						_currSeed = seed;
						_currSeedIndex = -1;
					}
				}
				UpdateCurrLevel();
			}
			// Input stays blocked for a further 0.5 seconds after the content is filled in.
			yield return HideBlockingPanel();
		}

		private void HideAllLevelListItems() {
			GameObject levelItem = null;
			for (int i = 0, cnt = levelListContent.childCount; i < cnt; ++i) {
				levelItem = levelListContent.GetChild(i).gameObject;
				if (levelItem.activeSelf) {
					levelItem.name = "LevelItem";
					levelItem.SetActive(false); 
				}
			}
		}

		/// <summary>
		/// Builds a bracketed, comma-separated list of the ids of active items shown in red, taking
		/// the text after the "Lv. " prefix.
		/// </summary>
		private string GetChangedLevelsInfo() {
			StringBuilder sb = new StringBuilder();
			sb.Append('[');
			GameObject levelItem = null;
			Text levelText = null;
			for (int i = 0, cnt = levelListContent.childCount; i < cnt; ++i) {
				levelItem = levelListContent.GetChild(i).gameObject;
				if (levelItem.activeSelf) {
					levelText = levelItem.transform.GetChild(0).GetComponent<Text>();
					if (levelText.color == Color.red) {
						sb.Append(levelText.text.Substring("Lv. ".Length));
						sb.Append(", ");
					}
				}
			}
			// A length above 1 means at least one id was added, so the trailing ", " is removed;
			// with no changes the result is "[]".
			if (sb.Length > 1) {
				sb.Length -= 2;
			}
			sb.Append(']');
			return sb.ToString();
		}
	} // LELevelsPanel
}
