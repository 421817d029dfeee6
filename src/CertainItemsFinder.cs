using System.Collections.Generic;

/// <summary>
/// Fish target finder for cells holding one of the given element, obstacle or addition types. In
/// the obstacle set, ObstacleType.None stands for a cell with no obstacle; a null set matches
/// nothing of that kind.
/// </summary>
public class CertainItemsFinder : FishTargetFinder
{
    private HashSet<ObstacleType> _obstacles;
    private HashSet<ElementType> _elements;
    private HashSet<AdditionType> _additions;

    public CertainItemsFinder(ElementType element, ObstacleType obstacle = ObstacleType.None)
    {
        _priority = DEFAULT_CERTAIN_ITEMS;
        if (element != ElementType.None) _elements = new HashSet<ElementType> { element };
        if (obstacle != ObstacleType.None) _obstacles = new HashSet<ObstacleType> { obstacle };
    }

    public CertainItemsFinder(HashSet<ObstacleType> obstacles, HashSet<ElementType> elements, HashSet<AdditionType> additions = null)
    {
        _priority = DEFAULT_CERTAIN_ITEMS;
        _obstacles = obstacles;
        _elements = elements;
        _additions = additions;
    }

    /// <summary>
    /// With additions given, the cell needs one of them and its obstacle (None for none) in the
    /// obstacle set; otherwise a listed element or obstacle is enough.
    /// </summary>
    public override int GetCellPriority(CellModel cell, CellModel fishCell)
    {
        if (cell == null || cell == fishCell) return -1;
        if (_additions != null)
        {
            if (cell.addition == null || !_additions.Contains(cell.addition.type)) return -1;
            ObstacleType obs = cell.obstacle != null ? cell.obstacle.type : ObstacleType.None;
            return _obstacles == null || _obstacles.Contains(obs) ? _priority : -1;
        }
        if (_elements != null && cell.element != null && !cell.element.isDead && _elements.Contains(cell.element.type))
            return _priority;
        if (_obstacles != null && cell.obstacle != null && _obstacles.Contains(cell.obstacle.type))
            return _priority;
        return -1;
    }

    public override string ToString()
    {
        return "CertainItemsFinder";
    }
}
