/*
 * Replays a recorded match from GamePlayTracker's two lists. One list holds grid-state snapshots
 * and the other holds player operations, each tagged with a round id and a time in milliseconds.
 * Update moves a replay clock (_startTime) toward the time of the next round (_roundTime). When
 * the clock gets there, the round with the lower id is consumed: either the whole board is rebuilt
 * through ClearAllGameObjects and InitGrid, or a swap or prop animation starts and holds the clock
 * until it finishes. InitGrid decodes each cell's 64-bit flag word into tiles, additions,
 * elements, obstacles and roads under the holder transforms. Pause, Continue, NextStep and
 * PriorStep let the user step through rounds, and PriorStep relies on the flat round list that
 * StartGameReplay builds through RefreshRoundDataList.
 */
using UnityEngine;
using System.Collections.Generic;

using QuabeRex.Utils;


using Spine.Unity;
using Spine;

using UnityEngine.UI;

public class ReplayScene : MonoBehaviour {

	/// <summary>
	/// Set in Start, so Instance stays null until this component's Start has run.
	/// </summary>
	private static ReplayScene _instance;

	public static ReplayScene Instance {
		get {
			return _instance;
		}
	}

	/// <summary>
	/// Bit flags tested against each cell's 64-bit state word in InitGrid. The element fields use
	/// bits 12 to 27 and 32 to 34, between these flags.
	/// </summary>
	private const ulong STATE_BACK = 0x1;
	private const ulong STATE_COLLECT = 0x2;
	private const ulong STATE_DIRECTION = 0x4;
	private const ulong STATE_DYE_RUG = 0x8;
	private const ulong STATE_ICE = 0x100;
	private const ulong STATE_PRETZEL = 0x400;
	private const ulong STATE_BUBBLE = 0x800;
	private const ulong STATE_ROAD = 0x10000000;
	private const ulong STATE_JAM = 0x20000000;
	private const ulong STATE_HONEY = 0x40000000;
	private const ulong STATE_DUST = 0x80000000;

	/// <summary>
	/// Length in milliseconds of one swap leg; a failed swap plays two legs, out and back.
	/// </summary>
	private float _exchangeTotalTime = 400f;

	/// <summary>
	/// True from StartGameReplay until both recorded lists are used up or StopGameReplay runs.
	/// </summary>
	private bool _isPlaying;
	/// <summary>
	/// While true, a swap or prop animation is running and the replay clock in _startTime does not
	/// advance.
	/// </summary>
	private bool _isOperationning;

	/// <summary>
	/// Kind of the round the clock is counting toward: 1 for an operation, 0 for a grid state.
	/// UpdateUI picks its label from it.
	/// </summary>
	private int _nextRoundType = 1;

	/// <summary>
	/// Milliseconds left in the current animation, counted down by scaled frame time.
	/// </summary>
	int _exchangeOperationTime;

	GameObject _exchangeGO1 = null;
	GameObject _exchangeGO2 = null;

	Vector2 _exchangePos1 = default(Vector2);
	Vector2 _exchangePos2 = default(Vector2);

	/// <summary>
	/// Set when the recorded swap did not succeed, so the pieces play a second leg back to where
	/// they started.
	/// </summary>
	bool _exchangeFailed = false;

	public Transform gridRoot;
	public Transform tilesHolder;
	public Transform collectionHolder;
	public Transform elementHolder;
	public Transform additionHolder;
	public Transform conveyerHolder;
	public Transform propsHolder;
	public Transform nextHintHolder;
	public Transform exchangeHintHolder;
	public Transform roadHolder;

	public Texture2D tilesTexture;
	public Texture2D tilesTextureRed;

	private List<TargetItem> targets;

	GameObject _hint1;
	GameObject _hint2;

	int _totalTime = 0;

	int _curRoundId = 0;
	/// <summary>
	/// Replay clock in milliseconds, on the same scale as the recorded round times.
	/// </summary>
	long _startTime = 0;
	/// <summary>
	/// Recorded time of the next round; when _startTime reaches it, that round is consumed.
	/// </summary>
	long _roundTime = 0;
	/// <summary>
	/// Index of the next unconsumed entry in ReplayDataGridState. _curOperationId does the same for
	/// ReplayDataOperation, and _curRoundId holds the id of the last consumed round.
	/// </summary>
	int _curStateId = 0;
	int _curOperationId = 0;

	//播放器是否暂停
	bool _pause = false;

	/// <summary>
	/// One entry per round in id order, built by RefreshRoundDataList. PriorStep reads entry
	/// roundId - 1 to find a round's kind, time and list index.
	/// </summary>
	List<RoundData> _roundDataList = new List<RoundData>();

	public bool isPause {
		get {
			return _pause;
		}
	}

	float _playSpeed = 1;
	public float PlaySpeed
	{
		// Scales every clock and animation step. The label found by name shows the value, e.g. 2
		// becomes "2X".
		set {
			_playSpeed = value;
            Transform speedText = GameObject.Find("speedRate").transform;
            speedText.GetComponent<Text>().text = _playSpeed.ToString() + "X";
        }
	}

	// Use this for initialization
	void Start () {
		// Only the singleton reference is set here; playback waits for StartGameReplay.
		_instance = this;
	}
	
