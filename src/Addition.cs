/// <summary>
/// View of an AdditionModel (ice, cloud or honey under a cell's element).
/// </summary>
public class Addition : ItemView
{
    public AdditionModel addition { get { return _model as AdditionModel; } }
}
