/// <summary>
/// Describes one kind of element by type, color, sub-type and hit points. Instances are made only
/// through Create, and other classes compare them by reference because Equals and GetHashCode are
/// not overridden. countedEP is the only field that can change after construction. It links a
/// concrete prototype to a broader prototype that should be counted as well whenever this one is
/// spawned.
/// </summary>
public class ElementPrototype {
    private ElementType type;
    private int subType;
    private ElementColor color;
    private int hp;
    private ElementPrototype countedEP;

    private ElementPrototype (ElementType etype, ElementColor ecolor, int sub, int elemHP)
    {
        type = etype;
        subType = sub;
        color = ecolor;
        hp = elemHP;
        countedEP = null;
    }

    public static ElementPrototype Create(ElementType etype, ElementColor ecolor = ElementColor.None, int sub = 0, int elemHp = 1)
    {
        return new ElementPrototype (etype, ecolor, sub, elemHp);
    }

    public bool ShallowMatches (ElementType etype, ElementColor ecolor, int sType)
    {
        return (type == etype && color == ecolor && subType == sType);
    }

    public bool DeepMatches (ElementType etype, ElementColor ecolor, int sType, int hhp)
    {
        return (type == etype && color == ecolor && subType == sType && hp == hhp);
    }

    public ElementType Type
    {
        get
        {
            return type;
        }
    }

    public int SubType
    {
        get
        {
            return subType;
        }
    }

    public ElementColor Color
    {
        get
        {
            return color;
        }
    }

    public int Hp
    {
        get 
        {
            return hp;
        }
    }

    public ElementPrototype CountedEp
    {
        get
        {
            return countedEP;
        }
        set
        {
            countedEP = value;
        }
    }

    public bool IsNotSpawnable()
    {
        switch (type)
        {
            case ElementType.Jelly:
            case ElementType.Bomb:
            case ElementType.Candy:
            case ElementType.Fish:
                if (color == ElementColor.None) return true;
                break;

            case ElementType.MusicNote:
                if (subType == 0) return true;
                break;
        }

        return false;
    }

    public override string ToString()
    {
        string info = string.Format("[ElementPrototype: {0}, {2}, Subtype:{1}, Hp:{3}]", Type, this.SubType, Color, Hp);
        if (IsNotSpawnable())
        {
            info += "   (non-spawnable prototype)";
        }
        if (countedEP != null)
        {
            info += "  count on:" + countedEP;
        }
        return info;
    }
}