	// Update is called once per frame
	void Update () {

		// Each frame either advances a running animation or, when none runs, moves the clock and
		// consumes the next due round.
		if (_isPlaying) {
			if (_isOperationning) {
				// Both pieces were found on the board, so this is a swap animation; otherwise only
				// the timer runs, as for a prop icon.
				if (_exchangeGO1 != null && _exchangeGO2 != null) {
					if (!_pause) {
						// Converts seconds to scaled milliseconds, e.g. a 0.016 s frame at speed 2
						// removes 32 ms. While paused the animation holds still.
						_exchangeOperationTime -= (int)(Time.deltaTime*1000*_playSpeed);
					}
					if (_exchangeOperationTime > 0) {
						// Linear blend from the start cell to the other cell: with 100 of 400 ms
						// left, the first piece sits at 0.25 of pos1 plus 0.75 of pos2.
						Vector3 pos = _exchangePos1 * _exchangeOperationTime 
                            / _exchangeTotalTime + _exchangePos2 * 
                            (1 - _exchangeOperationTime / _exchangeTotalTime);
						_exchangeGO1.transform.localPosition = new Vector3(pos.x,pos.y, 
							_exchangeGO1.transform.localPosition.z);
						pos = _exchangePos2 * _exchangeOperationTime / _exchangeTotalTime 
							+ _exchangePos1 * (1 - _exchangeOperationTime / _exchangeTotalTime);
						_exchangeGO2.transform.localPosition = new Vector3(pos.x,pos.y, 
							_exchangeGO1.transform.localPosition.z);
					} else {
						// Snaps both pieces exactly onto each other's cells so _getElementGO can
						// later find them by exact position.
						_exchangeGO1.transform.localPosition = new Vector3(_exchangePos2.x,_exchangePos2.y, 
							_exchangeGO1.transform.localPosition.z);
						_exchangeGO2.transform.localPosition = new Vector3(_exchangePos1.x,_exchangePos1.y, 
							_exchangeGO2.transform.localPosition.z);

						// Swapping the two references and restarting the timer makes the same
						// blend carry each piece back to its own cell. The flag is cleared so the
						// return leg ends the animation.
						if (_exchangeFailed) {
							GameObject temp = _exchangeGO1;
							_exchangeGO1 = _exchangeGO2;
							_exchangeGO2 = temp;
							_exchangeOperationTime = (int)_exchangeTotalTime;
							_exchangeFailed = false;
						}else {
							ClearAnimationTempData();
						}
					}
				}else {
					if (!_pause) {
						_exchangeOperationTime -= (int)(Time.deltaTime*1000*_playSpeed);
					}
					// Once the timer runs out, the operation ends and any prop icon is removed.
					if(_exchangeOperationTime <= 0) {
						_isOperationning = false;
						propsHolder.RemoveAllChildren();
					}
				}

			}else {
				if (!_pause) {
					_startTime += (long)(Time.deltaTime*1000*_playSpeed);
				}
				// Clamped so the clock never passes the round it is serving.
				if (_startTime >= _roundTime) {
					_startTime = _roundTime;

					GridStateItem gridState = null;
					OperationItem opera = null;

					// Peeks at the next entry of each list; a null means that list is used up.
					if (_curStateId < GamePlayTracker.Instance.ReplayDataGridState.Count) {
						gridState = GamePlayTracker.Instance.ReplayDataGridState[_curStateId];
					}
					if (_curOperationId < GamePlayTracker.Instance.ReplayDataOperation.Count) {
						opera = GamePlayTracker.Instance.ReplayDataOperation[_curOperationId];
					}

					// Nothing is left in either list, so playback stops and UpdateUI shows the
					// result.
					if (gridState == null && opera == null) {
						_isPlaying = false;
					}else {
						// A used-up list counts as int.MaxValue so the other list always wins; on
						// equal ids the operation is taken.
						int gridStepId = gridState != null ? gridState.roundId : int.MaxValue;
						int operaStepId = opera != null ? opera.roundId : int.MaxValue;
						// Round ids are expected to run 1, 2, 3 across both lists, so the consumed
						// entry should carry this id; a mismatch is only logged.
						_curRoundId ++;
						if (gridStepId < operaStepId) {
							if(gridState.roundId != _curRoundId) {
								Debug.LogError("StartGameReplay error: state round is not grid state!");
							}
							_curStateId ++;

							// A grid state replaces the board completely. _curStateId was advanced
							// first, so InitGrid compares this state with the next one.
							ClearAllGameObjects();
							
							InitGrid(gridState);
						} else {
							if (opera.roundId != _curRoundId) {
								Debug.LogError("StartGameReplay error: operation round is not operation!");
							}
							_curOperationId ++;

							_isOperationning = true;
							// Type 1 is a swap of cells (c1, r1) and (c2, r2); type 2 shows a prop
							// icon at (c1, r1) for one swap duration.
							if (opera.OperType == 1) {
								_exchangeFailed = !opera.success;
								
								_exchangeOperationTime = (int)_exchangeTotalTime;
								
								// Pieces are found by their exact cell position in elementHolder.
								// A missing piece leaves a null and the swap becomes a timed
								// pause.
								_exchangeGO1 = _getElementGO(opera.c1,opera.r1);
								_exchangeGO2 = _getElementGO(opera.c2,opera.r2);
								
								_exchangePos1 = new Vector2(opera.c1, opera.r1);
								_exchangePos2 = new Vector2(opera.c2, opera.r2);
							} else if(opera.OperType == 2) {
								Sprite propImage = null;
								if(opera.propIdx == PropsType.Spoon) {
									propImage = AssetUtility.CreateGamePropImage (PropsType.Spoon);
								}else if (opera.propIdx == PropsType.Cross) {
									propImage = AssetUtility.CreateGamePropImage (PropsType.Cross);
								}else if (opera.propIdx == PropsType.ColorBomb) {
									propImage = AssetUtility.CreateGamePropImage (PropsType.ColorBomb);
								}
								
								// For other prop kinds no icon is made and the timer keeps its
								// current value.
								if(propImage != null) {
									GameObject propGO = new GameObject("Prop" + opera.propIdx);
									SpriteRenderer sr = propGO.AddComponent<SpriteRenderer>();
									sr.sprite = propImage;
									
									Transform prop_tr = propGO.transform;
									
									prop_tr.localPosition = new Vector3(opera.c1,opera.r1,props_z);
									
									propsHolder.AddChild(prop_tr);
									
									_exchangeOperationTime = (int)_exchangeTotalTime;
								}
							}
						}

						// Looks ahead to the next round to set the clock target, its kind and the
						// swap hint for an upcoming operation.
						gridState = null;
						opera = null;
						if (_curStateId < GamePlayTracker.Instance.ReplayDataGridState.Count) {
							gridState = GamePlayTracker.Instance.ReplayDataGridState[_curStateId];
						}
						if (_curOperationId < GamePlayTracker.Instance.ReplayDataOperation.Count) {
							opera = GamePlayTracker.Instance.ReplayDataOperation[_curOperationId];
						}
						// With both lists used up the target stays unchanged, so the next frame
						// consumes nothing and stops playback.
						if(gridState == null && opera == null) {
							
						} else {
							gridStepId = gridState != null ? gridState.roundId : int.MaxValue;
							operaStepId = opera != null ? opera.roundId : int.MaxValue;
							if(gridStepId < operaStepId) {
								_roundTime = gridState.time;
								_nextRoundType = 0;
							}else {
								_roundTime = opera.time;
								_nextRoundType = 1;

								UpdateHint(opera);
							}
						}

						// While paused, the swap hints must follow the newly drawn state.
						if (_pause) {
							RemoveAllSwapable();
							ShowAllSwapable();
							// opera is null once the operations ran out, which hides the hint.
							UpdateHint(opera);
						}
					}
				}
			}
		}

		// The labels are refreshed every frame, also after playback ends.
		UpdateUI ();

	} //Update

