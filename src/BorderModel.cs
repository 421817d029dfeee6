/// <summary>
/// A wall on a cell edge. Keys are doubled coordinates: an odd key1 lies between rows
/// (key1-1)/2 and (key1+1)/2 in column key2/2; an odd key2 lies between columns in row key1/2.
/// A steady wall never breaks; any other loses one hp per hit and goes at 0.
/// </summary>
public class BorderModel
{
    public readonly int key1;
    public readonly int key2;

    public BorderModel(int key1, int key2, BorderConfig conf)
    {
        this.key1 = key1;
        this.key2 = key2;
        IsSteady = conf.isSteady;
        Hp = conf.hp;
    }

    public bool IsSteady { get; private set; }

    public int Hp { get; set; }

    public bool CanRemove { get { return !IsSteady && Hp <= 0; } }

    public override string ToString()
    {
        return "Border(" + key1 + "," + key2 + ")";
    }
}
