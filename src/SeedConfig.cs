/*
 * Holds one seed's layout: its grids plus optional generator, level weight, fish target, item
 * generator, gift pack drop and initial unmatch settings. The JSON constructor parses each section
 * and feeds every grid's collections into a CollectRandomConfig as it goes. GetJsonData writes the
 * same sections back for local saving. Optional sections stay null when absent and are then left
 * out of the output, except generators, which is always written as a list.
 */
using System;
using System.Collections.Generic;
using QuabeRex.Utils;
using UnityEngine;

public class SeedConfig
{
	// public members.
	public int seedId = 0;
	
	public List<GridConfig> grids;
	
	public List<GeneratorConfig> generators;
	
	public LevelGenerateWeightConfig levelGenerator;
	
	public FishTargetFinderConfig fishTargetFinder;
	
	public ItemGeneratorManagerConfig itemGeneratorManager;

	public InitUnmatchConfig initUnmatchConf;

	public Dictionary<int, WeightedItemsConfig> giftPackDropsDic;

	public CollectRandomConfig collR;

		public SeedConfig()
	{
		grids = new List<GridConfig>();
	}
	
	/// <summary>
	/// The "grids" key is required and id defaults to 0. The parameterless constructor runs first,
	/// then grids is replaced by a list sized to the JSON array.
	/// </summary>
	public SeedConfig(Dictionary<string, MTJSONObject> json) : this()
	{
		if (json.ContainsKey("id")) {
			seedId = json["id"].i;
		}

		// collR is given the whole seed JSON first and then each grid's collections, in grid
		// order.
		collR = new CollectRandomConfig();
		collR.ParseJson(json);
		
		List<MTJSONObject> tableGrids = json["grids"].list ;
		
		this.grids = new List<GridConfig>(tableGrids.Count);
		for (int i = 0; i < tableGrids.Count; ++i) {
			GridConfig grid = new GridConfig(tableGrids[i].dict);
			this.grids.Add(grid);

			collR.ParseConfig(grid.collections);
		}

		
		// levelGenerator is parsed before generators because each generator receives it through
		// SetLevelColorWeight. It is null at that point when the key is absent.
		if (json.ContainsKey("levelGenerator")) {
			levelGenerator = new LevelGenerateWeightConfig(json["levelGenerator"].dict);
		}
		if (json.ContainsKey("generators")) {
			generators = new List<GeneratorConfig>();
			List<MTJSONObject> jaGeneratorConfig = json["generators"].list;
			for (int i = 0; i < jaGeneratorConfig.Count; ++i) {
				GeneratorConfig generatorConfig = new GeneratorConfig(jaGeneratorConfig[i].dict);
				generatorConfig.SetLevelColorWeight(levelGenerator);
				generators.Add(generatorConfig);
			}
		}
		if (json.ContainsKey("giftPackDrops")) {
			giftPackDropsDic = new Dictionary<int, WeightedItemsConfig>();
			foreach(KeyValuePair<string, MTJSONObject> pair in json["giftPackDrops"].dict) {
				// Keys must be integer strings, because int.Parse throws on anything else. Keys
				// such as "1" and "01" both parse to 1, so the second one makes Add throw.
				giftPackDropsDic.Add(int.Parse(pair.Key), new WeightedItemsConfig(pair.Value.list));
			}
		}
		if (json.ContainsKey("fishTargetFinder")) {
			fishTargetFinder = new FishTargetFinderConfig(json["fishTargetFinder"].dict);
		}
		if (json.ContainsKey("itemGeneratorManager")) {
			itemGeneratorManager = new ItemGeneratorManagerConfig(json["itemGeneratorManager"].dict);
		}
		// 初始不匹配
		if (json.ContainsKey("initUnmatch")) {
			initUnmatchConf = new InitUnmatchConfig(json["initUnmatch"]);
		}
	}
	
	/// <summary>
	/// Linear search that returns the first grid whose id matches, or null when none does.
	/// </summary>
	public GridConfig GetGridConfig(int id) {
		for (int j = 0; j < this.grids.Count; ++j) {
			GridConfig grid = this.grids[j] ;
			if (grid.id == id) {
				return grid;
			}
		}
		return null;
	}
	
	public void AddGridConfig(GridConfig grid)
	{
		this.grids.Add(grid);
	}
	
	public List<string> GetGridList()
	{
		List<string> gridList = new List<string>();
		for (int j = 0; j < this.grids.Count; ++j) {
			GridConfig grid = this.grids[j] ;
			gridList.Add(grid.id + string.Empty);
		}
		return gridList;
	}
	
	#region save in local
	public MTJSONObject GetJsonData()
	{
		MTJSONObject json = MTJSONObject.CreateDict();
		json.Add("id", (int)this.seedId);
		
		MTJSONObject jaGrid = MTJSONObject.CreateList();
		json.Add("grids", jaGrid);
		for (int i = 0; i < this.grids.Count; ++i) {
			jaGrid.Add(this.grids[i].GetJsonData());
		}
		
		MTJSONObject jaGenerator = MTJSONObject.CreateList();
		json.Add("generators", jaGenerator);
		if (this.generators != null) {
			for (int i = 0; i < this.generators.Count; ++i) {
				jaGenerator.Add(this.generators[i].GetJsonData());
			}
		}
		if (levelGenerator != null) {
			json.Add("levelGenerator", levelGenerator.GetJsonData());
		}
		if (giftPackDropsDic != null) {
			MTJSONObject joGiftPackDrops = MTJSONObject.CreateDict();
			foreach (KeyValuePair<int, WeightedItemsConfig> pair in giftPackDropsDic) {
				joGiftPackDrops.Add(pair.Key.ToString(), pair.Value.GetJsonData());
			}
			json.Add("giftPackDrops", joGiftPackDrops);
		}
        if (collR != null)
        {
            // Only the "collR" member of collR's own JSON is stored, under the same key.
            json.Add("collR", collR.GetJsonData()["collR"]);
        }
        if (fishTargetFinder != null) {
			json.Add("fishTargetFinder", fishTargetFinder.GetJsonData());
		}
		if (this.itemGeneratorManager != null) {
			json.Add("itemGeneratorManager", this.itemGeneratorManager.GetJsonData());
		}
		if (initUnmatchConf != null) {
			json.Add("initUnmatch", initUnmatchConf.GetJsonData());
		}
		return json;
	}
	#endregion
	
}
