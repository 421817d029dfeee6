/*
 * Plays the board shuffle animation for a list of cells whose element models already sit at their
 * new positions. Start runs ShuffleAnim, which gives every element view with a model its own
 * action sequence and returns the longest duration. Two centred effects are queued, and Done is
 * scheduled after that longest duration. Each element flies out near the viewport centre, circles
 * it, then springs into its target cell and restores its rendering state.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShuffleCmd : BaseCommand
{
	private List<CellModel> shuffleList;
	
	public ShuffleCmd(List<CellModel> cellList)
	{
		shuffleList = cellList;
	}
	
	public override ElementColor GetColor(int idx)
	{
		return ElementColor.None;
	}
	
	public override int GetElimCount()
	{
		return 0;
	}
	
	public override void Start()
	{
		base.Start();
		// An empty list, or one whose cells have no element views, returns 0, so Done follows
		// right away.
		float time = ShuffleAnim(shuffleList);
		// The two effects fire at 0.2 s and 0.45 s, independent of how long the element animations
		// last.
		QuabeRex.Actions.MTSequence seq = new QuabeRex.Actions.MTSequence(new QuabeRex.Actions.MTFiniteTimeAction[]{
			new QuabeRex.Actions.MTDelayTime(0.2f),
			new QuabeRex.Actions.MTCallFunc(()=>{
				EffectController.Current.ShowShuffleElim(new Vector3(LevelController.Current.gridCamera.viewport.centerX, LevelController.Current.gridCamera.viewport.centerY, 0));
			}),
			new QuabeRex.Actions.MTDelayTime(0.25f),
			new QuabeRex.Actions.MTCallFunc(()=>{
				EffectController.Current.ShowShuffleHoleElim(new Vector3(LevelController.Current.gridCamera.viewport.centerX, LevelController.Current.gridCamera.viewport.centerY, 0));
			})
		});
		QuabeRex.Actions.MTActionManager.RunActions(new QuabeRex.Actions.MTFiniteTimeAction[]{seq});
		QuabeRex.Actions.MTSequence seq2 = new QuabeRex.Actions.MTSequence(new QuabeRex.Actions.MTFiniteTimeAction[]{
			new QuabeRex.Actions.MTDelayTime(time), 
			new QuabeRex.Actions.MTCallFunc(Done)});
		QuabeRex.Actions.MTActionManager.RunActions(new QuabeRex.Actions.MTFiniteTimeAction[]{seq2});
		SoundManager.Instance.Shuffle();
	}
	
	/// <summary>
	/// Returns the greatest Duration among the per-element sequences it starts.
	/// </summary>
	public float ShuffleAnim(List<CellModel> shuffleList)
	{
		float time = 0;
		float centeCol = LevelController.Current.gridCamera.viewport.centerX;
		float centeRow = LevelController.Current.gridCamera.viewport.centerY;
		// radious is the circling radius passed to MTRotateMoveRoundTo. crashDist is the distance
		// below which a target counts as close to the centre.
		float radious = 3;
		float midRadiousDist = 3f;
		float crashDist = 2;
		Vector3 circieCenterPos = new Vector3(centeCol, centeRow, 0);
		Grid grid = LevelController.Current.currGridView;

		for(int i = 0; i < shuffleList.Count; i++){
			CellModel cellModel = shuffleList[i];
			Element item1 = grid.GetElement(cellModel.element);
			
			if(item1 == null){
				continue;
			}

			// The element is unmasked and put on the "Grid" sorting layer so it can fly over other
			// cells. The final callback undoes both.
			LevelController.Current.gridMask.UnmaskGameObject(item1.gameObject);
			item1.SetSortingLayer("Grid");
			Vector3 pos1 = new Vector3(item1.transform.localPosition.x, item1.transform.localPosition.y, 0);
			float dist = Vector3.Distance(circieCenterPos, pos1);
			// A distance of 0 is replaced with 1 to avoid dividing by zero in the Lerp parameter
			// below.
			dist = dist == 0 ? 1 : dist;
			//matrix to targetPos
			Vector3 matrixPos = QuabeRex.Utils.MathUtil.Lerp(circieCenterPos, pos1, midRadiousDist / dist);
			// Rotates the entry point by 30 degrees about the centre, around Vector3.back.
			matrixPos = Quaternion.AngleAxis(30, Vector3.back) * (matrixPos - circieCenterPos) + circieCenterPos;

			Vector3 targetPos = new Vector3(cellModel.col, cellModel.row, 0);
			Vector3 midPos = Vector3.zero;
			float time3 = 0.25f;
			float midTargetDist = Vector3.Distance(circieCenterPos, targetPos);
			midTargetDist = midTargetDist == 0 ? 1 : midTargetDist;
			if(midTargetDist < crashDist){
				// For close targets the distance is floored at 1.4 and the landing move slows to
				// 0.4 s. For example, a target 1 unit away gives a parameter of max(1, 1.4) / 1 ×
				// 1.1 = 1.54.
				midPos = QuabeRex.Utils.MathUtil.Lerp(circieCenterPos, targetPos, Mathf.Max(Vector3.Distance(circieCenterPos, targetPos), crashDist * 0.7f) / midTargetDist * 1.1f);
				time3 = 0.4f;
			}else{
				// For a target 4 units away the parameter is max(4, 2) / 4 × 1.1 = 1.1, which
				// lands just beyond the target.
				midPos = QuabeRex.Utils.MathUtil.Lerp(circieCenterPos, targetPos, Mathf.Max(Vector3.Distance(circieCenterPos, targetPos), crashDist) / midTargetDist * 1.1f);
			}
			// The points at 0.95 and 1.05 along the centre-to-target line form the small bounce
			// before the element settles.
			Vector3 midPosClose = QuabeRex.Utils.MathUtil.Lerp(circieCenterPos, targetPos, 0.95f);
			Vector3 midPosFar = QuabeRex.Utils.MathUtil.Lerp(circieCenterPos, targetPos, 1.05f);

			
			//ease to terget pos
			QuabeRex.Actions.MTEaseIn a1 = new QuabeRex.Actions.MTEaseIn(new QuabeRex.Actions.MTMoveTo(0.25f, matrixPos, false), 1f);
			
			// Angular gap in degrees between the entry point and midPos. It is reduced into [0,
			// 360) and then raised by 360, so each element circles at least once before leaving.
			float radiousExtra = (Mathf.Atan2((matrixPos.y - circieCenterPos.y), (matrixPos.x - circieCenterPos.x)) * Mathf.Rad2Deg - Mathf.Atan2((midPos.y - circieCenterPos.y), (midPos.x - circieCenterPos.x)) * Mathf.Rad2Deg);
			radiousExtra %= 360;
			if(radiousExtra < 0){
				radiousExtra += 360;
			}
			
			radiousExtra += 360;
			
			float initAngle = (Mathf.Atan2((matrixPos.y - circieCenterPos.y), (matrixPos.x - circieCenterPos.x)) * Mathf.Rad2Deg);
			
			if(initAngle < 0){
				initAngle += Mathf.PI * 2;
			}
			
			
			//circle to terget
			QuabeRex.Actions.MTRotateMoveRoundTo a2 = new QuabeRex.Actions.MTRotateMoveRoundTo(1.4f, radious * 0.3f, radious, circieCenterPos, initAngle, -radiousExtra);
			
			//move to terget
			
			QuabeRex.Actions.MTRotateTo a31 = new QuabeRex.Actions.MTRotateTo(0.12f, Vector3.zero);
			
			// Happens at the same time as a31, which clears any rotation built up while circling.
			QuabeRex.Actions.MTMoveTo a32 = new QuabeRex.Actions.MTMoveTo(time3, midPos, false);
			
			QuabeRex.Actions.MTSpawn a3 = new QuabeRex.Actions.MTSpawn(new QuabeRex.Actions.MTFiniteTimeAction[]{a31, a32});

			
			QuabeRex.Actions.MTMoveTo a51 = new QuabeRex.Actions.MTMoveTo(0.06f, midPosFar, false);
			QuabeRex.Actions.MTMoveTo a52 = new QuabeRex.Actions.MTMoveTo(0.23f, midPosClose, false);
			QuabeRex.Actions.MTMoveTo a53 = new QuabeRex.Actions.MTMoveTo(0.23f, targetPos, false);
			
			QuabeRex.Actions.MTCallFunc a6 = new QuabeRex.Actions.MTCallFuncO((object a)=>{
				if(item1 == null){
					Debug.LogWarning("ShuffleCmd::ShuffleAnim: itme is null !");
				}else{
					if(item1 == null){
						Debug.LogWarning("ShuffleCmd::ShuffleAnim: elme is null !");
					}
					
					// Restores rotation, position and sorting layer, and masks the view again only
					// when its isGridMasked flag is set.
					item1.transform.localRotation = Quaternion.Euler(Vector3.zero);
					item1.ResetPosition();
					item1.SetSortingLayer("Default");
					
					if(item1.isGridMasked){
						LevelController.Current.gridMask.MaskGameObject(item1.gameObject);
					}
				}
				
			},item1);
			
			// Order: a 0.6 s wait, gather at the centre, circle, move out while unrotating, bounce
			// past and back to the target, then restore.
			QuabeRex.Actions.MTSequence seq = new QuabeRex.Actions.MTSequence(new QuabeRex.Actions.MTFiniteTimeAction[]{new QuabeRex.Actions.MTDelayTime(0.6f), a1, a2, a3, a51, a52, a53, a6});
			time = Mathf.Max(time, seq.Duration);
			item1.RunAction(seq);
		}
		
		return time;
	}
	
	public override string ToString ()
	{
		return "ShuffleCmd";
	}
}
