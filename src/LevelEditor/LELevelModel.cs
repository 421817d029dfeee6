/*
 * Keeps one level's editor data as a JSON tree: level settings in _data plus a list of seeds, each
 * with a grid of cells. Init creates or loads the tree, upgrading old data through
 * UpdateLevelData, then EditSeed clones one seed into _seedData and hands its first grid to an
 * LEGridModel. Getters and setters write into _data or into that working copy. Save copies the
 * grid and seed back into the list, refreshes random collection presets and auto star scores, and
 * fixes the road target. Static helpers check, count and convert level data without an instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using QuabeRex.Utils;

namespace LevelEditor
{
	/// <summary>
	/// An instance is usable only after an Init overload; Reset leaves _id at 0, so isValid is
	/// false and the seed-list methods answer -1, false or an empty array. The working seed
	/// (_seedData) and the stored seed in _seedDataList are separate objects, and edits reach the
	/// list only through Save or AsSeed.
	/// </summary>
	public class LELevelModel
	{
		/// <summary>
		/// Raised by EditSeed with a null argument, before _grid.Init runs on the newly loaded
		/// seed.
		/// </summary>
		public event OnGridAction GridInitStart;
		/// <summary>
		/// Raised by EditSeed with the grid model once _grid.Init has finished.
		/// </summary>
		public event OnGridAction GridInitEnd;
		/// <summary>
		/// Raised by SaveSeed with the grid model right after _grid.Save, before random collections
		/// are checked and the seed is stored.
		/// </summary>
		public event OnGridAction GridSaved;

		/// <summary>
		/// Number of stars UpdateAutoStarScores fills; SetStarScore skips any star beyond the
		/// stored starScores list, so a shorter list leaves those stars unset.
		/// </summary>
		public const int STAR_TOTAL = 3;
		public const int TARGET_TOTAL = 3;

		// 数据
		private int _id;
		/// <summary>
		/// The whole level tree; _seedDataList is read from its "seeds" entry, and level-wide
		/// setters write here directly.
		/// </summary>
		private MTJSONObject _data;

		/// <summary>
		/// Stored seeds, kept in ascending id order by AddNewSeed; the first entry is what
		/// GetAutoStarScore reads.
		/// </summary>
		private List<MTJSONObject> _seedDataList;
		/// <summary>
		/// Id of the seed open for editing; Reset sets -1, which no stored seed matches, so the
		/// next EditSeed always loads.
		/// </summary>
		private int _seedId;
		/// <summary>
		/// Working clone of the stored seed; its first grid feeds _grid, and changes land in
		/// _seedDataList only through SaveSeed or AsSeed.
		/// </summary>
		private MTJSONObject _seedData;

		/// <summary>
		/// Grid model built from the working seed's first grid in EditSeed; gridData and SaveSeed
		/// go through it.
		/// </summary>
		private LEGridModel _grid;

		// 属性
		public int id { get { return _id; } }
		public MTJSONObject data { get { return _data; } }
		public string diffContent { 
			// Returns an empty string when the level has no "diff" key.
			get { return _data.GetString("diff", string.Empty); }
			set { _data.Set("diff", value); }
		}
		public int seedId { get { return _seedId; } }
		public MTJSONObject seedData { get { return _seedData; } }
		/// <summary>
		/// The grid model's data, where the camera and per-type cap setters below write.
		/// </summary>
		public MTJSONObject gridData { get { return _grid.data; } }
		public LEGridModel grid { get { return _grid; } }
		/// <summary>
		/// Level ids start at 1: an Init with id 0, or loaded data without a positive "id", leaves
		/// the model invalid and the seed methods then refuse to act.
		/// </summary>
		public bool isValid { get { return _id > 0; } }
		/// <summary>
		/// Seed ids start at 0, the default seed; only the -1 set by Reset counts as none.
		/// </summary>
		public bool isValidSeed { get { return _seedId >= 0; } }

		// 常量
		private const int CURRENT_DATA_VERSION = 3;
		/// <summary>
		/// New levels start from this text; Init(int) then stamps the current data version and the
		/// id, and fills the empty seeds list with one template seed.
		/// </summary>
		private const string NEW_LEVEL_DATA_TEMPLATE =
			@"{
			""id"": 0,
			""moves"": 20,
			""autoStarScores"": true,
			""starScores"": [1000, 2000, 3000],
			""targets"": [{
				""type"": 3,
				""subType"": 1,
				""color"": 1,
				""num"": 20
			}],
			""startProps"": [
				""Stripe"",
				""Square"",
				""ColorBomb""
			],
			""props"": [
				""Spoon"",
				""Cross"",
				""ColorBomb""
			],
			""seeds"": []
		}";
		/// <summary>
		/// A new seed holds one grid of 9 rows by 9 columns, written as 81 empty cell objects in
		/// row order, and already uses the new item generator method, so the version 2 generator
		/// step has nothing to remove.
		/// </summary>
		private const string NEW_SEED_DATA_TEMPLATE =
			@"{
			""id"": 0,
			""grids"": [{
				""id"": 1,
				""startRow"": 0,
				""startCol"": 0,
				""rowSpan"": 9,
				""colSpan"": 9,
				""cells"": [
					{}, {}, {}, {}, {}, {}, {}, {}, {},
					{}, {}, {}, {}, {}, {}, {}, {}, {},
					{}, {}, {}, {}, {}, {}, {}, {}, {},
					{}, {}, {}, {}, {}, {}, {}, {}, {},
					{}, {}, {}, {}, {}, {}, {}, {}, {},
					{}, {}, {}, {}, {}, {}, {}, {}, {},
					{}, {}, {}, {}, {}, {}, {}, {}, {},
					{}, {}, {}, {}, {}, {}, {}, {}, {},
					{}, {}, {}, {}, {}, {}, {}, {}, {}
				],
			}],
			""itemGeneratorManager"": {
				""UseNewMethod"": true
			}
		}";

		/// <summary>
		/// Turns a JSON list into text: a null list or separator, or an empty list, gives def; a
		/// value that is not a list gives its own ToString; otherwise each element's ToString is
		/// joined, so elements a, b, c with "," give "a,b,c" with no trailing separator.
		/// GetCakeBombData uses it to show the stored list.
		/// </summary>
		public static string JoinMTJSONList(MTJSONObject list, string separator = ",", string def = "")
		{
			if (list == null || separator == null)
			{
				return def;
			}

			if (!list.isList)
			{
				return list.ToString();
			}

			if (list.count == 0)
			{
				return def;
			}

			StringBuilder sb = new StringBuilder();
			for (int i = 0, iMax = list.count; i < iMax; i++)
			{
				sb.Append(list[i].ToString());
				// The separator goes only between elements, never after the last.
				if (i < iMax - 1)
				{
					sb.Append(separator);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Parses separated integers into a JSON list. A passed list is cleared and refilled in
		/// place, so SetCakeBombEnabled reuses the stored node; anything else, null included, gets
		/// a fresh list. Each piece is trimmed and parsed, and empty or unparsable pieces become 0
		/// rather than being dropped, so "1, x,,4" gives [1, 0, 0, 4]. A null or empty string
		/// yields an empty list.
		/// </summary>
		public static MTJSONObject SplitIntsStringToMTJSONList(string intsStr, string separator = ",", MTJSONObject list = null)
		{
			if (list == null || !list.isList)
			{
				list = MTJSONObject.CreateList();
			}
			else
			{
				list.list.Clear();
			}

			if (!string.IsNullOrEmpty(intsStr))
			{
				string[] intStrArray = null;
				// A one-character separator uses the char overload; longer separators split on the
				// whole string, keeping empty pieces.
				if (separator.Length == 1)
				{
					intStrArray = intsStr.Split(separator[0]);
				}
				else
				{
					intStrArray = intsStr.Split(new string[] { separator }, StringSplitOptions.None);
				}
				
				for (int i = 0, iMax = intStrArray.Length; i < iMax; i++)
				{
					int n = 0;
					// TryParse leaves n at 0 on failure, which keeps each piece's position in the
					// list.
					int.TryParse(intStrArray[i].Trim(), out n);
					list.Add(n);
				}
			}

			return list;
		}

		/// <summary>
		/// Upgrades level data in place to CURRENT_DATA_VERSION, which is 3. A missing
		/// "dataVersion" counts as 1, so such data runs UpdateLevelDataToV2 and then
		/// UpdateLevelDataToV3, each stamping its own version; data already at 3 or above passes
		/// through untouched. The order matters because V3 reads the nextCellRow/nextCellCol keys
		/// that V2 keeps only on teleport-in nodes.
		/// </summary>
		public static void UpdateLevelData(MTJSONObject levelData)
		{
			int dataVersion = levelData.GetInt("dataVersion", 1);
			
			// Each pass applies the step from version v to v+1; a version with no case does
			// nothing.
			for (int v = dataVersion; v < CURRENT_DATA_VERSION; v++)
			{
				switch (v)
				{
				case 1:
					UpdateLevelDataToV2(levelData);
					break;
				case 2:
					UpdateLevelDataToV3(levelData);
					break;
				}
			}
		}

		/// <summary>
		/// Replaces coordinate links between teleport road nodes with shared ids. In each seed's
		/// first grid, teleport-in nodes are numbered 1, 2, 3 in cell order, and the teleport-out
		/// cell found at the node's old nextCellRow/nextCellCol gets the same number as teleOutId.
		/// </summary>
		static void UpdateLevelDataToV3(MTJSONObject levelData)
		{
			levelData.Set("dataVersion", 3);

			List<MTJSONObject> seedDataList = levelData["seeds"].list;
			for (int i = 0, iMax = seedDataList.Count; i < iMax; i++)
			{
				MTJSONObject seedData = seedDataList[i];
				MTJSONObject gridData = seedData["grids"][0];
				int colSpan = gridData["colSpan"].i;
				List<MTJSONObject> cellDataList = gridData["cells"].list;
				// Per-seed counter: the first teleport-in found in this grid gets id 1.
				int teleInId = 0;
				for (int j = 0, jMax = cellDataList.Count; j < jMax; j++)
				{
					MTJSONObject cellData = cellDataList[j];
					if (cellData == null)
					{
						continue;
					}

					MTJSONObject roadData = cellData["roadNode"];
					if (roadData != null)
					{
						if (roadData["nodeType"].i == LERoad.RoadNodeType.TeleportIn)
						{
							++teleInId;
							roadData.Add("teleInId", teleInId);

							int teleOutRow = roadData.GetInt("nextCellRow", -1);
							int teleOutCol = roadData.GetInt("nextCellCol", -1);
							// Row-major index of the linked cell: with colSpan 9, row 2 and column
							// 3 give 21. Missing coordinates default to -1 and give a negative
							// index, which the range check rejects.
							int teleOutCellIndex = teleOutRow * colSpan + teleOutCol;

							MTJSONObject teleOutRoadData = null;
							if (teleOutCellIndex >= 0 && teleOutCellIndex < cellDataList.Count)
							{
								cellData = cellDataList[teleOutCellIndex];
								if (cellData != null)
								{
									teleOutRoadData = cellData["roadNode"];
									// A linked cell whose road node is not a teleport-out counts
									// as not found.
									if (teleOutRoadData != null && teleOutRoadData["nodeType"].i != LERoad.RoadNodeType.TeleportOut)
									{
										teleOutRoadData = null;
									}
								}
							}

							if (teleOutRoadData != null)
							{
								teleOutRoadData.Add("teleOutId", teleInId);
							}
							else
							{
								// Row and column of the teleport-in cell, used only for the
								// warning: index 21 with colSpan 9 gives (2, 3).
								int tailRow = (int)(j / (float)colSpan);
								int tailCol = j % colSpan;
								Debug.LogWarningFormat("Can not find road check point head({0}, {1}) from tail({2}, {3})", teleOutRow, teleOutCol, tailRow, tailCol);
							}

							// The coordinates are dropped even when no partner was found, so such
							// a node keeps only its teleInId.
							roadData.Remove("nextCellRow");
							roadData.Remove("nextCellCol");
						}
					}
				}
			}
		}

		/// <summary>
		/// Moves level data from version 1 to 2: targets are rebuilt into a compact form, and in
		/// each seed the generator settings, random collection and colour weight maps, the first
		/// grid's collections and borders, and every cell's element, addition, obstacle and road
		/// node are normalised. The four type sets below decide which element types may keep a
		/// colour, a subType or an hp value.
		/// </summary>
		static void UpdateLevelDataToV2(MTJSONObject levelData)
		{
			HashSet<ElementType> colorableItemTypes = new HashSet<ElementType>() {
				ElementType.Jelly,
				ElementType.Bomb,
				ElementType.Candy,
				ElementType.FlyMob,
				ElementType.Fish,
			};
			HashSet<ElementType> subtypeItemTypes = new HashSet<ElementType>() {
				ElementType.Bomb,
				ElementType.HoneyJar,
				ElementType.MusicNote,
				ElementType.Button,
			};
			HashSet<ElementType> hpAbleItemTypes = new HashSet<ElementType>() {
				ElementType.Waffle,
				ElementType.Button,
				ElementType.FireWork,
				ElementType.FlyMob,
			};
			// Occupier types keep an hp offset by 100; they alone are forced into the range from
			// 100 to 100 plus their max below.
			HashSet<ElementType> ocuppierItemTypes = new HashSet<ElementType>() {
				ElementType.JamJar,
				ElementType.PopcornBucket,
				ElementType.BubbleNozzle,
			};

			levelData.Set("dataVersion", 2);
			// isShowDirection is kept only when true, the same form SetShowDirection writes.
			if (!levelData.GetBool("isShowDirection", false))
			{
				levelData.Remove("isShowDirection");
			}

			List<MTJSONObject> targetList = levelData["targets"].list;
			TargetConfig tmpTargetCfg = new TargetConfig();
			// Walked backwards so that RemoveAt does not shift targets not yet visited.
			for (int i = targetList.Count - 1; i >= 0; i--)
			{
				MTJSONObject targetData = targetList[i];
				// Parses through one reused TargetConfig; a target that resolves to ItemType.None
				// is dropped.
				TargetConfig.Parse(targetData, tmpTargetCfg);
				if (tmpTargetCfg.type == ItemType.None)
				{
					targetList.RemoveAt(i);
					continue;
				}

				// Clearing the dict drops every old key, then only type, a positive subType, a
				// colour other than None, and num are written back, the same shape SetTargets
				// produces.
				targetData.dict.Clear();
				targetData.Add("type", (int)tmpTargetCfg.type);
				if (tmpTargetCfg.subType > 0)
				{
					targetData.Add("subType", tmpTargetCfg.subType);
				}
				if (tmpTargetCfg.color != ElementColor.None)
				{
					targetData.Add("color", (int)tmpTargetCfg.color);
				}
				targetData.Add("num", tmpTargetCfg.num);
			}

			List<MTJSONObject> seedDataList = levelData["seeds"].list;
			for (int i = 0, iMax = seedDataList.Count; i < iMax; i++)
			{
				MTJSONObject seedData = seedDataList[i];

				// generators
				{
					// Old generators survive only when UseNewMethod is false and the seed has a
					// non-empty "generators" list; in every other case the seed switches to the
					// new method and loses "generators" and "levelGenerator". UseNewMethod is then
					// written explicitly either way.
					bool hasOldGenerators = (seedData["generators"] != null) && (seedData["generators"].count > 0);
					MTJSONObject itemGeneratorManagerData = seedData["itemGeneratorManager"];
					if (itemGeneratorManagerData == null)
					{
						itemGeneratorManagerData = MTJSONObject.CreateDict();
						seedData.Add("itemGeneratorManager", itemGeneratorManagerData);
					}
					bool useNewGenerators = itemGeneratorManagerData.GetBool("UseNewMethod", false);
					if (!useNewGenerators && !hasOldGenerators)
					{
						useNewGenerators = true;
					}
					if (useNewGenerators)
					{
						seedData.Remove("generators");
						seedData.Remove("levelGenerator");
					}
					itemGeneratorManagerData.Set("UseNewMethod", useNewGenerators);
				}

				// collR as a list of small dicts is merged into one dict of key to integer; an
				// empty collR is removed, and one already in dict form is kept.
				MTJSONObject collRData = seedData["collR"];
				if (collRData != null)
				{
					if (collRData.count > 0)
					{
						if (collRData.isList)
						{
							MTJSONObject newCollRData = MTJSONObject.CreateDict();
							for (int j = 0, jMax = collRData.count; j < jMax; j++)
							{
								Dictionary<string, MTJSONObject>.Enumerator e = collRData[j].dict.GetEnumerator();
								while (e.MoveNext())
								{
									newCollRData.Add(e.Current.Key, e.Current.Value.i);
								}
							}
							seedData["collR"] = newCollRData;
						}
					}
					else
					{
						seedData.Remove("collR");
					}
				}

				// initUnmatch as a list of entries with color and weight becomes a dict keyed by
				// the ElementColor name, the form GetRandomColorWeights reads; an empty one is
				// removed.
				MTJSONObject initUnmatchData = seedData["initUnmatch"];
				if (initUnmatchData != null)
				{
					if (initUnmatchData.count > 0)
					{
						if (initUnmatchData.isList)
						{
							MTJSONObject newInitUnmatchData = MTJSONObject.CreateDict();
							for (int j = 0, jMax = initUnmatchData.count; j < jMax; j++)
							{
								ElementColor elemColor = (ElementColor)initUnmatchData[j]["color"].i;
								int weight = initUnmatchData[j]["weight"].i;
								newInitUnmatchData.Add(elemColor.ToString(), weight);
							}
							seedData["initUnmatch"] = newInitUnmatchData;
						}
					}
					else
					{
						seedData.Remove("initUnmatch");
					}
				}

				// Only the first grid of each seed is migrated.
				MTJSONObject gridData = seedData["grids"][0];
				int colSpan = gridData["colSpan"].i;
				List<MTJSONObject> cellDataList = gridData["cells"].list;

				// 处理之前版本的碎片集合模块的数据
				List<MTJSONObject> collDataList = null;
				// Grid-level collection entries are moved into the cell at row * colSpan + col as
				// that cell's "collection", without their row and col keys.
				if (gridData["collections"] != null)
				{
					collDataList = gridData["collections"].list;
				}
				if (collDataList != null)
				{
					for (int j = 0, jMax = collDataList.Count; j < jMax; j++)
					{
						MTJSONObject collectionData = collDataList[j];
						int row = collectionData["row"].i;
						int col = collectionData["col"].i;
						collectionData.Remove("row");
						collectionData.Remove("col");

						MTJSONObject cellData = cellDataList[row * colSpan + col];
						cellData.Add("collection", collectionData);
					}
				}
				// The grid-level list is removed whether or not it existed.
				gridData.Remove("collections");

				// 消除 HP
				if (gridData["borders"] != null)
				{
					// Borders are a dict of dicts; hp is removed from every border whose isSteady
					// is true or absent.
					Dictionary<string, MTJSONObject>.Enumerator e1 = gridData["borders"].dict.GetEnumerator();
					while (e1.MoveNext())
					{
						Dictionary<string, MTJSONObject>.Enumerator e2 = e1.Current.Value.dict.GetEnumerator();
						while (e2.MoveNext())
						{
							MTJSONObject borderData = e2.Current.Value;
							if (borderData.GetBool("isSteady", true))
							{
								borderData.Remove("hp");
							}
						}
					}
				}

				// Cleans every non-null cell of this grid.
				for (int j = 0, jMax = cellDataList.Count; j < jMax; j++)
				{
					MTJSONObject cellData = cellDataList[j];
					if (cellData == null)
					{
						continue;
					}

					// Only enable set to true is removed; an explicit false stays.
					if (cellData.GetBool("enable", false))
					{
						cellData.Remove("enable");
					}

					// cell - collection
					MTJSONObject collectionData = cellData["collection"];
					if (collectionData != null)
					{
						CollectionType type = (CollectionType)collectionData.GetInt("type", 0);
						// Only ToyDuck and ToyUnicorn collections stay on cells; any other
						// collection type is removed.
						if (type != CollectionType.ToyDuck && type != CollectionType.ToyUnicorn)
						{
							cellData.Remove("collection");
						}
					}

					// cell - element
					MTJSONObject elementData = cellData["element"];
					if (elementData != null)
					{
						ElementType type = (ElementType)elementData.GetInt("type", 0);
						// An Empty element is deleted and the continue skips the addition,
						// obstacle and road steps for that cell.
						if (type == ElementType.Empty)
						{
							cellData.Remove("element");
							continue;
						}

						if (type == ElementType.MusicNote)
						{
							// A music note without subType takes its colour value as subType
							// before the colour is removed.
							if (elementData.GetInt("subType", 0) == 0)
							{
								elementData.Set("subType", elementData.GetInt("color", 0));
							}

							elementData.Remove("color");
						}
						else if (type == ElementType.Bomb)
						{
							// Bombs lose hp. A bomb with no subType is given Line or Wrapped at
							// random, half and half, through UnityEngine.Random, so upgrading the
							// same data twice can give different results; a warning names the
							// level. Colour bombs lose their colour.
							elementData.Remove("hp");

							BombType subType = (BombType)elementData.GetInt("subType", 0);
							if (subType == BombType.None)
							{
								if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
								{
									elementData.Set("subType", (int)BombType.Line);
								}
								else
								{
									elementData.Set("subType", (int)BombType.Wrapped);
								}

								Debug.LogWarningFormat("None Bomb Type: Lv {0}", levelData["id"].i);
							}
							else if (subType == BombType.Color)
							{
								elementData.Remove("color");
							}
						}
						else if (type == ElementType.FlyMob)
						{
							// Fly mobs always get hp 2, whatever was stored.
							elementData.Set("hp", 2);
						}
						else if (ocuppierItemTypes.Contains(type))
						{
							// Occupier hp is kept only within 100 to 100 plus the type's max;
							// outside that it is set to the top. With a max of 3, hp 50 or 110
							// becomes 103, and hp 101 stays.
							int maxHP = 100 + GameConfig.GetMaxHP(type);
							int hp = elementData.GetInt("hp", 0);
							if (hp < 100 || hp > maxHP)
							{
								elementData.Set("hp", maxHP);
							}
						}

						// 消除无用的数值
						if (elementData["color"] != null && !colorableItemTypes.Contains(type))
						{
							// Colour is kept only on colourable types, and a colour of 0 is
							// removed from all.
							elementData.Remove("color");
						}
						if (elementData.GetInt("color", 0) == 0)
						{
							elementData.Remove("color");
						}

						// subType is kept only on types in subtypeItemTypes.
						if (elementData["subType"] != null && !subtypeItemTypes.Contains(type))
						{
							elementData.Remove("subType");
						}

						// hp is kept only on hp-able and occupier types.
						if (elementData["hp"] != null && !hpAbleItemTypes.Contains(type) && !ocuppierItemTypes.Contains(type))
						{
							elementData.Remove("hp");
						}

						// For hp-able types, hp 1 or less is removed and a value above the type's
						// max is clamped: with a max of 3, hp 5 becomes 3. The occupier set shares
						// no type with this one, so offset hp is not touched here.
						if (elementData["hp"] != null && hpAbleItemTypes.Contains(type))
						{
							int maxHP = GameConfig.GetMaxHP(type);
							int hp = elementData["hp"].i;
							if (hp <= 1)
							{
								elementData.Remove("hp");
							}
							else if (hp > maxHP)
							{
								elementData.Set("hp", maxHP);
							}
						}
					}

					// cell - addition
					MTJSONObject additionData = cellData["addition"];
					if (additionData != null)
					{
						// Additions of type None are removed; otherwise hp follows the element
						// rule: 1 or less is removed, above the type's max is clamped.
						AdditionType type = (AdditionType)additionData.GetInt("type", 0);
						if (type == AdditionType.None)
						{
							cellData.Remove("addition");
						}
						else if (additionData["hp"] != null)
						{
							int maxHP = GameConfig.GetMaxHP(type);
							int hp = additionData["hp"].i;
							if (hp <= 1)
							{
								additionData.Remove("hp");
							}
							else if (hp > maxHP)
							{
								additionData.Set("hp", maxHP);
							}
						}
					}

					// cell - obstacle
					MTJSONObject obstacleData = cellData["obstacle"];
					if (obstacleData != null)
					{
						// Obstacles follow the same rule as additions.
						ObstacleType type = (ObstacleType)obstacleData.GetInt("type", 0);
						if (type == ObstacleType.None)
						{
							cellData.Remove("obstacle");
						}
						else if (obstacleData["hp"] != null)
						{
							int maxHP = GameConfig.GetMaxHP(type);
							int hp = obstacleData["hp"].i;
							if (hp <= 1)
							{
								obstacleData.Remove("hp");
							}
							else if (hp > maxHP)
							{
								obstacleData.Set("hp", maxHP);
							}
						}
					}

					// cell - road
					MTJSONObject roadData = cellData["roadNode"];
					if (roadData != null)
					{
						// camera target
						int cameraId = roadData.GetInt("cameraTarget", 0);
						// A positive cameraTarget on the road node becomes the cell's
						// cameraMoveToId, the key CanTest checks against defined cameras.
						if (cameraId > 0)
						{
							cellData.Set("cameraMoveToId", cameraId);
						}
						// others
						roadData.Remove("cameraTarget");
						roadData.Remove("forceEntry");
						roadData.Remove("forceExit");
						// Coordinates stay only on teleport-in nodes, which UpdateLevelDataToV3
						// then turns into ids.
						if (roadData["nodeType"].i != LERoad.RoadNodeType.TeleportIn)
						{
							roadData.Remove("nextCellRow");
							roadData.Remove("nextCellCol");
						}
					}
				}
			}
		}

		/// <summary>
		/// These static accessors accept null level data: getters then return 0 or an empty string
		/// and setters do nothing.
		/// </summary>
		public static int GetLevelId(MTJSONObject levelData)
		{
			if (levelData != null)
			{
				return levelData.GetInt("id", 0);
			}
			return 0;
		}
		public static void SetLevelId(MTJSONObject levelData, int levelId)
		{
			if (levelData != null)
			{
				levelData.Set("id", levelId);
			}
		}
		
		public static int GetLevelMoves(MTJSONObject levelData)
		{
			if (levelData != null)
			{
				return levelData.GetInt("moves", 0);
			}
			return 0;
		}
		public static void SetLevelMoves(MTJSONObject levelData, int levelMoves)
		{
			if (levelData != null)
			{
				levelData.Set("moves", levelMoves);
			}
		}

		/// <summary>
		/// Unlike the instance GetAllSeedIds, returns null rather than an empty array when the data
		/// or its seeds list is missing; ids come back in list order.
		/// </summary>
		public static int[] GetAllSeedIds(MTJSONObject levelData)
		{
			int[] seedIds = null;
			if (levelData != null && levelData["seeds"] != null)
			{
				List<MTJSONObject> seedList = levelData["seeds"].list;
				seedIds = new int[seedList.Count];
				for (int i = 0, iMax = seedList.Count; i < iMax; i++)
				{
					seedIds[i] = seedList[i]["id"].i;
				}
			}
			return seedIds;
		}

		public static string GetDiffContent(MTJSONObject levelData)
		{
			if (levelData != null)
			{
				return levelData.GetString("diff", string.Empty);
			}
			return string.Empty;
		}

		/// <summary>
		/// Counts cells that hold an item of the given kind. The cell key is the lowercased enum
		/// name, so ItemType.Element reads each cell's "element". subtype is matched against the
		/// item's "type" and color against its "color", missing keys reading as 0, and -1 means
		/// any. The while loop runs at most once; each break either skips the cell or ends it after
		/// counting.
		/// </summary>
		public static int CountItemInGrid(MTJSONObject grid, ItemType type, int subtype = -1, int color = -1)
		{
			int count = 0;
			
			string typeKey = type.ToString().ToLower();
			List<MTJSONObject> cellDataList = grid["cells"].list;
			for (int i = 0, iMax = cellDataList.Count; i < iMax; i++)
			{
				MTJSONObject cellData = cellDataList[i];
				if (cellData == null)
				{
					continue;
				}

				MTJSONObject itemData = cellData[typeKey];
				while (itemData != null)
				{
					if (subtype != -1 && subtype != itemData.GetInt("type", 0))
					{
						break;
					}
					if (color != -1 && color != itemData.GetInt("color", 0))
					{
						break;
					}
					count++;
					break;
				}
			}

			return count;
		}

		/// <summary>
		/// Checks that a level and one of its seeds can be played in a test and returns the
		/// problems as one numbered text, or null when there are none. Checks cover moves, targets
		/// and star scores, the per-type caps a target needs, generator ids used by cells, camera
		/// ids, conveyor links and random collection presets. The grid checks run only when a seed
		/// with seedId exists; otherwise a missing-seed message is added instead.
		/// </summary>
		public static string CanTest(MTJSONObject levelData, int seedId = 0)
		{
			List<string> errorList = new List<string>();

			int moves = levelData.GetInt("moves", 0);
			if (moves <= 0)
			{
				errorList.Add("The moves must be greater than 0.");
			}

			// Each flag is set by the first target of its kind; the else-if chain lets one target
			// set at most one flag.
			bool hasHoneyTarget = false;
			bool hasBubbleTarget = false;
			bool hasFlyMobTarget = false;

			if (levelData["targets"] == null || levelData["targets"].count <= 0)
			{
				errorList.Add("The target list should not be empty.");
			}
			else
			{
				List<MTJSONObject> targetList = levelData["targets"].list;
				for (int i = 0, iMax = targetList.Count; i < iMax; i++)
				{
					ItemType itemType = (ItemType)targetList[i]["type"].i;
					int itemSubtype = targetList[i].GetInt("subType", 0);
					if (!hasHoneyTarget && itemType == ItemType.Addition && itemSubtype == (int)AdditionType.Honey)
					{
						hasHoneyTarget = true;
					}
					else if (!hasBubbleTarget && itemType == ItemType.Obstacle && itemSubtype == (int)ObstacleType.Bubble)
					{
						hasBubbleTarget = true;
					}
					else if (!hasFlyMobTarget && itemType == ItemType.Element && itemSubtype == (int)ElementType.FlyMob)
					{
						hasFlyMobTarget = true;
					}
				}
			}

			if (levelData["starScores"] == null)
			{
				errorList.Add("The star score list should not be empty.");
			}
			else
			{
				// Scores must be positive and strictly rising: lastScore starts at 0, so [1000,
				// 2000, 2000] fails at the third entry. The break keeps the message to one, and an
				// empty list adds none; only a missing starScores gives the empty-list message.
				List<MTJSONObject> starScoreList = levelData["starScores"].list;
				int lastScore = 0;
				for (int i = 0, iMax = starScoreList.Count; i < iMax; i++)
				{
					if (starScoreList[i].i > lastScore)
					{
						lastScore = starScoreList[i].i;
						continue;
					}
					errorList.Add("The star score must be greater than 0 and successively bigger.");
					break;
				}
			}

			List<MTJSONObject> seedDataList = levelData["seeds"].list;
			MTJSONObject seedData = null;
			for (int i = 0, iMax = seedDataList.Count; i < iMax; i++)
			{
				if (seedId == seedDataList[i]["id"].i)
				{
					seedData = seedDataList[i];
					break;
				}
			}

			if (seedData == null)
			{
				errorList.Add(string.Format("Seed({0}) data is missing.", seedId));
			}
			else
			{
				// Only the seed's first grid is checked; r and c below come from each cell's index
				// in it.
				MTJSONObject gridData = seedData["grids"][0];
				int colSpan = gridData["colSpan"].i;
				List<MTJSONObject> cellDataList = gridData["cells"].list;

				// A target of honey, bubbles or fly mobs needs the matching cap in the grid, as
				// written by SetMaxAddition, SetMaxObstacle and SetMaxElement.
				if (hasHoneyTarget && gridData.GetInt("maxHoneyNum", 0) < 1)
				{
					errorList.Add(string.Format("Max Honey must be greater than 0 when honey is a target."));
				}
				if (hasBubbleTarget && gridData.GetInt("maxActiveBubbleNum", 0) < 1)
				{
					errorList.Add(string.Format("Max Bubble must be greater than 0 when bubble is a target."));
				}
				if (hasFlyMobTarget && gridData.GetInt("maxActiveFlyMobNum", 0) < 1)
				{
					errorList.Add(string.Format("Max FlyMob must be greater than 0 when fly-mob is a target."));
				}

				List<int> generatorIdList = null;
				HashSet<int> teleInIds = new HashSet<int>();
				HashSet<int> teleOutIds = new HashSet<int>();
				HashSet<int> cameraIds = new HashSet<int>();
				List<int> cameraMoveToIds = new List<int>();

				// When UseNewMethod is false, known generator ids come from the seed's
				// "generators" list under "id"; when it is true they come from
				// itemGeneratorManager.itemGenerators under "generatorID".
				bool useNewGenerators = !seedData["itemGeneratorManager"]["UseNewMethod"].b;
				if (useNewGenerators)
				{
					MTJSONObject generators = seedData["generators"];
					if (generators != null)
					{
						generatorIdList = new List<int>(generators.count);
						for (int i = 0, iMax = generators.count; i < iMax; i++)
						{
							generatorIdList.Add(generators[i]["id"].i);
						}
					}
				}
				else
				{
					MTJSONObject itemGenerators = seedData["itemGeneratorManager"]["itemGenerators"];
					if (itemGenerators != null)
					{
						generatorIdList = new List<int>(itemGenerators.count);
						for (int i = 0, iMax = itemGenerators.count; i < iMax; i++)
						{
							generatorIdList.Add(itemGenerators[i]["generatorID"].i);
						}
					}
				}
				
				for (int i = 0, iMax = cellDataList.Count; i < iMax; i++)
				{
					MTJSONObject cellData = cellDataList[i];
					if (cellData == null)
					{
						continue;
					}

					// Row-major position: index 21 with colSpan 9 is row 2, column 3.
					int r = (int)(i / (float)colSpan);
					int c = i % colSpan;

					// Camera ids must be positive; each valid one is collected so cameraMoveToId
					// and the preview path can be checked after the loop.
					if (cellData["cameraTarget"] != null)
					{
						int cameraId = cellData["cameraTarget"].i;
						if (cameraId > 0)
						{
							cameraIds.Add(cameraId);
						}
						else
						{
							errorList.Add(string.Format("Invalid camera ID({0}) at cell({1}, {2}). It must be greater than 0.", cameraId, r, c));
						}
					}

					if (cellData["cameraMoveToId"] != null)
					{
						cameraMoveToIds.Add(cellData["cameraMoveToId"].i);
					}

					if (cellData["generatorId"] != null)
					{
						int generatorId = cellData["generatorId"].i;
						// With no generator list at all, every generatorId on a cell is reported
						// as undefined.
						if (generatorIdList == null || !generatorIdList.Contains(generatorId))
						{
							errorList.Add(string.Format("Undefined generator ID({0}) at cell({1}, {2}).", generatorId, r, c));
						}
					}

					// A conveyor cell either carries a teleport-in id, which must be unique, or
					// must feed the neighbouring cell one step along its outDirection; likewise it
					// either carries a teleport-out id, also unique, or must be fed by the
					// neighbour one step against its inDirection.
					if (cellData["conveyor"] != null)
					{
						MTJSONObject conveyorData = cellData["conveyor"];
						
						int teleInId = conveyorData.GetInt("teleInId", 0);
						if (teleInId > 0)
						{
							if (teleInIds.Contains(teleInId))
							{
								errorList.Add(string.Format("Duplicate conveyor In ID({0}) at cell({1}, {2}).", teleInId, r, c));
							}
							else
							{
								teleInIds.Add(teleInId);
							}
						}
						else
						{
							Vector2 dirV2 = DirectionUtil.dirToV2((Direction)conveyorData.GetInt("outDirection", 0));
							int nextR = r + (int)dirV2.y;
							int nextC = c + (int)dirV2.x;
							// Neighbour in row-major order: r 2, c 3, colSpan 9 and a step of (1,
							// 0) give index 22.
							int nextRoadIndex = nextR * colSpan + nextC;
							MTJSONObject nextRoadCell = null;
							if (nextRoadIndex >= 0 && nextRoadIndex < cellDataList.Count)
							{
								nextRoadCell = cellDataList[nextRoadIndex];
							}

							// The link fails on a diagonal step, a zero step back onto the same
							// cell, a missing or non-conveyor neighbour, a neighbour that is
							// itself a teleport-out, or a neighbour whose inDirection differs from
							// this cell's outDirection.
							if ((nextR != r && nextC != c)
								|| nextRoadCell == cellData
								|| nextRoadCell == null
								|| nextRoadCell["conveyor"] == null
								|| nextRoadCell["conveyor"].GetInt("teleOutId", 0) > 0
								|| nextRoadCell["conveyor"].GetInt("inDirection", 0) != conveyorData.GetInt("outDirection", 0))
							{
								errorList.Add(string.Format("Invalid conveyor node at cell({0}, {1}).", r, c));
							}
						}

						int teleOutId = conveyorData.GetInt("teleOutId", 0);
						if (teleOutId > 0)
						{
							if (teleOutIds.Contains(teleOutId))
							{
								errorList.Add(string.Format("Duplicate conveyor Out ID({0}) at cell({1}, {2}).", teleOutId, r, c));
							}
							else
							{
								teleOutIds.Add(teleOutId);
							}
						}
						else
						{
							Vector2 dirV2 = DirectionUtil.dirToV2((Direction)conveyorData.GetInt("inDirection", 0));
							int nextR = r - (int)dirV2.y;
							int nextC = c - (int)dirV2.x;
							int nextRoadIndex = nextR * colSpan + nextC;
							MTJSONObject nextRoadCell = null;
							if (nextRoadIndex >= 0 && nextRoadIndex < cellDataList.Count)
							{
								nextRoadCell = cellDataList[nextRoadIndex];
							}
							
							// Mirror of the check above: the previous cell must not be a
							// teleport-in and its outDirection must equal this cell's inDirection.
							if ((nextR != r && nextC != c)
								|| nextRoadCell == cellData
								|| nextRoadCell == null
								|| nextRoadCell["conveyor"] == null
								|| nextRoadCell["conveyor"].GetInt("teleInId", 0) > 0
								|| nextRoadCell["conveyor"].GetInt("outDirection", 0) != conveyorData.GetInt("inDirection", 0))
							{
								errorList.Add(string.Format("Invalid conveyor node at cell({0}, {1}).", r, c));
							}
						}
					}
				}

				// Every cameraMoveToId must name a camera defined by some cell's cameraTarget.
				for (int i = 0, iMax = cameraMoveToIds.Count; i < iMax; i++)
				{
					if (!cameraIds.Contains(cameraMoveToIds[i]))
					{
						errorList.Add(string.Format("The camera id({0}) that move to does not exsit.", cameraMoveToIds[i]));
					}
				}

				if (gridData["cameraMoveSequenceLevelBegin"] != null)
				{
					// The preview path is a "|"-separated list; ids are checked by absolute value,
					// so -2 refers to camera 2. A piece that does not parse becomes 0, which is
					// never a collected id and so is always reported: "1|-2|x" with only camera 1
					// reports "-2|0".
					string[] cameraIds1 = gridData["cameraMoveSequenceLevelBegin"].s.Split('|');
					StringBuilder sb = new StringBuilder();
					for (int i = 0, iMax = cameraIds1.Length; i < iMax; i++)
					{
						int cameraId1 = 0;
						int.TryParse(cameraIds1[i], out cameraId1);
						if (!cameraIds.Contains(Mathf.Abs(cameraId1)))
						{
							sb.Append(cameraId1 + "|");
						}
					}
					if (sb.Length > 0)
					{
						// Drops the trailing "|" before the ids go into the message.
						sb.Remove(sb.Length - 1, 1);
						errorList.Add(string.Format("The camera preview path has some invalid ids({0}).", sb.ToString()));
					}
				}

				// Teleport ids must pair up both ways: every in-id needs a matching out-id and
				// every out-id a matching in-id.
				foreach (int id in teleInIds)
				{
					if (!teleOutIds.Contains(id))
					{
						errorList.Add(string.Format("Can not find conveyor with out id({0}).", id));
					}
				}

				foreach (int id in teleOutIds)
				{
					if (!teleInIds.Contains(id))
					{
						errorList.Add(string.Format("Can not find conveyor with in id({0}).", id));
					}
				}

				if (seedData["collR"] != null && seedData["collR"].count > 0)
				{
					// presetCollR holds row and column pairs, so fewer than two entries means no
					// placement exists for the random collections; UpdatePresetCollections leaves
					// it empty when it gives up.
					if (seedData["presetCollR"] == null || seedData["presetCollR"].count < 2)
					{
						errorList.Add("Random collections failed.");
					}
				}
			}

			if (errorList.Count > 0)
			{
				StringBuilder sb = new StringBuilder();
				for (int i = 0, iMax = errorList.Count; i < iMax; i++)
				{
					// Messages are numbered from 1, each ending with a newline: "1. ...\n2.
					// ...\n".
					sb.Append((i + 1) + ". " + errorList[i] + "\n");
				}
				return sb.ToString();
			}

			return null;
		}

		/// <summary>
		/// Saves the working seed, then forces the road target's num in _data; the target step does
		/// not depend on which seed was saved.
		/// </summary>
		public void Save()
		{
			SaveSeed();

			// Targets 要特殊处理返送带
			CheckTargetsOnSave();
		}

		/// <summary>
		/// Clears the id, level data, working seed and grid; both Init overloads call it first and
		/// then reassign _seedDataList.
		/// </summary>
		public void Reset()
		{
			_id = 0;
			_data = null;
			_seedId = -1;
			_seedData = null;
			_grid = null;
		}

		/// <summary>
		/// Starts a new level from the template. After Reset _seedId is -1, so EditSeed loads the
		/// seed that AddNewSeed(-1) creates, which gets id 0 because the seeds list is empty. An id
		/// of 0 or less leaves the model invalid; AddNewSeed then returns -1 and EditSeed refuses
		/// it.
		/// </summary>
		public void Init(int id)
		{
			Reset();

			_id = id;
			_grid = new LEGridModel();

			// 构筑数据
			_data = MTJSON.Deserialize(NEW_LEVEL_DATA_TEMPLATE, true);
			_data.Set("dataVersion", CURRENT_DATA_VERSION);
			_data.Set("id", _id);
			// This is the list AddNewSeed inserts into and SaveSeed writes back to.
			_seedDataList = _data["seeds"].list;

			// 初始化
			EditSeed(AddNewSeed(-1), false);
		}

		/// <summary>
		/// Loads existing level data and upgrades it in place, so the caller's object is changed
		/// and kept as _data. A negative seed opens seed 0. When the seed does not exist,
		/// autoNewSeed creates it from the template; otherwise nothing is opened and _seedData
		/// stays null.
		/// </summary>
		public void Init(MTJSONObject data, int seed = -1, bool autoNewSeed = false)
		{
			Reset();

			_data = data;
			UpdateLevelData(_data);

			// A data id of 0 or less leaves the model invalid, and EditSeed then opens nothing.
			_id = _data["id"].i;
			_grid = new LEGridModel();
			_seedDataList = _data["seeds"].list;
			
			EditSeed(seed >= 0 ? seed : 0, autoNewSeed);
		}

		// seed
		public int[] GetAllSeedIds()
		{
			// An invalid model answers with an empty array; ids come back in list order, which is
			// ascending.
			if (!isValid)
			{
				return new int[0];
			}
			int[] ids = new int[_seedDataList.Count];
			for (int i = 0, iMax = _seedDataList.Count; i < iMax; i++)
			{
				ids[i] = _seedDataList[i]["id"].i;
			}
			return ids;
		}
		
		/// <summary>
		/// The last stored id plus one; since the list is sorted, that is one above the highest id:
		/// ids 0, 2, 5 give 6. An empty list gives 0.
		/// </summary>
		public int GetDefaultNewSeedId()
		{
			if (!isValid)
			{
				return -1;
			}

			if (_seedDataList != null && _seedDataList.Count > 0)
			{
				return _seedDataList[_seedDataList.Count - 1]["id"].i + 1;
			}
			return 0;
		}
		
		public bool HasSeed(int seedId)
		{
			return FindSeedIndex(seedId) != -1;
		}
		
		/// <summary>
		/// Ensures a seed exists and returns its id. An existing id is returned untouched; -1 picks
		/// GetDefaultNewSeedId. A new seed is built from the template and inserted after the last
		/// entry with a smaller id, keeping the list sorted: adding 3 to ids 0, 2, 5 stops at 2 and
		/// gives 0, 2, 3, 5. With no smaller id it goes first.
		/// </summary>
		public int AddNewSeed(int seedId = -1)
		{
			if (!isValid)
			{
				return -1;
			}

			// HasSeed(-1) is always false, so a request for -1 always creates a seed.
			if (!HasSeed(seedId))
			{
				if (seedId < 0)
				{
					seedId = GetDefaultNewSeedId();
				}
				MTJSONObject newGrid = MTJSON.Deserialize(NEW_SEED_DATA_TEMPLATE, true);
				newGrid.Set("id", seedId);
				
				// 按顺序插入
				int insertIndex = 0;
				for (int i = _seedDataList.Count - 1; i >= 0; i--)
				{
					if (_seedDataList[i]["id"].i < seedId)
					{
						insertIndex = i + 1;
						break;
					}
				}
				// An index equal to the count means the new id is the largest, so it is appended.
				if (insertIndex < _seedDataList.Count)
				{
					_seedDataList.Insert(insertIndex, newGrid);
				}
				else
				{
					_seedDataList.Add(newGrid);
				}
			}
			return seedId;
		}
		
		/// <summary>
		/// Removes a stored seed and reports success even when no seed had that id. If the removed
		/// seed was open, the editor switches to seed 0 and the working copy of the removed seed is
		/// discarded.
		/// </summary>
		public bool DeleteSeed(int seedId)
		{
			// 注意，默认 Seed 不能删除
			if (!isValid || seedId == 0)
			{
				return false;
			}

			int seedIndex = FindSeedIndex(seedId);
			if (seedIndex != -1)
			{
				_seedDataList.RemoveAt(seedIndex);
			}

			if (seedId == _seedId)
			{
				// 清空当前编辑的 seed 数据
				EditSeed(0, false);
			}
			return true;
		}
		
		/// <summary>
		/// Opens a stored seed for editing. Asking for the seed already open returns true without
		/// reloading, so unsaved changes in _seedData survive. Otherwise the stored seed is cloned
		/// into _seedData and its first grid handed to _grid between the two events. A missing seed
		/// fails, unless autoNewSeed creates it and the call repeats once with autoNewSeed false.
		/// </summary>
		public bool EditSeed(int seedId, bool autoNewSeed = false)
		{
			if (seedId < 0 || !isValid)
			{
				return false;
			}
			if (_seedId == seedId)
			{
				return true;
			}

			int seedIndex = FindSeedIndex(seedId);
			if (seedIndex != -1)
			{
				_seedId = seedId;
				
				// 克隆出当前的编辑映像
				_seedData = _seedDataList[seedIndex].Clone();
				// Only the first grid of a seed is edited.
				MTJSONObject gridData = _seedData["grids"][0];

				// 初始化网格前触发
				if (GridInitStart != null)
				{
					GridInitStart(null);
				}

				// The same LEGridModel object is re-initialised for every seed; only the Init
				// overloads create a new one.
				_grid.Init(gridData);

				// 初始化网格后触发
				if (GridInitEnd != null)
				{
					GridInitEnd(_grid);
				}

				return true;
			}
			else if (autoNewSeed)
			{
				return EditSeed(AddNewSeed(seedId), false);
			}
			return false;
		}

		// level & seed editor
		public void AsLevel(int level)
		{
			// Renumbers the level in memory only; stored seeds are untouched. Ignored when the
			// model is invalid or the id is unchanged.
			if (!isValid || level == id)
			{
				return;
			}

			_id = level;
			_data.Set("id", _id);
		}

		/// <summary>
		/// Saves the working seed under another id. AddNewSeed creates a template entry if none
		/// exists, a negative id picking the default; that entry, or an existing seed with the id,
		/// is then overwritten with a clone of the working copy. The previously open id keeps its
		/// last saved content, and editing goes on under the new id without reloading the grid.
		/// </summary>
		public void AsSeed(int seed)
		{
			if (!isValid || seed == _seedId)
			{
				return;
			}

			//设置当前seedId
			_seedId = AddNewSeed(seed);

			//设置seedData Id
			_seedData.Set("id", _seedId);

			//用当前seedData覆盖_seedDataList中的数据
			int index = FindSeedIndex(_seedId);
			_seedDataList[index] = _seedData.Clone();
		}

		// star scores
		public bool IsAutoStarScores()
		{
			return _data.GetBool("autoStarScores", false);
		}

		/// <summary>
		/// Only true is stored; turning it off removes the key, so absent means off.
		/// </summary>
		public void SetAutoStarScores(bool b)
		{
			if (b)
			{
				_data.Set("autoStarScores", true);
			}
			else
			{
				_data.Remove("autoStarScores");
			}
		}

		/// <summary>
		/// Does nothing unless autoStarScores is on. Star 1 comes from the grid; stars 2 and 3 add
		/// 2 and 4 bonuses to it: with star 1 at 5000 and a bonus of 1000, the scores become 5000,
		/// 7000 and 9000. Non-positive scores are ignored by SetStarScore.
		/// </summary>
		public void UpdateAutoStarScores()
		{
			if (IsAutoStarScores())
			{
				int score1 = GetAutoStarScore(1);
				for (int i = 1; i <= STAR_TOTAL; i++)
				{
					if (i == 1)
					{
						SetStarScore(1, score1);
					}
					else
					{
						SetStarScore(i, GetAutoStarScore(i, score1));
					}
				}
			}
		}

		/// <summary>
		/// Estimates the score threshold for a star. Stars 2 and 3 only add bonuses to baseScore,
		/// and star 4 or above gives 0. Any other starNum, such as 1, builds a score from the first
		/// seed's first grid: moves times baseElim3, plus a part chosen by the first matching
		/// target kind, tested in this order: music notes, collections, jam, road; with none of
		/// them, each target's num times its item score is added.
		/// </summary>
		public int GetAutoStarScore(int starNum, int baseScore = 0)
		{
			int starScore = baseScore;
			if (starNum > 3)
			{
				return 0;
			}
			
			if (starNum == 3)
			{
				return starScore + 4 * CommonConfig.Bonus;
			}
			else if (starNum == 2)
			{
				return starScore + 2 * CommonConfig.Bonus;
			}

			int i1;

			// Reads the first stored seed in the list, not _seedData, so only saved content
			// counts.
			MTJSONObject grid = _data["seeds"][0]["grids"][0];
			int colSpan = grid["colSpan"].i;
			List<MTJSONObject> cellList = grid["cells"].list;

			// 基础的移动次数
			starScore += GetMoves() * CommonConfig.baseElim3;

			// 音符
			i1 = FindTargetIndex(ItemType.Element, (int)ElementType.MusicNote);
			if (i1 != -1)
			{
				// Music notes: the target amount times the note score, and nothing more.
				starScore += GetTargetAmountAt(i1) * CommonConfig.GetElementScore(ElementType.MusicNote);
				return starScore;
			}

			// 碎片集合
			i1 = FindTargetIndex(ItemType.Collection, -1);
			if (i1 != -1)
			{
				// 随机的碎片集合要进入计算列表
				MTJSONObject collR = _data["seeds"][0]["collR"];
				// Each collR key holds a type name and two spans separated by underscores, the
				// larger span first as ValidatePresetCollections builds it, and maps to a count of
				// pieces. A missing collR leaves only the move part.
				if (collR != null)
				{
					foreach (var randPair in collR.dict)
					{
						// Keys must have three parts with numeric spans, or the parsing throws.
						string[] randKeys = randPair.Key.Split('_');
						CollectionType type = QuabeRex.Utils.DataUtil.ParseEnum<CollectionType>(randKeys[0]);
						int rowSpan = int.Parse(randKeys[1]);
						int colSpan1 = int.Parse(randKeys[2]);
						int count = randPair.Value.i;

						// 基础得分
						starScore += count * rowSpan * colSpan1 * CommonConfig.GetItemScore(ItemType.Collection);

						// 收集后的额外得分
						int extraScore = 0;
						// Counts placed collections of this kind so the extra score can be
						// averaged over them.
						int kindCount = 0;
						for (int i = 0, iMax = cellList.Count; i < iMax; i++)
						{
							MTJSONObject cell = cellList[i];
							if (cell == null)
							{
								continue;
							}
							
							MTJSONObject collection = cell["collection"];
							if (collection == null)
							{
								continue;
							}
							
							int type1 = collection["type"].i;
							if (type1 != (int)type)
							{
								continue;
							}

							int rowSpan1 = collection["rowSpan"].i;
							int colSpan2 = collection["colSpan"].i;
							// Matches the kind whatever the orientation: a collection 1 row by 2
							// columns and one 2 rows by 1 column both fit a key with spans 2 and
							// 1.
							if (Mathf.Max(rowSpan1, colSpan2) != rowSpan || Mathf.Min(rowSpan1, colSpan2) != colSpan1)
							{
								continue;
							}
							kindCount++;

							int r = (int)(i / (float)colSpan);
							int c = i % colSpan;
							// Walks the cells the collection covers, starting from its top-left
							// cell.
							for (int ri = r, riMax = r + rowSpan1; ri < riMax; ri++)
							{
								for (int ci = c, ciMax = c + colSpan2; ci < ciMax; ci++)
								{
									MTJSONObject dropCell = cellList[ri * colSpan + ci];
									if (dropCell == null)
									{
										continue;
									}

									// 冰层
									MTJSONObject addition = dropCell["addition"];
									if (addition != null && addition["type"].i == (int)AdditionType.IceLayer)
									{
										extraScore += addition.GetInt("hp", 1) * CommonConfig.GetAdditionScore(AdditionType.IceLayer);
									}
									// 薄饼，纽扣
									MTJSONObject element = dropCell["element"];
									if (element != null)
									{
										ElementType type2 = (ElementType)element["type"].i;
										if (type2 == ElementType.Waffle)
										{
											extraScore += element.GetInt("hp", 1) * CommonConfig.GetElementScore(ElementType.Waffle);
										}
										else if (type2 == ElementType.Button)
										{
											extraScore += element.GetInt("hp", 1) * CommonConfig.GetElementScore(ElementType.Button);
										}
									}
									// 窗花
									MTJSONObject obstacle = dropCell["obstacle"];
									if (obstacle != null && obstacle["type"].i == (int)ObstacleType.Pretzel)
									{
										extraScore += obstacle.GetInt("hp", 1) * CommonConfig.GetObstacleScore(ObstacleType.Pretzel);
									}
								}
							}
						}
						// The average extra score per placed collection of the kind, times the
						// random count: two placed, with extras 30 and 10, and a count of 1 add
						// 20.
						starScore += Mathf.RoundToInt(1f * extraScore / kindCount * count);
					}
				}
				return starScore;
			}
			
			// 果酱
			i1 = FindTargetIndex(ItemType.Jam);
			if (i1 != -1)
			{
				// Jam: adds one item score for each cell holding one of three specific element or
				// obstacle codes, once per cell regardless of hp.
				starScore += CountItemInGrid(grid, ItemType.Element, 4) * CommonConfig.GetElementScore(ElementType.Waffle); // 薄饼
				starScore += CountItemInGrid(grid, ItemType.Obstacle, 1) * CommonConfig.GetObstacleScore(ObstacleType.Pretzel); // 窗花
				starScore += CountItemInGrid(grid, ItemType.Element, 11) * CommonConfig.GetElementScore(ElementType.Button); // 纽扣
				return starScore;
			}

			// 道路
			i1 = FindTargetIndex(ItemType.Element, (int)ElementType.Road);
			// Road: first pairs teleport nodes, then walks the road and scores clouds, waffles,
			// buttons and pretzels on each cell reached, hp times the item score with hp 1 when
			// absent.
			if (i1 != -1)
			{
				// 先收集ROAD数据
				Dictionary<MTJSONObject, int> telePortDict = new Dictionary<MTJSONObject, int>();
				MTJSONObject startDrop = null;
				int startIndex = -1;
				MTJSONObject stopDrop = null;
				int stopIndex = -1;

				int nodeStart = LERoad.RoadNodeType.Start;
				int nodeStop = LERoad.RoadNodeType.End;
				int nodeTeleIn = LERoad.RoadNodeType.TeleportIn;
				int nodeTeleOut = LERoad.RoadNodeType.TeleportOut;

				// Records the start and end cells, the last one found winning if there are
				// several, and builds telePortDict: each teleport node maps to its partner's cell
				// index, or to its own index while unpaired.
				for (int i = 0, iMax = cellList.Count; i < iMax; i++)
				{
					MTJSONObject cell = cellList[i];
					if (cell == null)
					{
						continue;
					}
					
					MTJSONObject road = cell["roadNode"];
					if (road == null)
					{
						continue;
					}
					
					int type = road["nodeType"].i;
					if (type == nodeStart)
					{
						startDrop = cell;
						startIndex = i;
					}
					else if (type == nodeStop)
					{
						stopDrop = cell;
						stopIndex = i;
					}
					else if (type == nodeTeleIn || type == nodeTeleOut)
					{
						string strKey = (type == nodeTeleIn) ? "teleInId" : "teleOutId";
						string strValue = (type == nodeTeleIn) ? "teleOutId" : "teleInId";
						int uId = road[strKey].i;

						// A new node pairs with an earlier node whose opposite id equals this
						// node's id; both entries are then pointed at each other's cell, and the
						// loop stops at once.
						foreach (var pair in telePortDict)
						{
							MTJSONObject pnTele = pair.Key;
							int pnIndex = pair.Value;
							int vId = pnTele.GetInt(strValue, 0);
							if (vId == uId)
							{
								telePortDict.Add(road, pnIndex);
								telePortDict[pnTele] = i;
								break;
							}
						}
						if (!telePortDict.ContainsKey(road))
						{
							telePortDict.Add(road, i);
						}
					}
				}

				// 再寻找路径
				MTJSONObject curDrop = startDrop;
				int curIndex = startIndex;
				bool isFindStop = false;
				HashSet<MTJSONObject> checkedRoadList = new HashSet<MTJSONObject>();
				// The walk goes forward from the start along exitSide and ends for good if it
				// reaches the end cell. If it runs out first, at a dead end, off the list or on a
				// cell already scored, it restarts once from the end and walks backward along the
				// reverse of entrySide. checkedRoadList keeps any cell from being scored twice.
				// With no start cell, only the backward walk runs.
				while (true)
				{
					if (curDrop == null)
					{
						if (!isFindStop && stopDrop != null)
						{
							curDrop = stopDrop;
							curIndex = stopIndex;
							isFindStop = true;
						}
						else
						{
							break;
						}
					}

					MTJSONObject addition = curDrop["addition"];
					if (addition != null && addition["type"].i == (int)AdditionType.Cloud)
					{
						starScore += addition.GetInt("hp", 1) * CommonConfig.GetAdditionScore(AdditionType.Cloud);
					}
					MTJSONObject element = curDrop["element"];
					if (element != null)
					{
						ElementType type = (ElementType)element["type"].i;
						if (type == ElementType.Waffle)
						{
							starScore += element.GetInt("hp", 1) * CommonConfig.GetElementScore(ElementType.Waffle);
						}
						else if (type == ElementType.Button)
						{
							starScore += element.GetInt("hp", 1) * CommonConfig.GetElementScore(ElementType.Button);
						}
					}
					MTJSONObject obstacle = curDrop["obstacle"];
					if (obstacle != null && obstacle["type"].i == (int)ObstacleType.Pretzel)
					{
						starScore += obstacle.GetInt("hp", 1) * CommonConfig.GetObstacleScore(ObstacleType.Pretzel);
					}

					checkedRoadList.Add(curDrop);
					//防死循环
					if (!isFindStop && curDrop == stopDrop)
					{
						// The forward walk reaching the end ends the whole walk.
						break;
					}
					
					MTJSONObject nextDrop = null;
					MTJSONObject road = curDrop["roadNode"];
					if (road != null)
					{
						int nodeType = road["nodeType"].i;
						// Teleports jump only in the walk's direction: teleport-in going forward,
						// teleport-out going backward. The out argument moves curIndex to the
						// partner cell.
						if ((nodeType == nodeTeleIn && !isFindStop) || (nodeType == nodeTeleOut && isFindStop))
						{
							if(telePortDict.TryGetValue(road, out curIndex))
							{
								nextDrop = cellList[curIndex];
							}
						}
						else
						{
							Vector2 nextDir;
							if (!isFindStop)
							{
								nextDir = DirectionUtil.dirToV2(LERoad.ParseExitSideToOutDirection((RoadNodeModel.NextRoadNodeDirection)road.GetInt("exitSide", 0)));
							}
							else
							{
								nextDir = DirectionUtil.dirToV2(LERoad.ParseEntrySideToInDirection((RoadNodeModel.NextRoadNodeDirection)road.GetInt("entrySide", 0)));
								// Going backward, the entry direction is reversed to step to the
								// previous cell.
								nextDir = -nextDir;
							}
							// Next index in row-major order: index 21 with colSpan 9 and a step of
							// (1, 0) gives 22; an index outside the list ends the walk.
							int nextR = (int)(curIndex / (float)colSpan) + (int)nextDir.y;
							int nextC = curIndex % colSpan + (int)nextDir.x;

							curIndex = nextR * colSpan + nextC;

							if (curIndex >= 0 && curIndex < cellList.Count)
							{
								nextDrop = cellList[curIndex];
							}
						}
					}
					
					// A cell already scored ends the current walk instead of looping.
					if (nextDrop != null && !checkedRoadList.Contains(nextDrop))
					{
						curDrop = nextDrop;
					}
					else
					{
						curDrop = null;
					}
				}
				return starScore;
			}

			// 任意消除获得积分
			List<MTJSONObject> targetList = _data["targets"].list;
			for (int i = 0, iMax = targetList.Count; i < iMax; i++)
			{
				MTJSONObject targetData = targetList[i];
				ItemType type = (ItemType)targetData["type"].i;
				// A target without subType passes -1 to the score lookup.
				int subType = targetData.GetInt("subType", -1);
				int num = targetData["num"].i;
				starScore += num * CommonConfig.GetItemScore(type, subType);
			}
			return starScore;
		}

		/// <summary>
		/// Stars are numbered from 1; anything outside the stored list gives 0.
		/// </summary>
		public int GetStarScore(int starNum)
		{
			List<MTJSONObject> starScoreList = _data["starScores"].list;
			if (starNum >= 1 && starNum <= starScoreList.Count)
			{
				return starScoreList[starNum - 1].i;
			}
			return 0;
		}
		
		/// <summary>
		/// Only positive scores for an existing star are written; the list entry is replaced with a
		/// new node.
		/// </summary>
		public void SetStarScore(int starNum, int score)
		{
			List<MTJSONObject> starScoreList = _data["starScores"].list;
			if (starNum >= 1 && starNum <= starScoreList.Count && score > 0)
			{
				starScoreList[starNum - 1] = new MTJSONObject(score);
			}
		}
		
		// target
		public bool HasTarget(ItemType type, int subtype = -1, int color = -1)
		{
			// -1 for subtype or color means any value.
			return FindTargetIndex((ItemType)type, subtype, color) != -1;
		}
		
		/// <summary>
		/// Targets are numbered from 1; a missing subType or colour reads as 0, and an out-of-range
		/// number resets the given target.
		/// </summary>
		public void GetTarget(int targetNum, LELevelTarget target)
		{
			List<MTJSONObject> targetDataList = _data["targets"].list;
			if (targetNum >= 1 && targetNum <= targetDataList.Count)
			{
				MTJSONObject targetData = targetDataList[targetNum - 1];
				target.type = (ItemType)targetData["type"].i;
				target.subtype = targetData.GetInt("subType", 0);
				target.color = (ElementColor)targetData.GetInt("color", 0);
				target.amount = targetData["num"].i;
			}
			else
			{
				target.Reset();
			}
		}
		
		/// <summary>
		/// Rewrites the target list to match the array: existing dicts are updated in place, new
		/// ones appended, extra ones removed, so 3 stored targets and 2 given leave 2. subType is
		/// stored only when positive and colour only when not None; other keys on a reused dict
		/// remain.
		/// </summary>
		public void SetTargets(LELevelTarget[] targets)
		{
			List<MTJSONObject> targetDataList = _data["targets"].list;
			for (int i = 0, iMax = targets.Length; i < iMax; i++)
			{
				MTJSONObject targetData = null;
				if (i < targetDataList.Count)
				{
					targetData = targetDataList[i];
				}
				else
				{
					targetData = MTJSONObject.CreateDict();
					targetDataList.Add(targetData);
				}
				
				LELevelTarget target = targets[i];
				targetData.Set("type", (int)target.type);
				if (target.subtype > 0)
				{
					targetData.Set("subType", target.subtype);
				}
				else
				{
					targetData.Remove("subType");
				}
				if (target.color != ElementColor.None)
				{
					targetData.Set("color", (int)target.color);
				}
				else
				{
					targetData.Remove("color");
				}
				targetData.Set("num", target.amount);
			}
			if (targetDataList.Count > targets.Length)
			{
				targetDataList.RemoveRange(targets.Length, targetDataList.Count - targets.Length);
			}
		}

		// start props
		public bool IsStartPropEnabled(StartPropType type)
		{
			// Props are stored as their enum names.
			string typeStr = type.ToString();
			List<MTJSONObject> startPropList = _data["startProps"].list;
			for (int i = 0, iMax = startPropList.Count; i < iMax; i++)
			{
				if (startPropList[i].s == typeStr)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Removes the first entry with this name and, when enabling, appends it back, so enabling
		/// one already present moves it to the end of the list.
		/// </summary>
		public void SetStartPropEnabled(StartPropType type, bool enabled)
		{
			string typeStr = type.ToString();
			List<MTJSONObject> startPropList = _data["startProps"].list;
			MTJSONObject propData = null;
			for (int i = 0, iMax = startPropList.Count; i < iMax; i++)
			{
				if (startPropList[i].s == typeStr)
				{
					propData = startPropList[i];
					startPropList.RemoveAt(i);
					break;
				}
			}
			if (enabled)
			{
				if (propData == null)
				{
					propData = new MTJSONObject(typeStr);
				}
				startPropList.Add(propData);
			}
		}
		
		// extra props
		public bool IsPropEnabled(PropsType type)
		{
			string typeStr = type.ToString();
			List<MTJSONObject> propList = _data["props"].list;
			for (int i = 0, iMax = propList.Count; i < iMax; i++)
			{
				if (propList[i].s == typeStr)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Same scheme as the start props, on the "props" list.
		/// </summary>
		public void SetPropEnabled(PropsType type, bool enabled)
		{
			string typeStr = type.ToString();
			List<MTJSONObject> propList = _data["props"].list;
			MTJSONObject propData = null;
			for (int i = 0, iMax = propList.Count; i < iMax; i++)
			{
				if (propList[i].s == typeStr)
				{
					propData = propList[i];
					propList.RemoveAt(i);
					break;
				}
			}
			if (enabled)
			{
				if (propData == null)
				{
					propData = new MTJSONObject(typeStr);
				}
				propList.Add(propData);
			}
		}
		
		public LevelLaunchSource GetMode()
		{
			// A level with no "mode" reads as 0.
			return (LevelLaunchSource)_data.GetInt("mode", 0);
		}

		public void SetMode(LevelLaunchSource mode)
		{
			_data.Set("mode", (int)mode);
		}
		
		// grid
		public int GetMoves()
		{
			return _data.GetInt("moves", 0);
		}
		public void SetMoves(int n)
		{
			_data.Set("moves", n);
		}
		
		public bool IsShowDirection()
		{
			return _data.GetBool("isShowDirection", false);
		}

		public void SetShowDirection(bool b)
		{
			if (b)
			{
				_data.Set("isShowDirection", true);
			}
			else
			{
				_data.Remove("isShowDirection");
			}
		}

		/// <summary>
		/// Only Rabbit has a random cap, stored as "maxRandomBearBiscuitNum"; every other type
		/// reads 0.
		/// </summary>
		public int GetMaxRandomElement(ElementType type)
		{
			switch (type)
			{
				case ElementType.Rabbit:
					return gridData.GetInt("maxRandomBearBiscuitNum", 0);
				default:
					return 0;
			}
		}
		
		public void SetMaxRandomElement(ElementType type, int num)
		{
			switch (type)
			{
				case ElementType.Rabbit:
					// A cap of 0 or less removes the key, so absent means 0; other types are
					// ignored.
					if (num > 0)
					{
						gridData.Set("maxRandomBearBiscuitNum", num);
					}
					else
					{
						gridData.Remove("maxRandomBearBiscuitNum");
					}
					break;
			}
		}

		/// <summary>
		/// Only FlyMob has an active cap; CanTest requires it when fly mobs are a target.
		/// </summary>
		public int GetMaxElement(ElementType type)
		{
			switch (type)
			{
				case ElementType.FlyMob:
					return gridData.GetInt("maxActiveFlyMobNum", 0);
				default:
					return 0;
			}
		}
		
		/// <summary>
		/// Types without a cap are ignored; 0 or less removes the key.
		/// </summary>
		public void SetMaxElement(ElementType type, int n)
		{
			switch (type)
			{
				case ElementType.FlyMob:
					if (n > 0)
					{
						gridData.Set("maxActiveFlyMobNum", n);
					}
					else
					{
						gridData.Remove("maxActiveFlyMobNum");
					}
					break;
			}
		}

		/// <summary>
		/// Only Bubble has an active cap; CanTest requires it when bubbles are a target.
		/// </summary>
		public int GetMaxObstacle(ObstacleType type)
		{
			switch (type)
			{
				case ObstacleType.Bubble:
					return gridData.GetInt("maxActiveBubbleNum", 0);
				default:
					return 0;
			}
		}
		
		public void SetMaxObstacle(ObstacleType type, int n)
		{
			switch (type)
			{
				case ObstacleType.Bubble:
					if (n > 0)
					{
						gridData.Set("maxActiveBubbleNum", n);
					}
					else
					{
						gridData.Remove("maxActiveBubbleNum");
					}
					break;
			}
		}

		/// <summary>
		/// Only Honey has a cap; CanTest requires it when honey is a target.
		/// </summary>
		public int GetMaxAddition(AdditionType type)
		{
			switch (type)
			{
				case AdditionType.Honey:
					return gridData.GetInt("maxHoneyNum", 0);
				default:
					return 0;
			}
		}

		public void SetMaxAddition(AdditionType type, int n)
		{
			switch (type)
			{
				case AdditionType.Honey:
					if (n > 0)
					{
						gridData.Set("maxHoneyNum", n);
					}
					else
					{
						gridData.Remove("maxHoneyNum");
					}
					break;
			}
		}

		public bool IsCakeBombEnabled()
		{
			return _data.GetBool("hasCakeBomb", false);
		}
		
		/// <summary>
		/// The stored list is shown as comma-separated text; no list gives an empty string.
		/// </summary>
		public string GetCakeBombData()
		{
			return JoinMTJSONList(_data["cakeBombData"], ",", string.Empty);
		}
		
		/// <summary>
		/// Enabling parses the text into the stored list, reusing it when present; disabling
		/// removes both keys.
		/// </summary>
		public void SetCakeBombEnabled(bool enabled, string data)
		{
			if (enabled)
			{
				_data.Set("hasCakeBomb", true);
				_data.Set("cakeBombData", SplitIntsStringToMTJSONList(data, ",", _data["cakeBombData"]));
			}
			else
			{
				_data.Remove("hasCakeBomb");
				_data.Remove("cakeBombData");
			}
		}

		public bool IsRedGreenPowerEnabled()
		{
			return _data.GetBool("redGreenPowerEnable", false);
		}

		/// <summary>
		/// 100 when the level stores no count.
		/// </summary>
		public int GetRedGreenPowerFullCount()
		{
			return _data.GetInt("redGreenPowerFullCount", 100);
		}

		/// <summary>
		/// Both keys are always written, the flag and the count parsed from the text.
		/// </summary>
		public void SetRedGreenPower(bool enabled, string count)
		{
			_data.Set("redGreenPowerEnable", enabled);
			int countInt = GetRedGreenPowerFullCount();
			int.TryParse(count, out countInt);
			_data.Set("redGreenPowerFullCount", countInt);
		}

		public int GetDiamonsCount()
		{
			return _data.GetInt("diamonsCount", 0);
		}
		
		/// <summary>
		/// Stores the count parsed from the text under "diamonsCount".
		/// </summary>
		public void SetDiamonsCount(string count)
		{
			int countInt = GetDiamonsCount();
			int.TryParse(count, out countInt);
			_data.Set("diamonsCount", countInt);
		}
		
		// seed
		public bool IsButterflyTargetEnabled()
		{
			// The "fishTargetFinder" dict existing is the enable flag. The butterfly getters and
			// setters below index into it directly, so they expect it to be enabled first.
			return _seedData["fishTargetFinder"] != null;
		}
		
		public void SetButterflyTargetEnabled(bool enabled)
		{
			if (enabled)
			{
				// Enabling keeps any existing settings; only a missing dict is created.
				if (_seedData["fishTargetFinder"] == null)
				{
					_seedData.Add("fishTargetFinder", MTJSONObject.CreateDict());
				}
			}
			else
			{
				_seedData.Remove("fishTargetFinder");
			}
		}

		public bool IsButterflyTargetPriorityBasedOnRemainNum()
		{
			return _seedData["fishTargetFinder"].GetBool("priorityBasedOnRemainNum", false);
		}

		public void SetButterflyTargetPriorityBasedOnRemainNum(bool b)
		{
			_seedData["fishTargetFinder"].Set("priorityBasedOnRemainNum", b);
		}

		public ObstacleType GetButterflyForcedObstacleTarget()
		{
			return (ObstacleType)_seedData["fishTargetFinder"].GetInt("forcedObstacleType", 0);
		}
		
		public void SetButterflyForcedObstacleTarget(ObstacleType type)
		{
			_seedData["fishTargetFinder"].Set("forcedObstacleType", (int)type);
		}

		public ElementType GetButterflyForcedElementTarget()
		{
			return (ElementType)_seedData["fishTargetFinder"].GetInt("forcedElementType", 0);
		}
		
		public void SetButterflyForcedElementTarget(ElementType type)
		{
			_seedData["fishTargetFinder"].Set("forcedElementType", (int)type);
		}
		
		public bool IsMultipleDropEnabled()
		{
			// multiDrop existing under itemGeneratorManager is the enable flag; the multi-drop
			// accessors below index into it, so they need it enabled.
			return _seedData["itemGeneratorManager"]["multiDrop"] != null;
		}
		
		public void SetMultipleDropEnabled(bool enabled)
		{
			if (enabled)
			{
				if (_seedData["itemGeneratorManager"]["multiDrop"] == null)
				{
					_seedData["itemGeneratorManager"].Add("multiDrop", MTJSONObject.CreateDict());
				}
			}
			else
			{
				_seedData["itemGeneratorManager"].Remove("multiDrop");
			}
		}
		
		/// <summary>
		/// initCount may be a single number or a list; either way an array comes back, with one
		/// element for a number. Absent gives null.
		/// </summary>
		public int[] GetMultiDropInitCounts()
		{
			MTJSONObject counts = _seedData["itemGeneratorManager"]["multiDrop"]["initCount"];
			if (counts != null)
			{
				int[] t;
				if (counts.isList)
				{
					List<MTJSONObject> countList = counts.list;
					t = new int[countList.Count];
					for (int i = 0, iMax = countList.Count; i < iMax; i++)
					{
						t[i] = countList[i].i;
					}
				}
				else
				{
					t = new int[1];
					t[0] = counts.i;
				}
				return t;
			}
			return null;
		}
		
		/// <summary>
		/// Mirrors GetMultiDropInitCounts: one value is stored as a number, several as a list, and
		/// null or empty removes the key.
		/// </summary>
		public void SetMultiDropInitCount(int[] values)
		{
			if (values != null && values.Length > 0)
			{
				if (values.Length == 1)
				{
					_seedData["itemGeneratorManager"]["multiDrop"].Set("initCount", values[0]);
				}
				else
				{
					MTJSONObject multiDropInitCounts = MTJSONObject.CreateList();
					for (int i = 0, iMax = values.Length; i < iMax; i++)
					{
						multiDropInitCounts.Add(values[i]);
					}
					_seedData["itemGeneratorManager"]["multiDrop"].Set("initCount", multiDropInitCounts);
				}
			}
			else
			{
				_seedData["itemGeneratorManager"]["multiDrop"].Remove("initCount");
			}
		}
		
		public int GetMultiDropMinInterval()
		{
			return _seedData["itemGeneratorManager"]["multiDrop"].GetInt("minInterval", 0);
		}
		public void SetMultiDropMinInterval(int value)
		{
			_seedData["itemGeneratorManager"]["multiDrop"].Set("minInterval", value);
		}
		
		public int GetMultiDropMaxInterval()
		{
			return _seedData["itemGeneratorManager"]["multiDrop"].GetInt("maxInterval", 0);
		}
		public void SetMultiDropMaxInterval(int value)
		{
			_seedData["itemGeneratorManager"]["multiDrop"].Set("maxInterval", value);
		}
		
		public int GetMultiDropMaxSpawnPerRound()
		{
			return _seedData["itemGeneratorManager"]["multiDrop"].GetInt("maxSpawnPerRound", 0);
		}
		public void SetMultiDropMaxSpawnPerRound(int value)
		{
			_seedData["itemGeneratorManager"]["multiDrop"].Set("maxSpawnPerRound", value);
		}

		// collections
		public bool IsRandomCollectionsEnabled()
		{
			// True as soon as any cell of the working grid holds a collection.
			List<MTJSONObject> cellList = gridData["cells"].list;
			for (int i = 0, iMax = cellList.Count; i < iMax; i++)
			{
				MTJSONObject cellData = cellList[i];
				if (cellData != null && cellData["collection"] != null)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Works out how many of each collection kind are random and stores that as collR. It
		/// starts from the grid's counts per kind, or from the given ones, and caps each by the
		/// count collR already holds: 3 placed and 2 stored give 2, while 3 placed and 5 stored
		/// give 3. A kind without a stored count gets its full count, and stored kinds absent from
		/// the grid are dropped. With no collections, collR and presetCollR are removed and null is
		/// returned.
		/// </summary>
		public Dictionary<string, int> GetRandomCollections(Dictionary<string, int> collections = null)
		{
			if (collections == null)
			{
				collections = _grid.GetCollectionInfo();
			}
			// 如果没有碎片集合就直接返回
			if (collections == null || collections.Count == 0)
			{
				_seedData.Remove("collR");
				_seedData.Remove("presetCollR");
				return null;
			}

			Dictionary<string, int> randColls = new Dictionary<string, int>(collections);

			MTJSONObject collRData = _seedData["collR"];
			if (collRData == null)
			{
				collRData = MTJSONObject.CreateDict();
				_seedData.Add("collR", collRData);
			}

			// 不超过原数量
			Dictionary<string, MTJSONObject>.Enumerator e1 = collRData.dict.GetEnumerator();
			while (e1.MoveNext())
			{
				string kind = e1.Current.Key;
				if (randColls.ContainsKey(kind))
				{
					int count = e1.Current.Value.i;
					randColls[kind] = Mathf.Min(count, randColls[kind]);
				}
			}

			// 更新
			collRData.dict.Clear();
			Dictionary<string, int>.Enumerator e2 = randColls.GetEnumerator();
			while (e2.MoveNext())
			{
				string kind = e2.Current.Key;
				int count = e2.Current.Value;
				collRData.Add(kind, count);
			}

			return randColls;
		}

		/// <summary>
		/// Replaces collR with the given counts; null or empty removes collR and presetCollR.
		/// </summary>
		public void SetRandomCollections(Dictionary<string, int> randColls)
		{
			if (randColls == null || randColls.Count == 0)
			{
				_seedData.Remove("collR");
				_seedData.Remove("presetCollR");
				return;
			}

			MTJSONObject collRData = _seedData["collR"];
			if (collRData == null)
			{
				collRData = MTJSONObject.CreateDict();
				_seedData.Add("collR", collRData);
			}
			else
			{
				collRData.dict.Clear();
			}

			Dictionary<string, int>.Enumerator e = randColls.GetEnumerator();
			while (e.MoveNext())
			{
				collRData.Add(e.Current.Key, e.Current.Value);
			}
		}
		
		public bool IsRandomColorWeightsEnabled()
		{
			return _seedData["initUnmatch"] != null;
		}
		
		/// <summary>
		/// Enabling keeps existing weights; disabling removes them.
		/// </summary>
		public void SetRandomColorWeightsEnabled(bool enabled)
		{
			if (enabled)
			{
				if (_seedData["initUnmatch"] == null)
				{
					_seedData.Add("initUnmatch", MTJSONObject.CreateDict());
				}
			}
			else
			{
				_seedData.Remove("initUnmatch");
			}
		}
		
		/// <summary>
		/// Returns a weight for every ElementColor name except None and Popcorn, 1000 by default,
		/// overridden by the stored initUnmatch value for each name it knows; stored names not in
		/// the enum are ignored.
		/// </summary>
		public Dictionary<string, int> GetRandomColorWeights()
		{
			HashSet<string> unusedElemColorNames = new HashSet<string>() { ElementColor.None.ToString(), ElementColor.Popcorn.ToString() };
			string[] aliveElemColorNames = System.Enum.GetNames(typeof(ElementColor));
			Dictionary<string, int> colorWeights = new Dictionary<string, int>(aliveElemColorNames.Length - 1);
			for (int i = 0, iMax = aliveElemColorNames.Length; i < iMax; i++)
			{
				string colorName = aliveElemColorNames[i];
				if (unusedElemColorNames.Contains(colorName))
				{
					continue;
				}
				colorWeights.Add(colorName, 1000);
			}
			
			if (IsRandomColorWeightsEnabled())
			{
				Dictionary<string, MTJSONObject> initUnmatchData = _seedData["initUnmatch"].dict;
				
				Dictionary<string, MTJSONObject>.Enumerator e = initUnmatchData.GetEnumerator();
				while (e.MoveNext())
				{
					string colorName = e.Current.Key;
					if (colorWeights.ContainsKey(colorName))
					{
						colorWeights[colorName] = e.Current.Value.i;
					}
				}
			}
			return colorWeights;
		}
		
		/// <summary>
		/// initUnmatch must exist, which SetRandomColorWeightsEnabled(true) ensures; its contents
		/// are replaced wholesale.
		/// </summary>
		public void SetRandomColorWeights(Dictionary<string, int> randColorWeights)
		{
			MTJSONObject initUnmatchData = _seedData["initUnmatch"];
			initUnmatchData.dict.Clear();
			
			Dictionary<string, int>.Enumerator e = randColorWeights.GetEnumerator();
			while (e.MoveNext())
			{
				initUnmatchData.Add(e.Current.Key, e.Current.Value);
			}
		}
		
		public int GetElementWeightCount()
		{
			if(_seedData["itemGeneratorManager"]["weightedItems"] != null)
			{
				return _seedData["itemGeneratorManager"]["weightedItems"].count;
			}
			return 0;
		}
		
		/// <summary>
		/// Defaults when absent: subType 0, colour 0, hp 1.
		/// </summary>
		public void GetElementWeight(int index, LEElementWeight elementWeight)
		{
			MTJSONObject weightData = _seedData["itemGeneratorManager"]["weightedItems"][index];
			elementWeight.type = (ElementType)weightData["element"]["type"].i;
			elementWeight.subtype = weightData["element"].GetInt("subType", 0);
			elementWeight.color = (ElementColor)weightData["element"].GetInt("color", 0);
			elementWeight.hp = weightData["element"].GetInt("hp", 1);
			elementWeight.weight = weightData["weight"].i;
		}
		
		/// <summary>
		/// Rewrites the weighted item list like SetTargets: reuse, append, trim. subType is stored
		/// only when positive, colour only when not None, and hp only above 1, so hp 1 is the
		/// default. Null or empty removes the list.
		/// </summary>
		public void SetElementWeights(LEElementWeight[] elementWeights)
		{
			if (elementWeights == null || elementWeights.Length == 0)
			{
				_seedData["itemGeneratorManager"].Remove("weightedItems");
				return;
			}
			
			MTJSONObject weightDataList = _seedData["itemGeneratorManager"]["weightedItems"];
			if (weightDataList == null)
			{
				weightDataList = MTJSONObject.CreateList();
				_seedData["itemGeneratorManager"].Add("weightedItems", weightDataList);
			}
			List<MTJSONObject> weightList = weightDataList.list;
			for (int i = 0, iMax = elementWeights.Length; i < iMax; i++)
			{
				MTJSONObject weightItem = null;
				if (i < weightList.Count)
				{
					weightItem = weightList[i];
				}
				else
				{
					weightItem = MTJSONObject.CreateDict();
					weightList.Add(weightItem);
				}
				
				MTJSONObject data = weightItem["element"];
				if (data == null)
				{
					data = MTJSONObject.CreateDict();
					weightItem.Add("element", data);
				}
				
				LEElementWeight model = elementWeights[i];
				data.Set("type", (int)model.type);

				if (model.subtype > 0)
				{
					data.Set("subType", model.subtype);
				}
				else
				{
					data.Remove("subType");
				}
				
				if (model.color != ElementColor.None)
				{
					data.Set("color", (int)model.color);
				}
				else
				{
					data.Remove("color");
				}

				if (model.hp > 1)
				{
					data.Set("hp", model.hp);
				}
				else
				{
					data.Remove("hp");
				}
				
				weightItem.Set("weight", model.weight);
			}
			
			if (weightList.Count > elementWeights.Length)
			{
				weightList.RemoveRange(elementWeights.Length, weightList.Count - elementWeights.Length);
			}
		}
		
		public bool IsOldGeneratorsEnabled()
		{
			// Old generators count as on until UseNewMethod is true.
			return !_seedData["itemGeneratorManager"].GetBool("UseNewMethod", false);
		}
		
		/// <summary>
		/// The same switch the version 2 migration makes.
		/// </summary>
		public void DisableOldGenerators()
		{
			_seedData["itemGeneratorManager"].Set("UseNewMethod", true);
			_seedData.Remove("generators");
			_seedData.Remove("levelGenerator");
		}
		
		/// <summary>
		/// Null when the seed has no old generators list.
		/// </summary>
		public int[] GetOldGeneratorIds()
		{
			int[] newCreateIds = null;
			MTJSONObject generatorDataList = _seedData["generators"];
			if (generatorDataList != null)
			{
				newCreateIds = new int[generatorDataList.count];
				for (int i = 0, iMax = generatorDataList.count; i < iMax; i++)
				{
					newCreateIds[i] = generatorDataList[i]["id"].i;
				}
			}
			return newCreateIds;
		}
		
		/// <summary>
		/// Null when there is no itemGenerators list; each entry is read into a fresh model.
		/// </summary>
		public LEGeneratorModel[] GetGenerators()
		{
			MTJSONObject generatorDataList = _seedData["itemGeneratorManager"]["itemGenerators"];
			if (generatorDataList != null)
			{
				List<MTJSONObject> generatorList = generatorDataList.list;
				LEGeneratorModel[] models = new LEGeneratorModel[generatorList.Count];
				for (int i = 0, iMax = generatorList.Count; i < iMax; i++)
				{
					LEGeneratorModel m = new LEGeneratorModel(0);
					m.Deserialize(generatorList[i]);
					models[i] = m;
				}
				return models;
			}
			return null;
		}

		/// <summary>
		/// Serialises into existing nodes where they exist, appends new ones and trims extras, so
		/// the stored list matches the array length.
		/// </summary>
		public void SetGenerators(LEGeneratorModel[] generatorModels)
		{
			MTJSONObject generatorDataList = _seedData["itemGeneratorManager"]["itemGenerators"];
			if (generatorDataList == null)
			{
				generatorDataList = MTJSONObject.CreateList();
				_seedData["itemGeneratorManager"].Add("itemGenerators", generatorDataList);
			}
			List<MTJSONObject> generatorDataListList = generatorDataList.list;
			for (int i = 0, iMax = generatorModels.Length; i < iMax; i++)
			{
				if (i < generatorDataListList.Count)
				{
					generatorModels[i].Serialize(generatorDataListList[i]);
				}
				else
				{
					generatorDataListList.Add(generatorModels[i].Serialize(null));
				}
			}
			
			if (generatorDataListList.Count > generatorModels.Length)
			{
				generatorDataListList.RemoveRange(generatorModels.Length, generatorDataListList.Count - generatorModels.Length);
			}
		}

		/// <summary>
		/// Drop ids are the dict keys, stored as text; a key that is not a number makes int.Parse
		/// throw.
		/// </summary>
		public int[] GetAllGiftPackDropIds()
		{
			MTJSONObject giftPackDrops = _seedData["giftPackDrops"];
			if (giftPackDrops != null)
			{
				List<int> values = new List<int>(giftPackDrops.count);
				Dictionary<string, MTJSONObject>.Enumerator e = giftPackDrops.dict.GetEnumerator();
				while (e.MoveNext())
				{
					int id = int.Parse(e.Current.Key);
					values.Add(id);
				}
				return values.ToArray();
			}
			return new int[0];
		}

		public Dictionary<int, LEGiftPackDropModel> GetGiftPackDrops()
		{
			Dictionary<int, LEGiftPackDropModel> drops = new Dictionary<int, LEGiftPackDropModel>();
			MTJSONObject giftPackDrops = _seedData["giftPackDrops"];
			if (giftPackDrops != null)
			{
				Dictionary<string, MTJSONObject>.Enumerator e = giftPackDrops.dict.GetEnumerator();
				while (e.MoveNext())
				{
					int id = int.Parse(e.Current.Key);
					LEGiftPackDropModel dropModel = new LEGiftPackDropModel();
					dropModel.Deserialize(e.Current.Value);
					drops.Add(id, dropModel);
				}
			}
			return drops;
		}

		/// <summary>
		/// Replaces all drops; ids become string keys.
		/// </summary>
		public void SetGiftPackDrops(Dictionary<int, LEGiftPackDropModel> dropModels)
		{
			MTJSONObject giftPackDrops = _seedData["giftPackDrops"];
			if (giftPackDrops == null)
			{
				giftPackDrops = MTJSONObject.CreateDict();
				_seedData.Add("giftPackDrops", giftPackDrops);
			}
			giftPackDrops.dict.Clear();

			Dictionary<int, LEGiftPackDropModel>.Enumerator e = dropModels.GetEnumerator();
			while (e.MoveNext())
			{
				string key = e.Current.Key.ToString();
				MTJSONObject value = e.Current.Value.Serialize();
				giftPackDrops.Add(key, value);
			}
		}

		/// <summary>
		/// x is the column count and y the row count, each 9 when not stored.
		/// </summary>
		public Vector2 GetCameraViewport()
		{
			return new Vector2()
			{
				x = gridData.GetInt("cameraColCount", 9),
				y = gridData.GetInt("cameraRowCount", 9)
			};
		}

		/// <summary>
		/// Clamps both to 1..9 and stores only values other than 9, the default: 12 rows become 9
		/// and the key is removed, while 0 columns become 1 and are stored.
		/// </summary>
		public void SetCameraViewport(int rows, int cols)
		{
			rows = Mathf.Max(1, Mathf.Min(rows, 9));
			cols = Mathf.Max(1, Mathf.Min(cols, 9));

			if (rows != 9)
			{
				gridData.Set("cameraRowCount", rows);
			}
			else
			{
				gridData.Remove("cameraRowCount");
			}
			if (cols != 9)
			{
				gridData.Set("cameraColCount", cols);
			}
			else
			{
				gridData.Remove("cameraColCount");
			}
		}

		public string GetCameraPreviewPath()
		{
			return gridData.GetString("cameraMoveSequenceLevelBegin", string.Empty);
		}

		/// <summary>
		/// Empty or null removes the path; CanTest checks the ids in it.
		/// </summary>
		public void SetCameraPreviewPath(string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				gridData.Set("cameraMoveSequenceLevelBegin", value);
			}
			else
			{
				gridData.Remove("cameraMoveSequenceLevelBegin");
			}
		}

		public CameraTrackType GetCameraTrackType()
		{
			return (CameraTrackType)gridData.GetInt("cameraTrackType", (int)CameraTrackType.Normal);
		}

		/// <summary>
		/// Normal, the default, is stored as absence.
		/// </summary>
		public void SetCameraTrackType(CameraTrackType value)
		{
			if (value != CameraTrackType.Normal)
			{
				gridData.Set("cameraTrackType", (int)value);
			}
			else
			{
				gridData.Remove("cameraTrackType");
			}
		}

		public int GetCameraBackLines()
		{
			return gridData.GetInt("backLines", 0);
		}

		/// <summary>
		/// 0 or less removes the key.
		/// </summary>
		public void SetCameraBackLines(int value)
		{
			if (value > 0)
			{
				gridData.Set("backLines", value);
			}
			else
			{
				gridData.Remove("backLines");
			}
		}

		/// <summary>
		/// Linear search of the stored seeds by id; an invalid model or a negative id gives -1.
		/// </summary>
		private int FindSeedIndex(int seedId)
		{
			if (!isValid)
			{
				return -1;
			}
			
			if (seedId >= 0)
			{
				for (int i = 0, iMax = _seedDataList.Count; i < iMax; i++)
				{
					if (_seedDataList[i]["id"].i == seedId)
					{
						return i;
					}
				}
			}
			
			return -1;
		}
		
		/// <summary>
		/// Does nothing when no stored seed has the open id, for example after Reset.
		/// </summary>
		private void SaveSeed()
		{
			int seedIndex = FindSeedIndex(_seedId);
			if (seedIndex == -1)
			{
				return;
			}
			
			MTJSONObject borders = _grid.data["borders"];
			_grid.Save();
			
			// 网格保存后触发
			if (GridSaved != null)
			{
				GridSaved(_grid);
			}

			// 保存前的处理
			CheckCollectionsOnSaveSeed();

			// Stored as a clone so the saved seed and the working copy can be edited separately
			// afterwards; this must come after the collection step above, and before the star
			// scores, which read the stored seed 0.
			_seedDataList[seedIndex] = _seedData.Clone();

			// 自动得分
			CheckAutoStarScoresOnSaveSeed();

			// The stored copy keeps the borders that Save moved to the saved origin; the working
			// grid goes on with its own, whose keys match its cells.
			if (borders != null) _grid.data.Set("borders", borders);
		}
		
		private void CheckTargetsOnSave()
		{
			// 返送带和过河的 Num 为 1
			int targetIndex = FindTargetIndex(ItemType.Element, (int)ElementType.Road);
			// Only the first road target found is changed.
			if (targetIndex != -1)
			{
				_data["targets"][targetIndex].Set("num", 1);
			}
		}

		private void CheckCollectionsOnSaveSeed()
		{
			// Besides returning the counts, GetRandomCollections rewrites collR, or removes it
			// with presetCollR when the grid has no collections.
			Dictionary<string, int> collections = GetRandomCollections();
			// 有随机碎片集合
			if (collections != null && collections.Count > 0)
			{				
				// 检查 preset 的有效性
				if (!ValidatePresetCollections(collections))
				{
					// 选择最得体的位置放置
					UpdatePresetCollections(collections);
				}
			}
		}

		private void CheckAutoStarScoresOnSaveSeed()
		{
			// Only seed 0 triggers recalculation, since GetAutoStarScore reads the first stored
			// seed.
			if (_seedId != 0)
			{
				return;
			}

			// 改变了目标或步数后需要重新计算得分
			UpdateAutoStarScores();
		}

		/// <summary>
		/// Checks that presetCollR places exactly the random collections: each row and column pair
		/// must hit a cell with a collection of a counted kind, every kind must be used exactly its
		/// count, and no two placed rectangles may overlap. Any failure returns false.
		/// </summary>
		private bool ValidatePresetCollections(Dictionary<string, int> randColls)
		{
			// 不存在 preset
			MTJSONObject presetCollR = _seedData["presetCollR"];
			// No preset at all counts as invalid.
			if (presetCollR == null)
			{
				return false;
			}

			// 统计碎片集合的分配错误
			int colSpan = gridData["colSpan"].i;
			List<MTJSONObject> cellList = gridData["cells"].list;
			Dictionary<string, int> collections = new Dictionary<string, int>(randColls);
			List<MTJSONObject> presetList = presetCollR.list;
			List<Rect> cellRectList = new List<Rect>(presetList.Count / 2);
			// Pairs are read two entries at a time; an odd trailing entry is ignored.
			for (int i = 0, iMax = presetList.Count / 2 * 2; i < iMax; i += 2)
			{
				int r = presetList[i].i;
				int c = presetList[i + 1].i;
				int index = r * colSpan + c;

				// 放上去的格子必须有碎片集合
				if (index < 0 || index >= cellList.Count || cellList[index] == null)
				{
					return false;
				}
				MTJSONObject cellData = cellList[index];
				
				MTJSONObject collectionData = cellData["collection"];
				if (collectionData == null)
				{
					return false;
				}
				CollectionType type = (CollectionType)collectionData["type"].i;
				int rowSpan = collectionData["rowSpan"].i;
				int colSpan1 = collectionData["colSpan"].i;
				string rand;
				// The kind key puts the larger span first: a collection 1 row by 2 columns gives
				// the type name followed by _2_1.
				if (rowSpan >= colSpan1)
				{
					rand = type + "_" + rowSpan + "_" + colSpan1;
				}
				else
				{
					rand = type + "_" + colSpan1 + "_" + rowSpan;
				}
				
				int remainCount;
				if (!collections.TryGetValue(rand, out remainCount))
				{
					return false;
				}
				// Each placement uses up one of its kind; a count left above or below zero fails
				// the check after the loop.
				collections[rand] = remainCount - 1;
				
				// Rect x and y are column and row, width and height the spans.
				cellRectList.Add(new Rect(c, r, colSpan1, rowSpan));
			}
			
			// 检查每种碎片集合使用情况
			foreach (var pair in collections)
			{
				if (pair.Value != 0)
				{
					return false;
				}
			}
			
			// 检查重叠
			for (int i = 0, iMax = cellRectList.Count - 1; i < iMax; i++)
			{
				Rect c1 = cellRectList[i];
				for (int j = i + 1, jMax = cellRectList.Count; j < jMax; j++)
				{
					Rect c2 = cellRectList[j];
					// Rect.Overlaps needs a shared area, so rectangles that only touch along an
					// edge pass: columns 0 to 2 and 2 to 3 do not overlap.
					if (c1.Overlaps(c2))
					{
						return false;
					}
				}
			}
			
			// 验证通过
			return true;
		}

		/// <summary>
		/// Searches for a random non-overlapping placement of every random collection. kinds
		/// repeats each kind by its count; each attempt shuffles kinds and the candidate cells of
		/// every kind, then gives each kind instance its first candidate still available, removing
		/// candidates that overlap it. An attempt succeeds when every instance got a cell; up to 50
		/// attempts run, and if all fail presetCollR is left empty.
		/// </summary>
		private void UpdatePresetCollections(Dictionary<string, int> randColls)
		{
			// 可用index
			Dictionary<string, List<MTJSONObject>> classifiedCollections = _grid.GetClassifiedCollections();
			// 随机碎片预设的 Kinds
			List<string> kinds = new List<string>();
			// A count of 2 for a kind adds that kind twice.
			Dictionary<string, int>.Enumerator ee = randColls.GetEnumerator();
			while (ee.MoveNext())
			{
                int kk = 0;
				for (int j = ee.Current.Value; kk < j; kk++)
				{
					kinds.Add(ee.Current.Key);
				}
			}

			// presetCollR 格式：[r1, c1, r2, c2, r3, c3, ...]，成对保存碎片集合的起始位置
			if (_seedData["presetCollR"] == null)
			{
				_seedData.Add("presetCollR", MTJSONObject.CreateList());
			}
			List<MTJSONObject> presets = _seedData["presetCollR"].list;
			HashSet<MTJSONObject> available = new HashSet<MTJSONObject>();
			List<MTJSONObject> removeCollections = new List<MTJSONObject>();

			// 多次尝试
			int step = 0;
            while(true)
			{
				if(step++ >= 50)
				{
					break;
				}

				// Each attempt starts from an empty preset and all candidates available.
				presets.Clear();

                available.Clear();
                kinds.RandomShuffle();
                foreach (var e in classifiedCollections)
                {
                    var list = e.Value;
                    if(list.Count > 1)
                        list.RandomShuffle();
                    foreach (var item in list)
                        available.Add(item);
                }

                for (int i = 0; i < kinds.Count; i++)
                {
                    var kind = kinds[i];
                    var list = classifiedCollections[kind];

                    MTJSONObject cell = null;
                    for (int j = 0, jMax = list.Count; j < jMax; j++)
                    {
                        if (available.Contains(list[j]))
                        {
                            cell = list[j];
                            presets.Add(new MTJSONObject(cell["row"].i));
                            presets.Add(new MTJSONObject(cell["col"].i));
                            available.Remove(cell);
                            break;
                        }
                    }

                    if(cell != null)
                    {
                        // The chosen cell was removed first, so only other candidates are tested;
                        // removal waits until the scan ends because the set is being enumerated.
                        foreach (var e in available)
                        {
                            Rect rect = new Rect(cell["col"].i, cell["row"].i, cell["colSpan"].i, cell["rowSpan"].i);
                            Rect rect2 = new Rect(e["col"].i, e["row"].i, e["colSpan"].i, e["rowSpan"].i);
                            if (rect.Overlaps(rect2))
                                removeCollections.Add(e);
                        }
                        foreach (var e in removeCollections)
                        {
                            available.Remove(e);
                        }
                        removeCollections.Clear();
                    }
                    else
                    {
                        // A kind with no candidate left ends this attempt.
                        break;
                    }
                }

                // Two entries per placed instance means every one was placed.
                if (presets.Count == kinds.Count * 2)
                {
                    return;
                }
			}

			// After 50 failed attempts presetCollR stays as an empty list, which CanTest reports.
			presets.Clear();
		}

		/// <summary>
		/// Index of the first target matching the type, and the subtype and colour unless they are
		/// -1; a missing subType or colour reads as 0. -1 when none match.
		/// </summary>
		private int FindTargetIndex(ItemType type, int subtype = -1, int color = -1)
		{
			List<MTJSONObject> targetDataList = _data["targets"].list;
			for (int i = 0, iMax = targetDataList.Count; i < iMax; i++)
			{
				MTJSONObject targetData = targetDataList[i];
				if ((int)type != targetData["type"].i)
				{
					continue;
				}
				if (subtype != -1 && subtype != targetData.GetInt("subType", 0))
				{
					continue;
				}
				if (color != -1 && color != targetData.GetInt("color", 0))
				{
					continue;
				}
				return i;
			}
			return -1;
		}
		
		/// <summary>
		/// num of the target at a 0-based index, or 0 outside the list.
		/// </summary>
		private int GetTargetAmountAt(int targetIndex)
		{
			List<MTJSONObject> targetDataList = _data["targets"].list;
			if (targetIndex >= 0 && targetIndex < targetDataList.Count)
			{
				return targetDataList[targetIndex]["num"].i;
			}
			return 0;
		}

		/// <summary>
		/// Handler type for the grid events; GridInitStart passes null.
		/// </summary>
		public delegate void OnGridAction(LEGridModel gridModel);
	}
}