	/// <summary>
	/// Creates the two selection markers on first use, since ClearAllGameObjects destroys them and
	/// drops the references. It then places them on the cells of a swap, or hides them for anything
	/// else.
	/// </summary>
	protected void UpdateHint(OperationItem opera)
	{
		if (_hint1 == null) {
            _hint1 = AssetUtility.InstantiatePrefab("Level/Grid/SpineSelect");
            _hint1.transform.localScale = new Vector3(0.61f, 0.61f, 0.61f);
            _hint1.name = "hint1";
            nextHintHolder.transform.AddChild(_hint1.transform);
		}
		if (_hint2 == null) {
            _hint2 = AssetUtility.InstantiatePrefab("Level/Grid/SpineSelect");
            _hint2.transform.localScale = new Vector3(0.61f, 0.61f, 0.61f);
            _hint2.name = "hint2";
            nextHintHolder.transform.AddChild(_hint2.transform);
		}

		if (opera != null && opera.OperType == 1) {
			_hint1.transform.localPosition = new Vector3(opera.c1,opera.r1,hint_z);
			_hint2.transform.localPosition = new Vector3(opera.c2,opera.r2,hint_z);
			
			_hint1.SetActive(true);
			_hint2.SetActive(true);
		}else {
			_hint1.SetActive(false);
			_hint2.SetActive(false);
		}
	}

	//----------------------------------
	//
	//			重放功能
	//
	//----------------------------------
	public void StartGameReplay(int level, int time) {

		// Requires at least one recorded state, whose round should be 1. That first state is drawn
		// and the clock starts at its time.
		if (GamePlayTracker.Instance.ReplayDataGridState != null) {
			_curRoundId = 1;
			GridStateItem gridState = GamePlayTracker.Instance.ReplayDataGridState[0];
			if(gridState.roundId != _curRoundId) {
				Debug.LogError("StartGameReplay error: first round is not grid state!");
			}

			// The camera position is fixed; cells are laid out one unit apart from (0, 0) by
			// column and row.
			Camera.main.transform.position = new Vector3 (4, 5, Camera.main.transform.position.z);

			// The first target is the first operation's time, and its cells are marked straight
			// away. Without operations the clock already sits at its target, so the first frame
			// consumes the next round at once.
			if (GamePlayTracker.Instance.ReplayDataOperation.Count > 0) {
				_roundTime = GamePlayTracker.Instance.ReplayDataOperation [0].time;
				UpdateHint(GamePlayTracker.Instance.ReplayDataOperation [0]);
			} else {
				_roundTime = gridState.time;
			}

			InitGrid(gridState);

			_startTime = gridState.time;
			_isPlaying = true;
			// State 0 is consumed here, so the next state read is index 1.
			_curStateId = 1;
			_curOperationId = 0;
			_nextRoundType = 1;

			RefreshRoundDataList();
		}
	}

	public void StopGameReplay() {
		// Ends playback and any running animation, then removes every drawn object.
		_isPlaying = false;
		_isOperationning = false;
		ClearAllGameObjects();
	}

	protected void ClearAllGameObjects() {
		
		// Empties every holder. nextHintHolder owns the hint markers, so their references are
		// cleared for UpdateHint to rebuild them.
		tilesHolder.RemoveAllChildren();
		collectionHolder.RemoveAllChildren();
		elementHolder.RemoveAllChildren();
		additionHolder.RemoveAllChildren();
		conveyerHolder.RemoveAllChildren();
		propsHolder.RemoveAllChildren();
		nextHintHolder.RemoveAllChildren();
		roadHolder.RemoveAllChildren();

        _hint1 = null;
        _hint2 = null;
	}

	/// <summary>
	/// Depth per layer, from tiles at 1.0 to hints at -0.8, giving a fixed draw order. conveyer_z
	/// is never set and stays 0.
	/// </summary>
	private float tiles_z = 1.0f;
    private float road_z = -0.1f;
    private float collection_z = -0.2f;
	private float additions_z = -0.3f;
	private float element_z = -0.4f;
	private float obstacle_z = -0.5f;
	private float props_z = -0.6f;
	private float red_z = -0.7f;
	private float hint_z = -0.8f;
	private float conveyer_z;

