/*
 * Applies a prop at a target cell and plays its visuals. The constructor picks a delay per prop
 * type. Start passes Done and that delay to TriggerProp, plays the animation, and also schedules
 * Done after the same delay. For a spoon, Done calls DoUseSpoon before finishing. PlayPropsAnim
 * places a view and a particle object under a temporary parent, which is destroyed after 3 s.
 */
using UnityEngine;
using QuabeRex.Utils;
using QuabeRex.Actions;

public class UsePropsCmd : BaseCommand
{
	private CellModel _target;
	
	private float _delay;

	private PropsType _propType;
	/// <summary>
	/// Set to the colour-bomb view each time one is used; that view is destroyed after 1.7 s.
	/// </summary>
	public static GameObject ColorView;

	public UsePropsCmd(CellModel target, PropsType curType)
	{
		_target = target;
		_propType = curType;

		switch(curType)
		{
		case PropsType.Spoon: 
			_delay = 1.3f;
			break;
		case PropsType.ColorBomb: 
			_delay = 0.4f;
			break;
		case PropsType.Cross: 
			_delay = 0.8f;
			break;
		case PropsType.Add5Moves: 
			_delay = 0.1f;
			break;
		case PropsType.Weeks:
			_delay = 1f;
			break;
		default:
			// Prop types not listed here get no delay.
			_delay = 0;
			break;
		}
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

		Engine.Instance.TriggerProp(_target, _propType, Done, _delay);

		PlayPropsAnim();
		MTActionManager.RunActions(new MTDelayTime(_delay), new MTCallFunc(Done));
	}

	

	protected override void Done()
	{
		if(_propType == PropsType.Spoon){
			Engine.Instance.DoUseSpoon(_target);
		}
		base.Done(); 
	}

	private void PlayPropsAnim()
	{
		GameObject view = null, par = null;
		// offsetK is the z offset of the view and offsetKP that of the particle object. Colour
		// bomb and Weeks move the view to z -5.
		float time1 = 0, time2 = 0, offsetK = 0, offsetKP = -1f;

		GameObject par1 = new GameObject("parent");
		
		if(_propType == PropsType.Spoon)
		{
			view = AssetUtility.CreateUsePropAnim("item0");
			time1 = 1.5f;
			time2 = 2f;
			par = AssetUtility.InstantiatePrefab("Effects/Particle/item0/item0");
			SoundManager.Instance.UsePropSpoon();
		}else if(_propType == PropsType.Cross){
			view = AssetUtility.CreateUsePropAnim("item1");
			time1 = 1.5f;
			time2 = 2f;
			par = AssetUtility.InstantiatePrefab("Effects/Particle/item1/item1");
		}else if(_propType == PropsType.ColorBomb){
			view = AssetUtility.CreateUsePropAnim("item2_a");
			time1 = 3.43f;
			time2 = 2f;
			ColorView = view;

			float addColorAninTime = 1.7f;
			
			view.RunActions(new MTDelayTime(addColorAninTime), new MTDestroy());
			
			par = AssetUtility.InstantiatePrefab("Effects/Spine/empty");
			offsetK = -5f;
			SoundManager.Instance.UsePropColorBomb();
		}else if(_propType == PropsType.Weeks){
			view = AssetUtility.InstantiatePrefab("Effects/Spine/lemonbeng");
			view.SetActive(false);
			par = AssetUtility.InstantiatePrefab("Effects/Spine/lemonxiao");
			par.SetActive(false);
			offsetK = -5f;
			SoundManager.Instance.UsePropWeeks();
		}else{
			// Prop types without a visual discard the unused parent and show nothing.
			Object.Destroy(par1);
			return;
		}
		
		view.transform.SetParent(par1.transform);
		par.transform.SetParent(par1.transform);
		
		Transform gridEffectsHolder = EffectController.Current.gridEffectsHolder;
		
		Transform trans1 = view.transform;
		trans1.localScale = new Vector3(0.6f, 0.6f, 0.6f);
		trans1.localPosition = new Vector3(_target.col, _target.row, offsetK);
		TransformUtil.AddChild(gridEffectsHolder, par1.transform, false);
		
		Transform trans0 = par.transform;
		trans0.localScale = new Vector3(0.6f, 0.6f, 0.6f);
		trans0.localPosition = new Vector3(_target.col, _target.row, offsetKP);

		if(_propType == PropsType.Weeks){
			trans1.localScale = new Vector3(0.6f, 0.6f, 0.6f);
			// For Weeks the view starts at the prop's on-screen position, then grows and moves
			// onto the target in 0.5 s.
			trans1.position = LevelWeeksProp.Current.transform.position;
			trans0.localScale = new Vector3(1.2f, 1.2f, 1.2f);
			view.SetActive(true);
			view.RunActions(new MTSpawn(new MTScaleTo(0.5f, 1.2f, 1.2f, 1.2f), new MTMoveTo(0.5f, new Vector3(_target.col, _target.row, offsetK), false)),
				new MTCallFunc(()=>{
					// The spine animations start only after the view arrives, and both objects are
					// hidden 1.2 s later.
					view.ShowSpineAnim("lemonbeng", true);
					par.SetActive(true);
					par.ShowSpineAnim("lemonxiao");
				}),
				new MTDelayTime(1.2f),
				new MTCallFunc(()=>{
					view.SetActive(false);
					par.SetActive(false);
				}));
		}else{
			view.RunActions(new MTDelayTime(time1), new MTDestroy());
			par.RunActions(new MTDelayTime(time2), new MTDestroy());
		}
		
		// Destroying the parent also removes any child still attached to it.
		par1.RunActions(new MTDelayTime(3f), new MTDestroy());
	}
	
	public override string ToString ()
	{
		return "UsePropsCmd";
	}
}
