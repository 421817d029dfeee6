/// <summary>
/// Puts an addition on the current grid view and refreshes its HP display, then finishes on its
/// first Update; it reports no color and no eliminations.
/// </summary>
public class AddAdditionCmd : BaseCommand
{
	private AdditionModel _addition;
	private AdditionModel _oldAddition;
	public AddAdditionCmd(AdditionModel addition, int hp, AdditionModel oldAddition)
	{
		_addition = addition;
		_oldAddition = oldAddition;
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
		base.Start ();
		Grid grid = LevelController.Current.currGridView;
		Addition addition =null;
		// When the new model differs from the old one, the old view (if any) is destroyed and a
		// fresh view is created and added; otherwise the existing view is reused.
		if(_addition != _oldAddition)
		{
			if(_oldAddition != null)
			{
				Addition oldAddition = grid.GetAddition(_oldAddition);
				grid.DestroyItem(oldAddition);
			}
			addition = AssetUtility.CreateAddition(_addition, true);
			grid.AddItem(addition);

		}
		else
		{
			addition = grid.GetAddition(_addition);
		}
		addition.OnHPChange();
	}

	public override void Update (float deltaTime)
	{
		base.Update (deltaTime);
		Done ();
	}

	protected override void Done ()
	{
		base.Done ();
	}

    public override string ToString()
    {
        return "AddAdditionCmd";
    }
}