	/// <summary>
	/// Builds the board for one state. For every cell it decodes the flag word into objects under
	/// the holders, then lays out the collection zones and fills the target panel. It does not
	/// clear first; callers run ClearAllGameObjects before it.
	/// </summary>
	public void InitGrid(GridStateItem state) {
		
		for(int row = 0; row < GridStateItem.MAX_ROW; row ++) {
			for(int col = 0; col < GridStateItem.MAX_COL; col ++) {
				// Cells are stored row by row, so row 2, column 3 is entry 2 * MAX_COL + 3.
				ulong gridState = state.State[row*GridStateItem.MAX_COL + col];

				if((gridState & STATE_BACK) > 0) {
					// Takes a 100 by 100 pixel area at (1, 1) of the tile texture at 100 pixels
					// per unit, so one tile fills one cell.
					Rect spriteRect = new Rect(0, 0, 100, 100);
					spriteRect.x = 1 ;
					spriteRect.y = 1 ;
					
					Vector2 pivot = new Vector2(0.5f, 0.5f);
					Sprite tilesSprite = Sprite.Create(tilesTexture, spriteRect, pivot,100);
					
					GameObject tileSprite = new GameObject("Tile" + row + "_" + col);
					SpriteRenderer tileSR = tileSprite.AddComponent<SpriteRenderer>();
					tileSR.sprite = tilesSprite;
					
					Transform tile_tr = tileSprite.transform;
					
					tile_tr.localPosition = new Vector3(col, row, tiles_z);
					
					tilesHolder.AddChild(tile_tr);
				}

				// The low four bits are the same bits the BACK, COLLECT, DIRECTION and DYE_RUG
				// flags use; a word ending in 0x3 gives 3.
				ulong colorState = gridState & 0xF;
				
				// Ice, honey and dust are exclusive here: ice wins over honey, and honey over
				// dust.
				if((gridState & STATE_ICE) > 0) {//存在冰块

					GameObject addition = AssetUtility.InstantiatePrefab("Level/Additions/SpineAddition");
					addition.name = "Spine ice";
					SkeletonAnimation skeletonAnimation = addition.GetComponent<SkeletonAnimation>();
					string skin;
					// colorState 2 picks the second ice layer; otherwise a one-layer skin is named
					// after the covering collection, e.g. "IceLayer1_ToyDuck".
					if(colorState == 2) {
						skin = "IceLayer2";
					}else if((gridState & STATE_COLLECT) > 0) {
						skin = "IceLayer1_" + _getCollectName(col, row, state);
					}else {
						skin = "IceLayer1_blank";
					}
					
					skeletonAnimation.initialSkinName = skin;
					skeletonAnimation.Reset();
					addition.transform.localPosition = new Vector3(col, row, additions_z);
					addition.transform.localScale = new Vector3 (0.61f, 0.61f, 1);
					additionHolder.AddChild(addition.transform);
					
				} else if((gridState & STATE_HONEY) > 0) {//存在蜂蜜
					
					GameObject addition = AssetUtility.InstantiatePrefab("Level/Additions/SpineAddition");
                    addition.name = "Spine honey";
                    SkeletonAnimation skeletonAnimation = addition.GetComponent<SkeletonAnimation>();
					// The skin carries the number, e.g. colorState 1 gives "Honey1".
					string skin = "Honey" + colorState;
					skeletonAnimation.initialSkinName = skin;
					skeletonAnimation.Reset();

					addition.transform.localPosition = new Vector3(col, row, additions_z);
					addition.transform.localScale = new Vector3 (0.61f, 0.61f, 1);
					additionHolder.AddChild(addition.transform);
				} else if((gridState & STATE_DUST) > 0) {//存在沙尘云
					
					GameObject addition = AssetUtility.InstantiatePrefab("Level/Additions/SpineCloud");
					addition.name = "Spine cloud";
					SkeletonAnimation skeletonAnimation = addition.GetComponent<SkeletonAnimation>();
					string skin;
					// colorState above 1 gives "dust_Two"; otherwise a road cell gives
					// "dust_Road", and any other cell "dust_blank".
					if(colorState > 1) {
						skin = "dust_Two";
					}else if((gridState & STATE_ROAD) > 0) {
						skin = "dust_Road";
					}else {
						skin = "dust_blank";
					}
					skeletonAnimation.initialSkinName = skin;
					skeletonAnimation.Reset();
					
					addition.transform.localPosition = new Vector3(col, row, additions_z);
					addition.transform.localScale = new Vector3 (0.61f, 0.61f, 1);
					additionHolder.AddChild(addition.transform);
				}

				//传送带方向
				if((gridState & STATE_DIRECTION) > 0) {
					GameObject conveyerObj;
                    conveyerObj = AssetUtility.InstantiatePrefab("Level/Conveyor/ConveyorForward");
                    conveyerObj.name = "conveyer";

                    float scalefactor = 1f;
                    conveyerObj.transform.localPosition = new Vector3(col, row, conveyer_z);
                    conveyerObj.transform.localScale = new Vector3(scalefactor, scalefactor, 1);

                    conveyerHolder.AddChild(conveyerObj.transform);
				}

				if ((gridState & STATE_DYE_RUG) > 0) {
					string resName = "Level/Additions/SpineAddition";
					float scale = 0.61f;
					
					GameObject grid = AssetUtility.InstantiatePrefab(resName);
                    grid.name = "SpineDyeRug";
                    grid.transform.localPosition = new Vector3(col, row, additions_z);
					grid.transform.localScale = new Vector3(scale, scale, 1);
					
					SkeletonAnimation skeletonAnim = grid.GetComponent<SkeletonAnimation>();
					string skinName = "DyeRug_1";
					
					skeletonAnim.initialSkinName = skinName;
					skeletonAnim.Reset();
					additionHolder.AddChild(grid.transform);
				}

				//果酱
				if ((gridState & STATE_JAM) > 0) {
					string resName = "Level/Additions/SpineAddition";
					float scale = 0.61f;

					GameObject grid = AssetUtility.InstantiatePrefab(resName);
                    grid.name = "SpineJam";
                    grid.transform.localPosition = new Vector3(col, row, additions_z);
					grid.transform.localScale = new Vector3(scale, scale, 1);
					
					SkeletonAnimation skeletonAnim = grid.GetComponent<SkeletonAnimation>();
					string skinName = "Jam_1";
					
					skeletonAnim.initialSkinName = skinName;
					skeletonAnim.Reset();
					additionHolder.AddChild(grid.transform);
				}

				// Any nonzero type in bits 12 to 19 means the cell holds an element.
				if((gridState & 0xFF000) > 0)
				{//元素

					// The fields are: type in bits 12-19, colour in bits 20-23, bomb kind in bits
					// 24-27 and variant in bits 32-34. For 0x234000 the type is 0x34 and the
					// colour 2.
					ulong element = (gridState & 0xFF000) >> 12;
					ulong elementColor = (gridState & 0xF00000) >> 20;
					ulong bombType = (gridState & 0xF000000) >> 24;
					ulong copycatChangeType = (gridState & 0x700000000) >> 32;

					ElementType elementType = (ElementType)(int)element;
					// Raw types from SugarOre onward, past CandyRange, are mapped by their offset
					// from SugarOre onto other element types; offsets above 6 keep the raw cast.
					if (element > (ulong)ElementType.CandyRange  && element >= (ulong)ElementType.SugarOre && element <= (ulong)ElementType.Lollipop) {
						switch (element - (ulong)ElementType.SugarOre) {
						case 0:
							elementType = ElementType.FireWork;
							break;
						case 1:
							elementType = ElementType.Candy;
							break;
						case 2:
							elementType = ElementType.FlyMob;
							break;
						case 3:
							elementType = ElementType.Fish;
							break;
						case 4:
							elementType = ElementType.Mob;
							break;
						case 5:
							elementType = ElementType.Fairy;
							break;
						case 6:
							elementType = ElementType.Lollipop;
							break;
						default:
							break;
						}
					}

					string resName = null;
					string skinName = null;
					//缩放比例
					float scale = 0.61f;

					switch (elementType) {
						case ElementType.Jelly:
							{
								resName = "Level/Elements/SpineElements";
								// Skin names embed the colour number: colour 3 gives "brick3_0",
								// and a horizontal bomb of that colour gives "brick3_heng". Colour
								// bombs share one skin.
								skinName = "brick" + elementColor + "_0";
							}
							break;
						case ElementType.Bomb:
							{
								resName = "Level/Elements/SpineElements";
								switch ((BombType)(int)bombType) {
									case BombType.Horizontal:
										{
											skinName = "brick" + elementColor + "_heng";
										} 
										break;
									case BombType.Vertical:
										{
											skinName = "brick" + elementColor + "_shu";
										}
										break;
									case BombType.Square:
										{
											skinName = "brick" + elementColor + "_fang"; 
										}
										break;
									case BombType.Color:
										{
											skinName = "brick_color";						
										}
										break;
								}
							}
							break;
						case ElementType.CupCake:
							{
								resName = "Level/Elements/SpineElements";
								skinName = "Cake";
							}
							break;
						case ElementType.HoneyJar:
							{
								resName = "Level/Elements/SpineElements";
								skinName = "HoneyJar";

							}
							break;
						case ElementType.MusicNote:
							{
								resName = "Level/Elements/SpineElements";
								skinName = "MusicNote1";
							}
							break;
						case ElementType.Candy:
							{
								resName = "Level/Elements/SpineElements";
								skinName = "Gift_" + elementColor;
							}
							break;

						case ElementType.Fish:
							{
								resName = "Level/Elements/SpineElements";
								skinName = "clover" + elementColor + "_0";
							}
							break;

						case ElementType.FireWork:
							{
								resName = "Level/Elements/SpineElements";
								// The variant number picks the skin, e.g. variant 1 gives
								// "AngryBirds1".
								skinName = "AngryBirds" + copycatChangeType;
							}
							break;
						case ElementType.Waffle:
							{
								resName = "Level/Elements/SpineWaffle";
								skinName = "Waffle" + copycatChangeType;
								// A variant of 0 falls back to "Waffle1"; variant 2 gives
								// "Waffle2".
								if(copycatChangeType <= 0) {
									skinName = "Waffle1";
								}
							}
							break;
						case ElementType.JamJar:
							{
								resName = "Level/Elements/JamJar";
								skinName = "JamJar_3";

							}
							break;

						case ElementType.PopcornBucket:
							{
								resName = "Level/Elements/PopcornBucket";
								skinName = "PopcornBucket_3";
							}
							break;

						case ElementType.BubbleNozzle:
							{
								resName = "Level/Elements/SpineBubbleNozzle";
								skinName = "BubbleNozzle_0";
							}
							break;
	
						case ElementType.CottonCandy:
							{
								resName = "Level/Elements/SpineCottonCandy";
								skinName = "cotton_candyNO.0";
							}
							break;

						case ElementType.FlyMob:
							{
								resName = "Level/Elements/SpineFlyMob";
								skinName = "FlyMob" + elementColor;
							}
							break;

						case ElementType.Mob:
							{
								resName = "Level/Elements/SpineMob";
								skinName = "default";
							}
							break;

						case ElementType.Fairy:
							{
								resName = "Level/Elements/SpineFairy";
								skinName = "default";
							}
							break;

						case ElementType.Lollipop:
							{
								resName = "Level/Elements/SpineLollipop";
								skinName = "default";
							}
							break;
					}

					GameObject grid = AssetUtility.InstantiatePrefab (resName);
                    grid.name = "Spine" + elementType;
                    grid.SetAlpha(1.0f);
					grid.transform.localPosition = new Vector3(col, row, element_z);
					grid.transform.localScale = new Vector3 (scale, scale, 1);
					grid.transform.localEulerAngles = new Vector3 (0, 0, 0);
					SkeletonAnimation skeletonAnim = grid.GetComponent<SkeletonAnimation>();
					// Some prefabs keep the skeleton on a child, so the child is searched when the
					// root has none.
					if (skeletonAnim != null) {
						skeletonAnim.initialSkinName = skinName;
						skeletonAnim.Reset();
					} else {
						skeletonAnim = grid.GetComponentInChildren<SkeletonAnimation>();
						skeletonAnim.initialSkinName = skinName;
						skeletonAnim.Reset();
					}

					elementHolder.AddChild(grid.transform);
				}

				if ((gridState & STATE_PRETZEL) > 0) { //椒盐卷
					string resName = "Level/Obstacles/Pretzel";
					float scale = 0.61f;

					GameObject grid = AssetUtility.InstantiatePrefab(resName);
                    grid.name = "Pretzel";
                    grid.transform.localPosition = new Vector3(col, row, obstacle_z);
					grid.transform.localScale = new Vector3(scale, scale, 1);

					additionHolder.AddChild(grid.transform);
				}

				if ((gridState & STATE_BUBBLE) > 0) { //bubble
					string resName = "Level/Elements/SpineElements";
					float scale = 0.61f;

					GameObject grid = AssetUtility.InstantiatePrefab(resName);
                    grid.name = "Bubble";
                    grid.transform.localPosition = new Vector3(col, row, obstacle_z);
					grid.transform.localScale = new Vector3(scale, scale, 1);

					SkeletonAnimation skeletonAnim = grid.GetComponent<SkeletonAnimation>();
					string skinName = "Bubble";


					skeletonAnim.initialSkinName = skinName;
					skeletonAnim.Reset();

					additionHolder.AddChild(grid.transform);
				}

				if ((gridState & STATE_ROAD) > 0) {//道路
					string resName = "Level/Road/RoadNodeNormal";

					GameObject roadObj = AssetUtility.InstantiatePrefab(resName);
					roadObj.name = "Road";
					roadObj.transform.localPosition = new Vector3(col, row, road_z);
					
					roadHolder.AddChild(roadObj.transform);
				}

		
				// Marks cells that change before the next recorded state. When InitGrid is called
				// from Update, _curStateId already points past the drawn state, and each cell
				// whose word differs there gets a red square.
				if(_curStateId < GamePlayTracker.Instance.ReplayDataGridState.Count) {
					GridStateItem state2 = GamePlayTracker.Instance.ReplayDataGridState[_curStateId];
					ulong gridState2 = state2.State[row*GridStateItem.MAX_COL + col];
			
					if(gridState2 != gridState ) {
						Rect spriteRect = new Rect(0, 0, tilesTextureRed.width, tilesTextureRed.height);
						
						Vector2 pivot = new Vector2(0.5f, 0.5f);
						Sprite tilesSprite = Sprite.Create(tilesTextureRed, spriteRect, pivot);
						
						GameObject tileSprite = new GameObject("red" + row + "_" + col);
						SpriteRenderer tileSR = tileSprite.AddComponent<SpriteRenderer>();
						tileSR.sprite = tilesSprite;
						
						Transform tile_tr = tileSprite.transform;
						
						// The red square uses the whole red texture, doubled in size.
						tile_tr.localScale = new Vector3(2, 2, 1);
						tile_tr.localPosition = new Vector3(col, row, red_z);
						
						tilesHolder.AddChild(tile_tr);
					}
				}
			}
		}

		// Collection zones span several cells; type 1 is a unicorn and type 2 a duck.
		for(int index = 0; index < state.collection.Count; index ++) {
			string resName = null;
			CollectionItem collect = state.collection[index];
			float angle = 0;
			float xScale = 0.33f;
			float yScale = 0.33f;
			if(collect.type == 1) {
				resName = "Level/Collections/ToyUnicorn";
				// A unicorn wider than tall is turned 90 degrees, and the halved factor moves to x
				// so the turned sprite matches the span. For example, 2 wide by 1 tall gives a
				// scale of 0.33 by 0.33.
				if(collect.colSpan > collect.rowSpan) {
					angle = 90;
					xScale = 0.165f;
				} else {
					yScale = 0.165f;
				}
			} else if(collect.type == 2) {
				resName = "Level/Collections/ToyDuck";
			}
			
			GameObject zoneObj = AssetUtility.InstantiatePrefab(resName);

			// Centre of the span: column 2 with span 2 gives 2 + 1 - 0.5 = 2.5, between cells 2
			// and 3.
			float posX = collect.col + collect.colSpan/2f - 0.5f;
			float posY = collect.row + collect.rowSpan/2f - 0.5f;
			zoneObj.transform.localPosition = new Vector3(posX, posY, collection_z);
			zoneObj.transform.localScale = new Vector3(xScale * collect.colSpan, yScale * collect.rowSpan, 1);
			zoneObj.transform.localRotation = Quaternion.Euler(0, 0, angle);
			
			collectionHolder.AddChild(zoneObj.transform);
		}

		targets = state.targets;

		// The target panel has slots target1 to target4. Each listed target fills a slot with its
		// image and an "eliminated/required" count, e.g. "3/10".
		Transform targetRoot = GameObject.Find("targetRoot").transform;

		//初始化目标
		if (targets != null) {
			for (int i = 0; i < targets.Count; i++) {
				Transform target = targetRoot.Find ("target" + (i + 1));
				if (target != null) {
					target.gameObject.SetActive (true);
					string resURL = GetResourceURL (targets [i].type, targets [i].subType, targets [i].color);
					GameObject go = ResourceUtils.Load<GameObject> ("Requires/" + resURL);
					Transform trans = target.Find ("Image");
					trans.GetComponentInChildren<Image> ().sprite = go.GetComponent<SpriteRenderer> ().sprite;
					trans.gameObject.SetActive (true);
					Transform text = target.Find ("textbg").Find ("Text");
					Text numCountsText = text.GetComponent<Text> ();
					numCountsText.text = targets [i].numElim + "/" + targets [i].numReq;
				}
			}
	
			// Slots past the number of targets are hidden.
			for(int i = targets.Count; i < 4; i++) {
				Transform target = targetRoot.Find ("target" + (i + 1));
				target.gameObject.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Gives the collection type covering the cell, for the ice skin. The first matching zone of
	/// type 1 or 2 wins; with no match the duck name is returned.
	/// </summary>
	private string _getCollectName(int col, int row, GridStateItem state) {

		for(int index=0; index < state.collection.Count; index ++) {
			CollectionItem collect = state.collection[index];
			if(col >= collect.col && col <= collect.col + collect.colSpan 
				&& row >= collect.row && row <= collect.row + collect.rowSpan) {
				
				if(collect.type == 2) {
					return "ToyDuck";
				} else if(collect.type == 1) {
					return "ToyUnicorn";
				}
			}
		}
		
		return "ToyDuck";
	}
	
	/// <summary>
	/// Finds the element drawn at (col, row) by exact position equality. This works because
	/// elements are placed, and swaps end, on whole cell coordinates at element_z. Returns null
	/// when no element is there.
	/// </summary>
	private GameObject _getElementGO(int col, int row) {
		for(int index=0; index < elementHolder.childCount; index ++) {
			if(elementHolder.GetChild(index).transform.localPosition.Equals(new Vector3(col,row,element_z)) ) {
				return elementHolder.GetChild(index).gameObject;
			}
		}
		
		return null;
	}

	protected void OnGUI() {

	}
		
	/// <summary>
	/// Looks the labels up by name every frame. When stopped, it shows the tracker's result (pass,
	/// fail or quit). While playing, it shows the milliseconds until the next operation (never
	/// below 0) or until the next state. The operation label shows remaining over total, e.g. 7 /
	/// 10 after 3 operations.
	/// </summary>
	protected void UpdateUI() {
		GameObject stateText = GameObject.Find("stateText");
		GameObject operText = GameObject.Find("operationText");

		if (_isPlaying == false) {
			if (GamePlayTracker.Instance.Result == GameResult.Pass) {
				stateText.GetComponent<Text>().text = "过关!"; 
			}else if (GamePlayTracker.Instance.Result == GameResult.Fail) {
				stateText.GetComponent<Text>().text = "失败!";
			}else if (GamePlayTracker.Instance.Result == GameResult.Quit) {
				stateText.GetComponent<Text>().text = "放弃游戏!";
			}
		}else {
			string str = null;
			if (_nextRoundType == 1) {
				long timePass = _roundTime > _startTime ? _roundTime - _startTime : 0;
				str = "下次操作: " + timePass;
			}else {
				str = "正在消除: " + (_roundTime - _startTime);
			}
			stateText.GetComponent<Text>().text = str;
		}
		string str2 = "剩余操作次数: " + (GamePlayTracker.Instance.ReplayDataOperation.Count - _curOperationId)
			+ " / " + GamePlayTracker.Instance.ReplayDataOperation.Count;
		operText.GetComponent<Text>().text = str2;
	}

	/// <summary>
	/// Builds the name of a target image loaded under "Requires/". A Jelly of colour 2 gives
	/// "brick2", and a MusicNote gives "MusicNote" plus the colour's enum name. Other elements,
	/// additions and obstacles use their enum name.
	/// </summary>
	public string GetResourceURL(ItemType type, int subType, ElementColor color) {
		string resourceURL = string.Empty;
		if (type == ItemType.Element) {
			if (subType == (int)ElementType.Jelly) {
				resourceURL = "brick" + (int)color;
			}else if (subType == (int)ElementType.FlyMob) {
				resourceURL = "FlyMob" + (int)color;
			}else if (subType == (int)ElementType.CupCake) {
				resourceURL = "Cake";
			}else if (subType == (int)ElementType.MusicNote) {
				resourceURL = ElementType.MusicNote.ToString() + color.ToString();
			}else {
				resourceURL = ((ElementType)subType).ToString ();
			}

		} else if (type == ItemType.Addition) {
			resourceURL = ((AdditionType)subType).ToString ();
		} else if (type == ItemType.Obstacle) {
			resourceURL = ((ObstacleType)subType).ToString ();
		} else if (type == ItemType.Collection) {
			resourceURL = "Toy";
		} else if (type == ItemType.Jam) {
			resourceURL = "Jam";
		}

		return resourceURL;
	}

	public void Pause() {
		// Pausing freezes the clock and animations and shows every swap listed in the current
		// state.
		_pause = true;
		ShowAllSwapable ();
	}
	public void Continue() {
		// Resuming removes the swap hints drawn by Pause.
		_pause = false;
		RemoveAllSwapable ();
	}

	private void ShowAllSwapable() {
		// _curStateId - 1 is the last state drawn. swapable holds cell pairs as (column, row)
		// key-value entries, read two at a time.
		GridStateItem state = GamePlayTracker.Instance.ReplayDataGridState [_curStateId-1];
		GameObject prefabSwap = ResourceUtils.Load<GameObject> ("StartProps/Stripe");
		for (int i = 0; i < state.swapable.Count; i+=2) {
			int c1 = state.swapable[i].Key;
			int r1 = state.swapable[i].Value;
			int c2 = state.swapable[i + 1].Key;
			int r2 = state.swapable[i + 1].Value;
			
			GameObject go = new GameObject ("swapableHint" + i);
			SpriteRenderer sr = go.AddComponent<SpriteRenderer> ();
			sr.sprite = prefabSwap.GetComponent<SpriteRenderer>().sprite;
			// The hint sits midway between the two cells and is turned 90 degrees for a swap
			// within one row; (2, 3) and (3, 3) give (2.5, 3), turned.
			go.transform.localPosition = new Vector3 ((c1+c2)/2f, (r1+r2)/2f, hint_z);
			go.transform.localScale = new Vector3(0.6f,1.2f,1);
			
			if(r1 == r2) {
				go.transform.localRotation = Quaternion.Euler(0,0,90);
			}

			exchangeHintHolder.AddChild (go.transform);
		}
	}

	private void RemoveAllSwapable() {
		exchangeHintHolder.RemoveAllChildren ();
	}

	public void NextStep() {
		// Jumps the clock to the next round's time so the next frame consumes it, and ends a
		// running animation. A failed swap still plays its return leg, because the zeroed timer
		// only finishes the first leg.
		_startTime = _roundTime;
		_exchangeOperationTime = 0;
	}

	public void PriorStep() {
		if (_curRoundId > 1) {
			// Steps back one round by redrawing the nearest state at or before the previous round.
			// Take rounds S1 O2 O3 S4 O5 with round 5 just consumed: index 3 is S4, its state is
			// drawn, and the clock runs from round 4's time toward round 5's. The counters become
			// round 4, state 2, operation 2, so round 5 runs again next.
			int priorGridIdx = _curRoundId - 2;

			while(priorGridIdx > 0 && _roundDataList[priorGridIdx].roundType != RoundType.State) {
				priorGridIdx --;
			}

			GridStateItem gridState = GamePlayTracker.Instance.ReplayDataGridState[_roundDataList[priorGridIdx].subId];
			
			ClearAllGameObjects ();
			InitGrid(gridState);
			
			_startTime = _roundDataList[_curRoundId - 2].roundTime;
			_roundTime = _roundDataList[_curRoundId - 1].roundTime;
			
			// The counters are reset so that consuming continues right after the rebuilt state. The
			// rounds before it that are not states are the operations already played.
			_curRoundId = priorGridIdx + 1;
			_curStateId = _roundDataList[priorGridIdx].subId + 1;
			_curOperationId = _curRoundId - _curStateId;
			
			// Drops any running animation so stale piece references do not move objects on the
			// redrawn board.
			ClearAnimationTempData();

			if (_pause) {
				RemoveAllSwapable();
				ShowAllSwapable ();

				// With no operation left the hint is hidden.
				List<OperationItem> operations = GamePlayTracker.Instance.ReplayDataOperation;
				OperationItem opera = _curOperationId < operations.Count ? operations[_curOperationId] : null;
				UpdateHint(opera);
			}
		}
	}
	
	/// <summary>
	/// Ends the current operation and hides the hint markers; it is called after a successful swap
	/// and when stepping back.
	/// </summary>
	public void ClearAnimationTempData()
	{
		_exchangeGO1 = null;
		_exchangeGO2 = null;
		_exchangeOperationTime = 0;
		_isOperationning = false;

		if (_hint1 != null) {
			_hint1.SetActive(false);
		}
		if (_hint2 != null) {
			_hint2.SetActive(false);
		}
	}

	/// <summary>
	/// Merges the two lists by round id into _roundDataList so that entry i holds round i + 1.
	/// Entries whose id has already passed are skipped, and a state is checked before an operation
	/// for the same id.
	/// </summary>
	protected void RefreshRoundDataList() {
		_roundDataList.Clear();
		List<GridStateItem> gridStates = GamePlayTracker.Instance.ReplayDataGridState;
		List<OperationItem> operations = GamePlayTracker.Instance.ReplayDataOperation;
		
		int curRoundId = 1;
		int gridStateIdx = 0;
		int replayIdx = 0;
		RoundData data;
		// curRoundId only advances on a match, so the ids are expected to run 1, 2, 3 without
		// gaps.
		while (gridStateIdx < gridStates.Count || replayIdx < operations.Count) {
			if (gridStateIdx < gridStates.Count) {
				if (gridStates[gridStateIdx].roundId == curRoundId) {
					data = new RoundData();
					data.roundId = curRoundId;
					data.roundType = RoundType.State;
					data.roundTime = gridStates[gridStateIdx].time;
					data.subId = gridStateIdx;
					gridStateIdx ++;
					curRoundId ++;
					
					_roundDataList.Add(data);

					// After a state, the loop restarts so the state list is checked again for the
					// next id before the operations are.
					continue;
				}else if(gridStates[gridStateIdx].roundId < curRoundId) {
					gridStateIdx ++;
				}
			}


			if (replayIdx < operations.Count ) {
				if (operations[replayIdx].roundId == curRoundId) {
					data = new RoundData();
					data.roundId = curRoundId;
					data.roundType = RoundType.Operation;
					data.roundTime = operations[replayIdx].time;
					data.subId = replayIdx;
					replayIdx ++;
					curRoundId ++;

					_roundDataList.Add(data);
				}else if(operations[replayIdx].roundId < curRoundId) {
					replayIdx ++;
				}
			}
		}
	}
}
