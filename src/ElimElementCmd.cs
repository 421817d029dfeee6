/*
 * Finishes an element hit as a one-frame command. Start delays refills of the element's cell (0.35
 * s for FlyMob, 0.234 s otherwise), refreshes the trigger countdown for trigger elements and the
 * HP display when hp changed, and the first Update ends the command.
 */
using UnityEngine;
using QuabeRex;

public class ElimElementCmd : BaseCommand
{
	protected ElementModel _element;
	protected Element _view;
	
	public ElimElementCmd(ElementModel element, int targetIndex)
	{
		_element = element;
		_view = LevelController.Current.currGridView.GetElement(_element);
	}
	
	public override ElementColor GetColor(int idx)
	{
		return ElementColor.None;
	}
	
	public override int GetElimCount()
	{
		// Reports no eliminations for scoring, unlike the bomb commands, which report 1.
		return 0;
	}
	
	public override void Start()
	{
		base.Start();
		
		SpecifyCellRecvDelay();
		
		if (_element.isTrigger)
		{
			_view.OnTriggerCDChange();
		}
		if (_element.lastHp != _element.hp)
		{
			_view.OnHPChange();
		}
	}
	
	protected void SpecifyCellRecvDelay()
	{
		float recvDelay = 0f;
		switch (_element.type)
		{
			case ElementType.FlyMob:
			{
				recvDelay = 0.35f;
				break;
			}
			default:
			{
				recvDelay = 0.234f;
				break;
			}
		}
		Engine.Instance.SetCellRecvDelayTime(_element.row, _element.col, recvDelay);
	}
	
	public override void Update(float deltaTime)
	{
		base.Update(deltaTime);
		Done();
	}
	
	protected override void Done()
	{
		base.Done();
	}
	
	public override string ToString()
	{
		return "ElimElementCmd";
	}
}
