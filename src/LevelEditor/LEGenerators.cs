/*
 * Drives the level editor's generator panel, keeping a working list of generator models taken from
 * the shared level model and showing one of them at a time. `Init` loads that list and picks the
 * legacy read-only view or the editable view. In the editable view, a strip of id buttons selects
 * a generator, and five collapsible sections show that generator's element lists as pooled child
 * items. Edits stay in the UI items until `SaveCurrGenerator` copies them back into the selected
 * model, which happens before every switch and on `Save`. `LayoutAllViews` stacks the visible
 * sections, resizes this panel and tells the parent config panel to relayout.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace LevelEditor
{
    /// <summary>
    /// Child items in every list are pooled: the active ones always form a prefix of the parent's
    /// children, and spare inactive ones named "item" sit after them. The add, remove, show and
    /// size methods below all depend on that ordering.
    /// </summary>
    public class LEGenerators : MonoBehaviour
    {
        public Toggle toggleUseOldData;
        public RectTransform ctrlButtons;
        public ScrollRect idsScrollRect;
        public RectTransform idItems;
        public RectTransform defaultView;
        public RectTransform defaultItems;
        public ScrollRect defaultItemsScrollRect;
        public RectTransform presetQueueView;
        public RectTransform presetQueueItems;
        public ScrollRect presetQueueItemsScrollRect;
        public RectTransform roundView;
        public RectTransform roundItems;
        public ScrollRect roundItemsScrollRect;
        public RectTransform elimView;
        public RectTransform elimItems;
        public ScrollRect elimItemsScrollRect;
        public RectTransform keepView;
        public RectTransform keepItems;
        public ScrollRect keepItemsScrollRect;

        /// <summary>
        /// Sections in the order `LayoutAllViews` stacks them top to bottom. Lets selection and
        /// legacy mode show or hide all of them at once.
        /// </summary>
        private List<RectTransform> _allToggleViews;
        /// <summary>
        /// Working copy of the generator list. Adding or removing generators changes only this list
        /// until `Save` hands it to the level model as an array.
        /// </summary>
        private List<LEGeneratorModel> _models;
        /// <summary>
        /// Position in `_models` of the generator shown in the sections, or -1 for none.
        /// `SaveCurrGenerator` writes the UI into the model at this index, so it must still point
        /// at the generator the UI was filled from.
        /// </summary>
        private int _currIndex;

        // Awake is called when the script instance is being loaded.
        private void Awake()
        {
            // Insertion order is layout order, so reordering these lines reorders the sections on
            // screen.
            _allToggleViews = new List<RectTransform>();
            _allToggleViews.Add(defaultView);
            _allToggleViews.Add(presetQueueView);
            _allToggleViews.Add(roundView);
            _allToggleViews.Add(elimView);
            _allToggleViews.Add(keepView);
            // The list never grows after this, so its capacity is trimmed to the five entries.
            _allToggleViews.Capacity = _allToggleViews.Count;
        }

        /// <summary>
        /// Entry point called from outside once the level model is ready. The choice of view comes
        /// from the level model's legacy flag, not from the toggle's current state.
        /// </summary>
        public void Init()
        {
            LELevelModel levelModel = LevelEditorController.levelModel;
            LEGeneratorModel[] generators = levelModel.GetGenerators();
            if (generators != null)
            {
                // The list is built from the array so that later Add and RemoveAt calls leave the
                // returned array unchanged. A null array gives an empty list.
                _models = new List<LEGeneratorModel>(generators);
            }
            else
            {
                _models = new List<LEGeneratorModel>();
            }
            if (levelModel.IsOldGeneratorsEnabled())
            {
                ShowOldView();
            }
            else
            {
                ShowNewView();
            }
        }

        /// <summary>
        /// Writes back only when the legacy toggle is off. In legacy mode the level model's
        /// generators are left exactly as loaded.
        /// </summary>
        public void Save()
        {
            if (!toggleUseOldData.isOn)
            {
                // The selected generator's UI is flushed into `_models` before the array is built;
                // otherwise its latest edits would be missing from what is stored.
                LevelEditorController.levelModel.DisableOldGenerators();
                SaveCurrGenerator();
                LevelEditorController.levelModel.SetGenerators(_models.ToArray());
            }
        }

        /// <summary>
        /// Only the switch to off is handled, which leaves legacy mode for the editable view.
        /// </summary>
        public void OnToggleUseOldDataValueChanged(bool isOn)
        {
            if (!isOn)
            {
                ShowNewView();
            }
        }

        public void OnButtonIdClick(RectTransform target)
        {
            // Id buttons are matched to generators by their position under `idItems`, which
            // `UpdateIds` keeps equal to the index in `_models`. Clicking the already selected id
            // does nothing, so no redundant save and reload occurs.
            int index = target.GetSiblingIndex();
            if (_currIndex == index)
            {
                return;
            }
            ShowGenerator(index);
        }

        /// <summary>
        /// Shared handler for the title toggle of all five sections; the section is identified by
        /// the toggle's parent transform.
        /// </summary>
        public void OnViewToggleValueChanged(Toggle target)
        {
            LEGeneratorModel model = _models[_currIndex];
            RectTransform view = target.transform.parent as RectTransform;
            if (view == defaultView)
            {
                // `UpdateXView` and `ShowGenerator` set `titleToggle.isOn` from the model, which
                // can raise this handler again. Comparing with the model first turns those echoes
                // into no-ops instead of rebuilding the section twice.
                if (model.defaultEnabled == target.isOn)
                {
                    return;
                }
                // Turning a section off only flips the flag. `SaveCurrGenerator` skips disabled
                // sections, so the element list stored in that section's model is left as it was
                // last saved.
                model.defaultEnabled = target.isOn;
                UpdateDefaultView(model.defaultEnabled, model.def);
            }
            else if (view == presetQueueView)
            {
                if (model.presetQueueEnabled == target.isOn)
                {
                    return;
                }
                model.presetQueueEnabled = target.isOn;
                UpdatePresetQueueView(model.presetQueueEnabled, model.presetQueue);
            }
            else if (view == roundView)
            {
                if (model.roundEnabled == target.isOn)
                {
                    return;
                }
                model.roundEnabled = target.isOn;
                UpdateRoundView(model.roundEnabled, model.round);
            }
            else if (view == elimView)
            {
                if (model.elimEnabled == target.isOn)
                {
                    return;
                }
                model.elimEnabled = target.isOn;
                UpdateElimView(model.elimEnabled, model.elim);
            }
            else if (view == keepView)
            {
                if (model.keepEnabled == target.isOn)
                {
                    return;
                }
                model.keepEnabled = target.isOn;
                UpdateKeepView(model.keepEnabled, model.keep);
            }
            // Always relayouts, because opening or closing a section changes its height and
            // therefore the positions of the sections below it.
            LayoutAllViews();
        }

        public void OnButtonAddGeneratorClick()
        {
            // The new id is one more than the id of the last generator in the list, not the
            // largest id. For example, ids [1, 2, 5] give 6, and an empty list gives 1.
            int index = _models.Count - 1;
            int id = index < 0 ? 1 : _models[index].id + 1;
            _models.Add(new LEGeneratorModel(id));
            index++;
            // `UpdateIds` rebuilds the id strip and scrolls toward the new index, and
            // `ShowGenerator` then saves the old selection and moves the highlight.
            UpdateIds(index);
            ShowGenerator(index);
        }

        public void OnButtonRemoveGeneratorClick()
        {
            // Does nothing when no generator is selected, e.g. while `_currIndex` is -1.
            if (_currIndex < 0 || _currIndex >= _models.Count)
            {
                return;
            }
            _models.RemoveAt(_currIndex);
            int index = -1;
            if (_models.Count > 0)
            {
                // Selection stays at the same position, which is now the next generator, or moves
                // back one when the last was removed. For example, removing index 2 of 3 selects
                // index 1; removing the only generator gives -1, which hides all sections.
                index = _currIndex < _models.Count ? _currIndex : _currIndex - 1;
            }
            // Cleared before `ShowGenerator` so its `SaveCurrGenerator` call does nothing. The UI
            // still holds the removed generator's data, and `_currIndex` would now point at a
            // different model or past the end.
            _currIndex = -1;
            UpdateIds(index);
            ShowGenerator(index);
        }

        public void OnButtonAddDefaultElementClick()
        {
            // Scans from the end for the last active item; `i` becomes the first slot after it.
            // For example, children [on, on, off] give i = 2, so the spare child 2 is reused.
            int i = 0;
            for (int n = defaultItems.childCount - 1; n >= 0; n--)
            {
                if (defaultItems.GetChild(n).gameObject.activeSelf)
                {
                    i = n + 1;
                    break;
                }
            }
            LEGenDefaultElem elem = null;
            if (i < defaultItems.childCount)
            {
                elem = defaultItems.GetChild(i).GetComponent<LEGenDefaultElem>();
            }
            else
            {
                // When every child is active, the last one is cloned and appended, so i equals the
                // new child's index. The clone's model is reset below, so its copied values are
                // discarded.
                elem = defaultItems.GetChild(i - 1).GetComponent<LEGenDefaultElem>();
                elem = Instantiate(elem);
                elem.transform.SetParent(defaultItems, false);
            }
            elem.name = "item" + i;
            elem.gameObject.SetActive(true);
            elem.model.Reset();
            elem.UpdateView();
            UpdateDefaultItemsSize();
            // Scrolls to the bottom so the new item is visible.
            defaultItemsScrollRect.verticalNormalizedPosition = 0;
        }

        /// <summary>
        /// Hides one item while keeping active items as a prefix with consecutive names.
        /// </summary>
        public void OnButtonRemoveDefaultElementClick(RectTransform target)
        {
            // Items after the target shift down one position once it is moved to the end, so their
            // names are renumbered. For example, removing item1 from item0..item3 renames item2 to
            // "item1" and item3 to "item2". The loop stops at the first inactive spare.
            for (int n1 = target.GetSiblingIndex() + 1, n2 = defaultItems.childCount; n1 < n2; n1++)
            {
                GameObject item = defaultItems.GetChild(n1).gameObject;
                if (!item.activeSelf)
                {
                    break;
                }
                item.name = "item" + (n1 - 1);
            }
            target.name = "item";
            // Moving the item to the end before it is deactivated keeps the pool ordering that the
            // add, size and save loops depend on.
            target.SetAsLastSibling();
            target.gameObject.SetActive(false);            
            UpdateDefaultItemsSize();
        }
        
        /// <summary>
        /// Same pooled add as the default section, for the preset queue list.
        /// </summary>
        public void OnButtonAddPresetQueueElementClick()
        {
            int i = 0;
            for (int n = presetQueueItems.childCount - 1; n >= 0; n--)
            {
                if (presetQueueItems.GetChild(n).gameObject.activeSelf)
                {
                    i = n + 1;
                    break;
                }
            }
            LEGenPresetQueueElem elem = null;
            if (i < presetQueueItems.childCount)
            {
                elem = presetQueueItems.GetChild(i).GetComponent<LEGenPresetQueueElem>();
            }
            else
            {
                elem = presetQueueItems.GetChild(i - 1).GetComponent<LEGenPresetQueueElem>();
                elem = Instantiate(elem);
                elem.transform.SetParent(presetQueueItems, false);
            }
            elem.name = "item" + i;
            elem.gameObject.SetActive(true);
            elem.model.Reset();
            elem.UpdateView();
            UpdatePresetQueueItemsSize();
            presetQueueItemsScrollRect.verticalNormalizedPosition = 0;
        }
        
        /// <summary>
        /// Same renumber, move-to-end and hide as the default section's remove.
        /// </summary>
        public void OnButtonRemovePresetQueueElementClick(RectTransform target)
        {
            for (int n1 = target.GetSiblingIndex() + 1, n2 = presetQueueItems.childCount; n1 < n2; n1++)
            {
                GameObject item = presetQueueItems.GetChild(n1).gameObject;
                if (!item.activeSelf)
                {
                    break;
                }
                item.name = "item" + (n1 - 1);
            }
            target.name = "item";
            target.SetAsLastSibling();
            target.gameObject.SetActive(false);            
            UpdatePresetQueueItemsSize();
        }

        /// <summary>
        /// Same pooled add as the default section, for the round list.
        /// </summary>
        public void OnButtonAddRoundElementClick()
        {
            int i = 0;
            for (int n = roundItems.childCount - 1; n >= 0; n--)
            {
                if (roundItems.GetChild(n).gameObject.activeSelf)
                {
                    i = n + 1;
                    break;
                }
            }
            LEGenRoundElem elem = null;
            if (i < roundItems.childCount)
            {
                elem = roundItems.GetChild(i).GetComponent<LEGenRoundElem>();
            }
            else
            {
                elem = roundItems.GetChild(i - 1).GetComponent<LEGenRoundElem>();
                elem = Instantiate(elem);
                elem.transform.SetParent(roundItems, false);
            }
            elem.name = "item" + i;
            elem.gameObject.SetActive(true);
            elem.model.Reset();
            elem.UpdateView();
            UpdateRoundItemsSize();
            roundItemsScrollRect.verticalNormalizedPosition = 0;
        }
        
        /// <summary>
        /// Same remove as the default section, applied to the round list.
        /// </summary>
        public void OnButtonRemoveRoundElementClick(RectTransform target)
        {
            for (int n1 = target.GetSiblingIndex() + 1, n2 = roundItems.childCount; n1 < n2; n1++)
            {
                GameObject item = roundItems.GetChild(n1).gameObject;
                if (!item.activeSelf)
                {
                    break;
                }
                item.name = "item" + (n1 - 1);
            }
            target.name = "item";
            target.SetAsLastSibling();
            target.gameObject.SetActive(false);            
            UpdateRoundItemsSize();
        }

        /// <summary>
        /// Same pooled add as the default section, for the elim list.
        /// </summary>
        public void OnButtonAddElimElementClick()
        {
            int i = 0;
            for (int n = elimItems.childCount - 1; n >= 0; n--)
            {
                if (elimItems.GetChild(n).gameObject.activeSelf)
                {
                    i = n + 1;
                    break;
                }
            }
            LEGenElimElem elem = null;
            if (i < elimItems.childCount)
            {
                elem = elimItems.GetChild(i).GetComponent<LEGenElimElem>();
            }
            else
            {
                elem = elimItems.GetChild(i - 1).GetComponent<LEGenElimElem>();
                elem = Instantiate(elem);
                elem.transform.SetParent(elimItems, false);
            }
            elem.name = "item" + i;
            elem.gameObject.SetActive(true);
            elem.model.Reset();
            elem.UpdateView();
            UpdateElimItemsSize();
            elimItemsScrollRect.verticalNormalizedPosition = 0;
        }

        /// <summary>
        /// Same remove as the default section, applied to the elim list.
        /// </summary>
        public void OnButtonRemoveElimElementClick(RectTransform target)
        {
            for (int n1 = target.GetSiblingIndex() + 1, n2 = elimItems.childCount; n1 < n2; n1++)
            {
                GameObject item = elimItems.GetChild(n1).gameObject;
                if (!item.activeSelf)
                {
                    break;
                }
                item.name = "item" + (n1 - 1);
            }
            target.name = "item";
            target.SetAsLastSibling();
            target.gameObject.SetActive(false);            
            UpdateElimItemsSize();
        }

        /// <summary>
        /// Same pooled add as the default section, for the keep list.
        /// </summary>
        public void OnButtonAddKeepElementClick()
        {
            int i = 0;
            for (int n = keepItems.childCount - 1; n >= 0; n--)
            {
                if (keepItems.GetChild(n).gameObject.activeSelf)
                {
                    i = n + 1;
                    break;
                }
            }
            LEGenKeepElem elem = null;
            if (i < keepItems.childCount)
            {
                elem = keepItems.GetChild(i).GetComponent<LEGenKeepElem>();
            }
            else
            {
                elem = keepItems.GetChild(i - 1).GetComponent<LEGenKeepElem>();
                elem = Instantiate(elem);
                elem.transform.SetParent(keepItems, false);
            }
            elem.name = "item" + i;
            elem.gameObject.SetActive(true);
            elem.model.Reset();
            elem.UpdateView();
            UpdateKeepItemsSize();
            keepItemsScrollRect.verticalNormalizedPosition = 0;
        }
        
        /// <summary>
        /// Same remove as the default section, applied to the keep list.
        /// </summary>
        public void OnButtonRemoveKeepElementClick(RectTransform target)
        {
            for (int n1 = target.GetSiblingIndex() + 1, n2 = keepItems.childCount; n1 < n2; n1++)
            {
                GameObject item = keepItems.GetChild(n1).gameObject;
                if (!item.activeSelf)
                {
                    break;
                }
                item.name = "item" + (n1 - 1);
            }
            target.name = "item";
            target.SetAsLastSibling();
            target.gameObject.SetActive(false);            
            UpdateKeepItemsSize();
        }

        /// <summary>
        /// Rebuilds the id button strip from `_models`, highlights `_currIndex`, and optionally
        /// scrolls so that `showIndex` is near the middle of the viewport. The default of -1 leaves
        /// the scroll position alone.
        /// </summary>
        private void UpdateIds(int showIndex = -1)
        {
            Color normalColor = Color.white;
            // Selection highlight colour; `ShowGenerator` builds the same colour, so changes must
            // be made in both places.
            Color selectedColor = new Color(255.0f / 255, 235.0f / 255, 0);
            RectTransform item = null;
            int length1 = _models.Count;
            for (int i = 0, length2 = length1; i < length2; i++)
            {
                if (idItems.childCount > i)
                {
                    item = idItems.GetChild(i) as RectTransform;
                }
                else
                {
                    // Extra buttons are cloned from the previous button in this loop, so at least
                    // one child must already exist under `idItems`.
                    item = Instantiate(item);
                    item.SetParent(idItems, false);
                }
                item.gameObject.SetActive(true);
                item.name = "item" + i;
                item.GetComponentInChildren<Text>().text = _models[i].id.ToString();
                item.GetComponent<Image>().color = i == _currIndex ? selectedColor : normalColor;
            }
            // Buttons beyond the model count are kept as hidden spares with the normal colour,
            // ready for reuse.
            for (int i = length1, length2 = idItems.childCount; i < length2; i++)
            {
                GameObject item2 = idItems.GetChild(i).gameObject;
                item2.name = "item";
                item2.GetComponent<Image>().color = normalColor;
                item2.SetActive(false);
            }
            Vector2 idsSize = idItems.sizeDelta;
            // Each id takes 80 units of width, less 20 at the end, so 3 ids give 3 * 80 - 20 =
            // 220.
            idsSize.x = length1 > 0 ? length1 * 80 - 20 : 0;
            idItems.sizeDelta = idsSize;
            UpdateScrollable(idsScrollRect, idItems);
            if (showIndex != -1)
            {
                float viewW = (idsScrollRect.transform as RectTransform).rect.width;
                float contentW = idsSize.x;
                float viewContentDelta = contentW - viewW;
                // Places the target's start offset half a viewport to the left. For example,
                // showIndex 2 of 5 with content 380 wide and viewport 200 gives 2/5 * 380 - 100 =
                // 52. The value is clamped to 0..180 and normalised to 52/180 ≈ 0.29.
                float posX = 1.0f * showIndex / length1 * contentW - viewW * 0.5f;
                posX = Mathf.Max(0, Mathf.Min(posX, viewContentDelta));
                idsScrollRect.horizontalNormalizedPosition = posX / viewContentDelta;
            }
        }
        
        /// <summary>
        /// Fills the default section's pooled items from the model, then applies the enabled state.
        /// A null model leaves the items untouched and only shows or hides the content.
        /// </summary>
        private void UpdateDefaultView(bool enabled, LEGenDefaultModel model)
        {
            Toggle titleToggle = defaultView.Find("ToggleTitle").GetComponent<Toggle>();
            RectTransform content = defaultView.Find("Content") as RectTransform;
            if (model != null)
            {
                LEGenDefaultElem elem = null;
                int length1 = model.elementCount;
                for (int i = 0, length2 = length1; i < length2; i++)
                {
                    if (defaultItems.childCount > i)
                    {
                        elem = defaultItems.GetChild(i).GetComponent<LEGenDefaultElem>();
                    }
                    else
                    {
                        elem = Instantiate(elem);
                        elem.transform.SetParent(defaultItems, false);
                    }
                    elem.name = "item" + i;
                    elem.gameObject.SetActive(true);
                    // Each UI item holds its own element model. Values are copied in here and
                    // copied back only by `SaveCurrGenerator`.
                    elem.model.CopyFrom(model.GetElementAt(i));
                    elem.UpdateView();
                }
                for (int i = length1, length2 = defaultItems.childCount; i < length2; i++)
                {
                    GameObject item = defaultItems.GetChild(i).gameObject;
                    item.name = "item";
                    item.SetActive(false);
                }
                UpdateDefaultItemsSize();
                // A vertical position of 1 resets the list to the top whenever another generator
                // is shown.
                defaultItemsScrollRect.verticalNormalizedPosition = 1;
            }
            titleToggle.isOn = enabled;
            content.gameObject.SetActive(enabled);
        }

        /// <summary>
        /// Height of the default list from the count of active items. The backward scan finds the
        /// end of the active prefix. For example, 3 active items give 3 * 220 - 10 = 650, and none
        /// gives 0.
        /// </summary>
        private void UpdateDefaultItemsSize()
        {
            int i = defaultItems.childCount;
            for (; i > 0 && !defaultItems.GetChild(i - 1).gameObject.activeSelf; i--)
            {
            }
            Vector2 contentSize = defaultItems.sizeDelta;
            contentSize.y = i > 0 ? i * 220 - 10 : 0;
            defaultItems.sizeDelta = contentSize;
            UpdateScrollable(defaultItemsScrollRect, defaultItems);
        }

        /// <summary>
        /// Same pooled fill as the default section, plus the cycles input field.
        /// </summary>
        private void UpdatePresetQueueView(bool enabled, LEGenPresetQueueModel model)
        {
            Toggle titleToggle = presetQueueView.Find("ToggleTitle").GetComponent<Toggle>();
            RectTransform content = presetQueueView.Find("Content") as RectTransform;
            if (model != null)
            {
                // The cycles field is written here and read back in SaveCurrGenerator, where
                // text that is not an integer counts as 1.
                InputField cycles = content.transform.Find("TextCycles/InputCycles").GetComponent<InputField>();
                cycles.text = model.cycles.ToString();
                LEGenPresetQueueElem elem = null;
                int length1 = model.elementCount;
                for (int i = 0, length2 = length1; i < length2; i++)
                {
                    if (presetQueueItems.childCount > i)
                    {
                        elem = presetQueueItems.GetChild(i).GetComponent<LEGenPresetQueueElem>();
                    }
                    else
                    {
                        elem = Instantiate(elem);
                        elem.transform.SetParent(presetQueueItems, false);
                    }
                    elem.name = "item" + i;
                    elem.gameObject.SetActive(true);
                    elem.model.CopyFrom(model.GetElementAt(i));
                    elem.UpdateView();
                }
                for (int i = length1, length2 = presetQueueItems.childCount; i < length2; i++)
                {
                    GameObject item = presetQueueItems.GetChild(i).gameObject;
                    item.name = "item";
                    item.SetActive(false);
                }
                UpdatePresetQueueItemsSize();
                presetQueueItemsScrollRect.verticalNormalizedPosition = 1;
            }
            titleToggle.isOn = enabled;
            content.gameObject.SetActive(enabled);
        }
        
        /// <summary>
        /// Preset queue items are 110 tall, so 3 items give 3 * 110 - 10 = 320.
        /// </summary>
        private void UpdatePresetQueueItemsSize()
        {
            int i = presetQueueItems.childCount;
            for (; i > 0 && !presetQueueItems.GetChild(i - 1).gameObject.activeSelf; i--)
            {
            }
            Vector2 contentSize = presetQueueItems.sizeDelta;
            contentSize.y = i > 0 ? i * 110 - 10 : 0;
            presetQueueItems.sizeDelta = contentSize;
            UpdateScrollable(presetQueueItemsScrollRect, presetQueueItems);
        }

        /// <summary>
        /// Same pooled fill as the default section, for the round list.
        /// </summary>
        private void UpdateRoundView(bool enabled, LEGenRoundModel model)
        {
            Toggle titleToggle = roundView.Find("ToggleTitle").GetComponent<Toggle>();
            RectTransform content = roundView.Find("Content") as RectTransform;
            if (model != null)
            {
                LEGenRoundElem elem = null;
                int length1 = model.elementCount;
                for (int i = 0, length2 = length1; i < length2; i++)
                {
                    if (roundItems.childCount > i)
                    {
                        elem = roundItems.GetChild(i).GetComponent<LEGenRoundElem>();
                    }
                    else
                    {
                        elem = Instantiate(elem);
                        elem.transform.SetParent(roundItems, false);
                    }
                    elem.name = "item" + i;
                    elem.gameObject.SetActive(true);
                    elem.model.CopyFrom(model.GetElementAt(i));
                    elem.UpdateView();
                }
                for (int i = length1, length2 = roundItems.childCount; i < length2; i++)
                {
                    GameObject item = roundItems.GetChild(i).gameObject;
                    item.name = "item";
                    item.SetActive(false);
                }
                UpdateRoundItemsSize();
                roundItemsScrollRect.verticalNormalizedPosition = 1;
            }
            titleToggle.isOn = enabled;
            content.gameObject.SetActive(enabled);
        }
        
        /// <summary>
        /// Same 220-per-item sizing as the default list.
        /// </summary>
        private void UpdateRoundItemsSize()
        {
            int i = roundItems.childCount;
            for (; i > 0 && !roundItems.GetChild(i - 1).gameObject.activeSelf; i--)
            {
            }
            Vector2 contentSize = roundItems.sizeDelta;
            contentSize.y = i > 0 ? i * 220 - 10 : 0;
            roundItems.sizeDelta = contentSize;
            UpdateScrollable(roundItemsScrollRect, roundItems);
        }

        /// <summary>
        /// Same pooled fill as the default section, for the elim list.
        /// </summary>
        private void UpdateElimView(bool enabled, LEGenElimModel model)
        {
            Toggle titleToggle = elimView.Find("ToggleTitle").GetComponent<Toggle>();
            RectTransform content = elimView.Find("Content") as RectTransform;
            if (model != null)
            {
                LEGenElimElem elem = null;
                int length1 = model.elementCount;
                for (int i = 0, length2 = length1; i < length2; i++)
                {
                    if (elimItems.childCount > i)
                    {
                        elem = elimItems.GetChild(i).GetComponent<LEGenElimElem>();
                    }
                    else
                    {
                        elem = Instantiate(elem);
                        elem.transform.SetParent(elimItems, false);
                    }
                    elem.name = "item" + i;
                    elem.gameObject.SetActive(true);
                    elem.model.CopyFrom(model.GetElementAt(i));
                    elem.UpdateView();
                }
                for (int i = length1, length2 = elimItems.childCount; i < length2; i++)
                {
                    GameObject item = elimItems.GetChild(i).gameObject;
                    item.name = "item";
                    item.SetActive(false);
                }
                UpdateElimItemsSize();
                elimItemsScrollRect.verticalNormalizedPosition = 1;
            }
            titleToggle.isOn = enabled;
            content.gameObject.SetActive(enabled);
        }

        /// <summary>
        /// Same 220-per-item sizing as the default list.
        /// </summary>
        private void UpdateElimItemsSize()
        {
            int i = elimItems.childCount;
            for (; i > 0 && !elimItems.GetChild(i - 1).gameObject.activeSelf; i--)
            {
            }
            Vector2 contentSize = elimItems.sizeDelta;
            contentSize.y = i > 0 ? i * 220 - 10 : 0;
            elimItems.sizeDelta = contentSize;
            UpdateScrollable(elimItemsScrollRect, elimItems);
        }

        /// <summary>
        /// Same pooled fill as the default section, for the keep list.
        /// </summary>
        private void UpdateKeepView(bool enabled, LEGenKeepModel model)
        {
            Toggle titleToggle = keepView.Find("ToggleTitle").GetComponent<Toggle>();
            RectTransform content = keepView.Find("Content") as RectTransform;
            if (model != null)
            {
                LEGenKeepElem elem = null;
                int length1 = model.elementCount;
                for (int i = 0, length2 = length1; i < length2; i++)
                {
                    if (keepItems.childCount > i)
                    {
                        elem = keepItems.GetChild(i).GetComponent<LEGenKeepElem>();
                    }
                    else
                    {
                        elem = Instantiate(elem);
                        elem.transform.SetParent(keepItems, false);
                    }
                    elem.name = "item" + i;
                    elem.gameObject.SetActive(true);
                    elem.model.CopyFrom(model.GetElementAt(i));
                    elem.UpdateView();
                }
                for (int i = length1, length2 = keepItems.childCount; i < length2; i++)
                {
                    GameObject item = keepItems.GetChild(i).gameObject;
                    item.name = "item";
                    item.SetActive(false);
                }
                UpdateKeepItemsSize();
                keepItemsScrollRect.verticalNormalizedPosition = 1;
            }
            titleToggle.isOn = enabled;
            content.gameObject.SetActive(enabled);
        }

        /// <summary>
        /// Same 220-per-item sizing as the default list.
        /// </summary>
        private void UpdateKeepItemsSize()
        {
            int i = keepItems.childCount;
            for (; i > 0 && !keepItems.GetChild(i - 1).gameObject.activeSelf; i--)
            {
            }
            Vector2 contentSize = keepItems.sizeDelta;
            contentSize.y = i > 0 ? i * 220 - 10 : 0;
            keepItems.sizeDelta = contentSize;
            UpdateScrollable(keepItemsScrollRect, keepItems);
        }

        /// <summary>
        /// Switches the sections to the generator at `index`, or hides them all for an out-of-range
        /// index such as -1.
        /// </summary>
        private void ShowGenerator(int index)
        {
            // Must run while `_currIndex` still names the generator the UI was filled from;
            // otherwise pending edits would be lost or written into the new selection.
            SaveCurrGenerator();
            if (_currIndex >= 0 && _currIndex < _models.Count)
            {
                idItems.GetChild(_currIndex).GetComponent<Image>().color = Color.white;
            }
            _currIndex = index;
            // True only when the new index is a valid position in `_models`.
            bool downloaded = _currIndex >= 0 && _currIndex < _models.Count;
            for (int i = 0, length = _allToggleViews.Count; i < length; i++)
            {
                _allToggleViews[i].gameObject.SetActive(downloaded);
            }
            if (downloaded)
            {
                idItems.GetChild(_currIndex).GetComponent<Image>().color = new Color(255.0f / 255, 235.0f / 255, 0);
                LEGeneratorModel model = _models[index];
                UpdateDefaultView(model.defaultEnabled, model.def);
                UpdatePresetQueueView(model.presetQueueEnabled, model.presetQueue);
                UpdateRoundView(model.roundEnabled, model.round);
                UpdateElimView(model.elimEnabled, model.elim);
                UpdateKeepView(model.keepEnabled, model.keep);
            }
            LayoutAllViews();
        }

        /// <summary>
        /// Copies the active UI items of each enabled section into the selected model's element
        /// lists. Existing element models are reused by index, new ones are appended when the UI
        /// has more, and surplus ones are trimmed. For example, a model with 4 elements and 2
        /// active items keeps 2 after the trim.
        /// </summary>
        private void SaveCurrGenerator()
        {
            if (_currIndex < 0 || _currIndex >= _models.Count)
            {
                return;
            }
            LEGeneratorModel model = _models[_currIndex];
            if (model.defaultEnabled)
            {
                LEGenDefaultModel def = model.def;
                int i = 0;
                // `i` survives the loop as the count of active items, because active items form a
                // prefix.
                for (int n = defaultItems.childCount; i < n; i++)
                {
                    GameObject item = defaultItems.GetChild(i).gameObject;
                    if (!item.activeSelf)
                    {
                        break;
                    }
                    LEGenDefaultElemModel elem = def.GetElementAt(i);
                    if (elem == null)
                    {
                        elem = new LEGenDefaultElemModel();
                        def.AddElement(elem);
                    }
                    elem.CopyFrom(item.GetComponent<LEGenDefaultElem>().model);
                }
                // Trims from the end down to `i`, so each RemoveElementAt index stays valid.
                for (int n = def.elementCount - 1; n >= i; n--)
                {
                    def.RemoveElementAt(n);
                }
            }
            if (model.presetQueueEnabled)
            {
                LEGenPresetQueueModel presetQueue = model.presetQueue;
                InputField cycles = presetQueueView.Find("Content/TextCycles/InputCycles").GetComponent<InputField>();
                int cycleTimes;
                // Text that is not an integer, including empty text, is stored as 1 cycle.
                presetQueue.cycles = int.TryParse(cycles.text, out cycleTimes) ? cycleTimes : 1;
                int i = 0;
                for (int n = presetQueueItems.childCount; i < n; i++)
                {
                    GameObject item = presetQueueItems.GetChild(i).gameObject;
                    if (!item.activeSelf)
                    {
                        break;
                    }
                    LEGenPresetQueueElemModel elem = presetQueue.GetElementAt(i);
                    if (elem == null)
                    {
                        elem = new LEGenPresetQueueElemModel();
                        presetQueue.AddElement(elem);
                    }
                    elem.CopyFrom(item.GetComponent<LEGenPresetQueueElem>().model);
                }
                for (int n = presetQueue.elementCount - 1; n >= i; n--)
                {
                    presetQueue.RemoveElementAt(n);
                }
            }
            if (model.roundEnabled)
            {
                LEGenRoundModel round = model.round;
                int i = 0;
                for (int n = roundItems.childCount; i < n; i++)
                {
                    GameObject item = roundItems.GetChild(i).gameObject;
                    if (!item.activeSelf)
                    {
                        break;
                    }
                    LEGenRoundElemModel elem = round.GetElementAt(i);
                    if (elem == null)
                    {
                        elem = new LEGenRoundElemModel();
                        round.AddElement(elem);
                    }
                    elem.CopyFrom(item.GetComponent<LEGenRoundElem>().model);
                }
                for (int n = round.elementCount - 1; n >= i; n--)
                {
                    round.RemoveElementAt(n);
                }
            }
            if (model.elimEnabled)
            {
                LEGenElimModel elim = model.elim;
                int i = 0;
                for (int n = elimItems.childCount; i < n; i++)
                {
                    GameObject item = elimItems.GetChild(i).gameObject;
                    if (!item.activeSelf)
                    {
                        break;
                    }
                    LEGenElimElemModel elem = elim.GetElementAt(i);
                    if (elem == null)
                    {
                        elem = new LEGenElimElemModel();
                        elim.AddElement(elem);
                    }
                    elem.CopyFrom(item.GetComponent<LEGenElimElem>().model);
                }
                for (int n = elim.elementCount - 1; n >= i; n--)
                {
                    elim.RemoveElementAt(n);
                }
            }
            if (model.keepEnabled)
            {
                LEGenKeepModel keep = model.keep;
                int i = 0;
                for (int n = keepItems.childCount; i < n; i++)
                {
                    GameObject item = keepItems.GetChild(i).gameObject;
                    if (!item.activeSelf)
                    {
                        break;
                    }
                    LEGenKeepElemModel elem = keep.GetElementAt(i);
                    if (elem == null)
                    {
                        elem = new LEGenKeepElemModel();
                        keep.AddElement(elem);
                    }
                    elem.CopyFrom(item.GetComponent<LEGenKeepElem>().model);
                }
                for (int n = keep.elementCount - 1; n >= i; n--)
                {
                    keep.RemoveElementAt(n);
                }
            }
        }

        /// <summary>
        /// Stacks the control buttons and the visible sections from the top with 20-unit gaps, then
        /// sets this panel's height. In legacy mode only a fixed height of 100 is used. For
        /// example, buttons 60 tall and sections of 300 and 50 give 50 + 60 + 20 + 300 + 20 + 50 +
        /// 20 = 520. That is raised to the 1300 minimum.
        /// </summary>
        private void LayoutAllViews()
        {
            float height = 0;
            if (toggleUseOldData.gameObject.activeSelf)
            {
                height = 100;
            }
            else
            {
                height = 50;
                Vector3 pos = ctrlButtons.localPosition;
                pos.y = -height;
                ctrlButtons.localPosition = pos;
                height += ctrlButtons.sizeDelta.y;
                for (int i = 0, n = _allToggleViews.Count; i < n; i++)
                {
                    RectTransform toggleView = _allToggleViews[i];
                    float viewHeight = GetToggleViewHeight(toggleView);
                    // Hidden sections return 0 and are skipped, so they take no gap.
                    if (viewHeight <= 0)
                    {
                        continue;
                    }
                    height += 20;
                    pos = toggleView.localPosition;
                    pos.y = -height;
                    toggleView.localPosition = pos;
                    height += viewHeight;
                }
                height += 20;
                if (height <= 1300)
                {
                    height = 1300;
                }
            }
            RectTransform rt = transform as RectTransform;
            Vector2 size = rt.sizeDelta;
            // Heights are compared as integers, and the parent panel is relaid out only on a real
            // change. This avoids relayout work on every toggle and keeps small float differences
            // from counting as a change.
            if (((int) size.y) != ((int) height))
            {
                size.y = height;
                rt.sizeDelta = size;
                LELevelConfigPanel.current.LayoutAllViews();                
            }
        }

        /// <summary>
        /// A hidden section counts as 0 tall, an open one as its full rect height, and a collapsed
        /// one as just its title toggle's height.
        /// </summary>
        private float GetToggleViewHeight(RectTransform view)
        {
            if (!view.gameObject.activeSelf)
            {
                return 0;
            }
            Toggle toggle = view.Find("ToggleTitle").GetComponent<Toggle>();
            if (toggle.isOn)
            {
                return view.rect.height;
            }
            return (toggle.transform as RectTransform).rect.height;
        }

        /// <summary>
        /// Legacy mode shows the toggle with the level model's legacy generator ids joined by
        /// commas, for example "IDs: 3,5". The buttons and sections are hidden, so nothing can be
        /// edited.
        /// </summary>
        private void ShowOldView()
        {
            toggleUseOldData.isOn = true;
            toggleUseOldData.gameObject.SetActive(true);
            Text t = toggleUseOldData.transform.Find("TextIds").GetComponent<Text>();
            int[] ids = LevelEditorController.levelModel.GetOldGeneratorIds();
            if (ids != null)
            {
                t.text = "IDs: " + string.Join(",", Array.ConvertAll(ids, Convert.ToString));
            }
            else
            {
                t.text = "IDs:";
            }
            ctrlButtons.gameObject.SetActive(false);
            for (int i = 0, n = _allToggleViews.Count; i < n; i++)
            {
                _allToggleViews[i].gameObject.SetActive(false);
            }
            LayoutAllViews();
        }
        
        private void ShowNewView()
        {
            // The parent panel is told first, before this panel's own controls change.
            LELevelConfigPanel.current.OnNewGeneratorsEnabled();
            toggleUseOldData.isOn = false;
            toggleUseOldData.gameObject.SetActive(false);
            ctrlButtons.gameObject.SetActive(true);
            // Reset so the save inside `ShowGenerator` does nothing, since the UI does not yet
            // reflect any model. `UpdateIds(0)` also highlights nothing and scrolls to the start.
            _currIndex = -1;
            UpdateIds(0);
            if (_models.Count > 0)
            {
                ShowGenerator(0);
            }
            else
            {
                ShowGenerator(-1);
            }
        }

        /// <summary>
        /// Enables scrolling only on the axes where the content is larger than the viewport. The
        /// ScrollRect is disabled entirely when the content fits both ways.
        /// </summary>
        private void UpdateScrollable(ScrollRect sr, RectTransform content)
        {
            Rect rectViewport = sr.viewport.rect;
            Rect rectContent = content.rect;
            sr.horizontal = rectContent.width > rectViewport.width;
            sr.vertical = rectContent.height > rectViewport.height;
            sr.enabled = sr.horizontal || sr.vertical;
        }
    }
}
