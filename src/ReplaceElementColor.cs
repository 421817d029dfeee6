/*
 * Rewrites element colours in a level's JSON dictionary, using up to eight original/new colour
 * pairs. Init fills both slot lists with None. CreateReplaceInfo then builds the pair list, which
 * must exist before ReplaceSeedConf runs. ReplaceSeedConf recolours cells and targets, each pass
 * followed by a pass that strips the markers it added. It then swaps generator colour weights,
 * treating list index j as colour j+1.
 */
using UnityEngine;
using System.Collections.Generic;
using QuabeRex.Utils;

public class ReplaceElementColor : MonoBehaviour {

	[HideInInspector]
	public int startLv;
	[HideInInspector]
	public int endLv;
	[HideInInspector]
	public List<ElementColor> oriColors;
	[HideInInspector]
	public List<ElementColor> newColors;
	[HideInInspector]
	private List<ReplaceColorInfo> replaceInfos;

	public void Init()
	{
		oriColors = new List<ElementColor>();
		newColors = new List<ElementColor>();
		// CreateReplaceInfo reads indices 0 to 7, so both lists need at least eight entries.
		for (int i = 0; i < 8; ++i) {
			oriColors.Add(ElementColor.None);
			newColors.Add(ElementColor.None);
		}
	}

	public void CreateReplaceInfo()
	{
		replaceInfos = new List<ReplaceColorInfo>();
		for (int i = 0; i < 8; ++i) {
			// A pair is kept only when both of its slots are set. Slot order is kept, so if two
			// slots share an original colour, getReplaceColor uses the first one.
			if (oriColors[i] != ElementColor.None && newColors[i] != ElementColor.None) {
				replaceInfos.Add(new ReplaceColorInfo (oriColors [i], newColors [i]));
			}
		}
	}

	public void ReplaceSeedConf(Dictionary<string, MTJSONObject> seeds)
	{
		//这是自顶向下遍历替换
		tranverseJson_cell(seeds, true);
		// The replace pass leaves a markedReplaceColor key on each element it changed. The reset
		// pass must follow it, or the marker stays in the JSON and blocks recolouring next time.
		tranverseJson_cell(seeds, false);
		tranverseJson_target(seeds, true);
		tranverseJson_target(seeds, false);
		tranverseJson_generator(seeds);
	}

	/// <summary>
	/// 替换或重置seeds[].grids[].cells[].element
	/// </summary>
	/// <param name="seeds">Seeds.</param>
	/// <param name="replace">If set to <c>true</c> replace.</param>
	private void tranverseJson_cell(Dictionary<string, MTJSONObject> seeds, bool replace)
	{
		// When a key is missing, the dictionary is left as it is; null cells are skipped below.
		if (seeds.ContainsKey ("seeds")) 
		{
			List<MTJSONObject> replace_with_positions = seeds ["seeds"].list;
			for (int i = 0; i < replace_with_positions.Count; ++i) 
			{
				Dictionary<string, MTJSONObject> replace_with_position = replace_with_positions [i].dict;
				if (replace_with_position.ContainsKey ("grids")) {
					List<MTJSONObject> grids = replace_with_position ["grids"].list;
					for (int j = 0; j < grids.Count; ++j) {
						if (grids[j].dict.ContainsKey("cells")) {
							List<MTJSONObject> cells = grids[j].dict ["cells"].list;
							for (int k = 0; k < cells.Count; ++k) {
								//"cells":[{
								//			"element":
								//				{
								//					"color":2
								//				}
								//			},
								if (cells [k] == null || cells [k].isNull) 
								{
									continue;
								}
								Dictionary<string, MTJSONObject> cell = cells [k].dict;
								if (cell.ContainsKey ("element")) {
									Dictionary<string, MTJSONObject> element = cell ["element"].dict;
									if (replace) {
										replaceElementColor (element);
									} else {
										resetElementFlag (element);
									}
								}
							}	
						}
					}
				}
			}
		}
		Debug.Log (MTJSON.Serialize(seeds));
	}

	/// <summary>
	/// 替换或重置targets[].element
	/// </summary>
	/// <param name="targets">Targets.</param>
	/// <param name="replace">If set to <c>true</c> replace.</param>
	private void tranverseJson_target(Dictionary<string, MTJSONObject> targets, bool replace)
	{
		if (targets.ContainsKey ("targets")) {
			List<MTJSONObject> replace_with_targets = targets["targets"].list;
			for (int i = 0; i < replace_with_targets.Count; ++i) {
				Dictionary<string, MTJSONObject> replace_with_target = replace_with_targets [i].dict;
				if (replace_with_target.ContainsKey ("element")) {
					Dictionary<string, MTJSONObject> element = replace_with_target ["element"].dict;
					if (replace) {
						replaceElementColor (element);
					} else {
						resetElementFlag (element);
					}
				}
			}
		}
	}

