/*
 * Combines two square bombs into one radius-2 blast. The second bomb's view shrinks to nothing
 * over 0.333 s, then the base sequence runs with a reset timer, and Done also removes the second
 * view.
 */
using UnityEngine;
using UnityEngine.UI;

using QuabeRex.Actions;

public class ElimSquareSquareCmd : ElimSquareCmd {
	private ElementModel _element2;
	private Element _view2;

	private bool _isCombineDone;

	public ElimSquareSquareCmd(ElementModel element1, ElementModel element2)
		:base(element1, 2)
	{
		_element2 = element2;
		_view2 = _gridView.GetElement(_element2);
	}

	/// <summary>
	/// Runs Combine in place of the base Start, so the inherited counters keep their initial
	/// values.
	/// </summary>
	public override void Start ()
	{
		_isCombineDone = false;
		Combine();
	}

	public override void Update (float deltaTime)
	{
		if (!_isCombineDone) {
			_timeCount += deltaTime;
			if (_timeCount >= 0.333f) {
				_isCombineDone = true;
				_timeCount = 0f;
			} else {
				return;
			}
		}

		base.Update(deltaTime);
	}

	protected override void Done()
	{
		_gridView.DestroyItem(_view2);
		base.Done();
	}

	private void Combine()
	{
		_view2.RunActions(new MTScaleTo(0.333f, 0f));
		Vector3 pos = new Vector3(_element.col, _element.row, 0f);
		EffectController.Current.ShowCommonCombination(pos);
	}
}