	/// <summary>
	/// replace seeds[].levelGenerator.colorWeight[]
	///         and seeds[].generators[].elements[].colorWeight[]
	/// </summary>
	/// <param name="seeds">Seeds.</param>
	private void tranverseJson_generator(Dictionary<string, MTJSONObject> seeds)
	{
		if (seeds.ContainsKey ("seeds")) {
			List<MTJSONObject> seedList = seeds ["seeds"].list;
			for (int i = 0; i < seedList.Count; ++i) {
				Dictionary<string, MTJSONObject> seed = seedList [i].dict;
				if (seed.ContainsKey ("levelGenerator")) {
					if (seed["levelGenerator"].dict.ContainsKey("colorWeight")) {
						List<MTJSONObject> levelGeneratorColorWeights = seed ["levelGenerator"].dict ["colorWeight"].list;
						// A shallow copy, so reads see the weights as they were before any swap in
						// this list.
						List<MTJSONObject> oriLevelWeights = new List<MTJSONObject> (levelGeneratorColorWeights);
						for (int j = 0; j < levelGeneratorColorWeights.Count; ++j) {
							// Example: pair 2->4 with weights [5,6,7,8]. At j=1, backJ=6. Colour 2
							// is not a target, and its chain ends at 4, so weights[1]=ori[3]=8 and
							// weights[3]=6, giving [5,8,7,6].
							int colorIndex = j + 1;
							int replaceIndex = getReplaceColor (colorIndex);
							if (replaceIndex > -1) 
							{
								int backJ = oriLevelWeights[j].i;
								// Swaps weights rather than overwriting, so the total weight is
								// kept. Values are read from the original array, so pairs such as
								// 1->3 and 3->1 move each weight once, and a colour no pair maps to
								// takes the weight of its chain's last colour; the replacement colour
								// must also be within the array length.
								if (!isReplaceTarget (colorIndex))
									levelGeneratorColorWeights [j] = new MTJSONObject (oriLevelWeights[getChainEnd (colorIndex) - 1].i);
								levelGeneratorColorWeights [replaceIndex - 1] = new MTJSONObject (backJ);
							}
						}
					}
				}
				Debug.Log(MTJSON.Serialize(seed));
				if (seed.ContainsKey ("generators")) {
					List<MTJSONObject> generators = seed ["generators"].list;
					for (int j = 0; j < generators.Count; ++j) {
						// Unlike colorWeight, elements is read without a key check, so each
						// generator entry is expected to carry it.
						List<MTJSONObject> elements = generators [j].dict ["elements"].list;
						for (int k = 0; k < elements.Count; ++k) {
							if (elements [k].dict.ContainsKey ("colorWeight")) {
								List<MTJSONObject> elementColorWeight = elements [k].dict ["colorWeight"].list;
								List<MTJSONObject> oriElementWeight = new List<MTJSONObject> (elementColorWeight);
								for (int l = 0; l < elementColorWeight.Count; ++l) {
									int colorIndex = l + 1;
									int replaceColorIndex = getReplaceColor (colorIndex);
									if (replaceColorIndex > -1) {
										int backL = oriElementWeight[l].i;
										if (!isReplaceTarget (colorIndex))
											elementColorWeight [l] = new MTJSONObject (oriElementWeight[getChainEnd (colorIndex) - 1].i);
										elementColorWeight [replaceColorIndex - 1] = new MTJSONObject (backL);
									}
								}
							}
						}
					} // for
				}
			}
		}
	}

	private void replaceElementColor(Dictionary<string, MTJSONObject> element)
	{
		//保险的做法是加一个元素检查是否已经替换过，避免替换之后又换回去了
		if (element.ContainsKey ("color") && !element.ContainsKey("markedReplaceColor")) 
		{
			int orgColor = element["color"].i;
			int newColor = getReplaceColor(orgColor);
			if (newColor > -1) {
				element["color"] = new MTJSONObject(newColor);
				// Add cannot hit an existing key here, because the condition above excludes the
				// marker.
				element.Add ("markedReplaceColor", new MTJSONObject (1));
			}
		}
	}

	/// <summary>
	/// 去掉添加的element替换过颜色的标记
	/// </summary>
	/// <param name="element">Element.</param>
	private void resetElementFlag(Dictionary<string, MTJSONObject> element)
	{
		if (element.ContainsKey ("markedReplaceColor")) {
			element.Remove ("markedReplaceColor");
		}
	}

	/// <summary>
	/// A linear search that returns the first pair's new colour, or -1 when no pair starts at this
	/// colour.
	/// </summary>
	private int getReplaceColor(int color)
	{
		for (int i = 0; i < replaceInfos.Count; ++i) {
			if (color == (int)replaceInfos[i].originalColor) {
				return (int)replaceInfos [i].newColor;
			}
		}
		return -1;
	}

	/// <summary>
	/// True when any pair replaces some colour with this one.
	/// </summary>
	private bool isReplaceTarget(int color)
	{
		for (int i = 0; i < replaceInfos.Count; ++i) {
			if (color == (int)replaceInfos[i].newColor) {
				return true;
			}
		}
		return false;
	}

	private int getChainEnd(int color)
	{
		// Follows pairs until one has no match, taking at most replaceInfos.Count steps, so cycles
		// end. For 2->4 it returns 4. For 1->3 and 3->1, starting at 1, it returns 1 after two
		// steps.
		int next = getReplaceColor (color);
		for (int n = 0; next > -1 && n < replaceInfos.Count; ++n) {
			color = next;
			next = getReplaceColor (color);
		}
		return color;
	}
}

/// <summary>
/// One original/new colour pair, built only from slots where both colours are set.
/// </summary>
public struct ReplaceColorInfo
{
	public ReplaceColorInfo(ElementColor originalColor, ElementColor newColor)
	{
		this.originalColor = originalColor;
		this.newColor = newColor;
	}

	public ElementColor originalColor;
	public ElementColor newColor;
};
