using System.Collections.Generic;
using UnityEngine;

/// <summary>The board's views: each is bound to its model and put at its cell.</summary>
public static partial class AssetUtility
{
    private const string LEVEL_PATH = "Level/";

    /// <summary>Prefabs the level scene preloads into the pool for the grid it opens with, with how many of each.</summary>
    public static readonly Dictionary<string, int> lvPreloadDict = new Dictionary<string, int>();

    /// <summary>Counts the element, obstacle and addition views the grid starts with (plus spares unless onlyGrid).</summary>
    public static void RefreshPreloadList(GridConfig grid, bool onlyGrid)
    {
        lvPreloadDict.Clear();
        foreach (List<CellConfig> row in grid.cells)
        {
            foreach (CellConfig cell in row)
            {
                if (cell == null || !cell.enable)
                {
                    continue;
                }
                if (cell.element != null && cell.element.type != ElementType.None)
                {
                    CountPreload(ElementPath(cell.element.type));
                }
                if (cell.obstacle != null && cell.obstacle.type != ObstacleType.None)
                {
                    CountPreload(ObstaclePath(cell.obstacle.type));
                }
                if (cell.addition != null && cell.addition.type != AdditionType.None)
                {
                    CountPreload(AdditionPath(cell.addition.type));
                }
            }
        }
        if (!onlyGrid)
        {
            foreach (string path in new List<string>(lvPreloadDict.Keys))
            {
                lvPreloadDict[path] += Mathf.Max(1, lvPreloadDict[path] / 4);
            }
        }
    }

    private static void CountPreload(string path)
    {
        int n;
        lvPreloadDict.TryGetValue(path, out n);
        lvPreloadDict[path] = n + 1;
    }

    private static string ElementPath(ElementType type)
    {
        return LEVEL_PATH + "Elements/Spine" + type;
    }

    private static string ObstaclePath(ObstacleType type)
    {
        return LEVEL_PATH + "Obstacles/Spine" + type;
    }

    private static string AdditionPath(AdditionType type)
    {
        return LEVEL_PATH + (type == AdditionType.Cloud ? "Additions/SpineCloud" : "Additions/SpineAddition");
    }

    /// <summary>Binds the item view to its model, masks it under the grid when masked (which puts it in the grid's layer) and places it.</summary>
    private static T Bind<T>(T view, ItemModel model, bool masked) where T : ItemView
    {
        view.model = model;
        view.isGridMasked = masked;
        view.ResetPosition();
        return view;
    }

    public static Element CreateElement(ElementModel model, bool masked = false)
    {
        string path = ElementPath(model.type);
        Element view;
        switch (model.type)
        {
            case ElementType.Fairy:
                view = Instantiate<ElementFairy>(path);
                break;
            case ElementType.MultiColorBomb:
                view = Instantiate<MultiColorBombView>(path);
                break;
            case ElementType.RewardObstacle:
                view = Instantiate<RewardObstacle>(path);
                break;
            default:
                view = Instantiate<Element>(path);
                break;
        }
        return Bind(view, model, masked);
    }

    public static Obstacle CreateObstacle(ObstacleModel model, bool masked)
    {
        return Bind(Instantiate<Obstacle>(ObstaclePath(model.type)), model, masked);
    }

    public static Addition CreateAddition(AdditionModel model, bool masked)
    {
        return Bind(Instantiate<Addition>(AdditionPath(model.type)), model, masked);
    }

    public static ItemView CreateOutBubbleNozzle(OutBubbleNozzleModel model, bool masked)
    {
        return Bind(Instantiate<OutBubbleNozzle>(LEVEL_PATH + "Elements/SpineOutBubbleNozzle"), model, masked);
    }

    /// <summary>A border lies between two cells: its keys are twice the row and column, odd on the side it crosses.</summary>
    public static BorderView CreateBorderView(BorderModel model, bool masked)
    {
        BorderView view = Instantiate<BorderView>(LEVEL_PATH + "Grid/SpineBorder");
        view.model = model;
        view.transform.localPosition = new Vector3(model.key2 * 0.5f, model.key1 * 0.5f, 0);
        view.transform.localRotation = Quaternion.Euler(0, 0, model.key2 % 2 != 0 ? 90 : 0);
        return view;
    }

    public static RoadNodeView CreateRoadNodeView(RoadNodeModel model)
    {
        RoadNodeView view = Instantiate<RoadNodeView>(LEVEL_PATH + "Road/RoadNode" + model.roadNodeType);
        view.model = model;
        view.transform.localPosition = new Vector3(model.col, model.row, 0);
        return view;
    }

    public static DyeRugView CreateDyeRug(DyeRug model, bool masked)
    {
        DyeRugView view = Instantiate<DyeRugView>(LEVEL_PATH + "Grid/SpineDyeRug");
        view.model = model;
        view.transform.localPosition = new Vector3(model.pos.col, model.pos.row, 0);
        return view;
    }

    public static JamView CreateJamView(CellModel cell, bool masked)
    {
        JamView view = Instantiate<JamView>(LEVEL_PATH + "Grid/SpineJam");
        view.model = cell;
        view.transform.localPosition = new Vector3(cell.col, cell.row, 0);
        return view;
    }

    public static PortalView CreatePortal(CellModel cell, PortalType type)
    {
        PortalView view = Instantiate<PortalView>(LEVEL_PATH + "Grid/Portal" + type);
        view.transform.localPosition = new Vector3(cell.col, cell.row, 0);
        view.model = cell;
        return view;
    }

    /// <summary>The exit mark of a cell; the grid moves and turns it to the cell's side.</summary>
    public static GameObject CreateExit(CellModel cell)
    {
        GameObject go = InstantiatePrefab(LEVEL_PATH + "Grid/Exit");
        go.transform.localPosition = new Vector3(cell.col, cell.row, 0);
        return go;
    }

    public static GameObject CreateCollection(string res)
    {
        return InstantiatePrefab(LEVEL_PATH + "Collections/" + res);
    }

    /// <summary>A belt piece at its cell facing its out direction; a turn the other way is mirrored, and a lowered piece lies further back.</summary>
    public static GameObject CreateConveyor(string res, GridPosition pos, Vector2 outDirection, bool mirrored, bool lowered)
    {
        GameObject go = InstantiatePrefab(LEVEL_PATH + "Conveyor/" + res);
        go.transform.localPosition = new Vector3(pos.col, pos.row, lowered ? 0.1f : 0);
        go.transform.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(outDirection.y, outDirection.x) * Mathf.Rad2Deg);
        go.transform.localScale = new Vector3(1, mirrored ? -1 : 1, 1);
        return go;
    }

    /// <summary>A bubble: the one a nozzle shoots (shoot) or the one that flies to the targets.</summary>
    public static GameObject CreateBubble(bool shoot)
    {
        return InstantiatePrefab(shoot ? LEVEL_PATH + "Elements/SpineBubbleShoot" : "Effects/Particle/bubble/bubble_flying");
    }

    /// <summary>The icon of a target that flies to the target bar (of the element type when one is given).</summary>
    public static GameObject CreateFlyingTarget(TargetModel target, ElementType type)
    {
        return InstantiatePrefab("Requires/" + (type != ElementType.None ? type.ToString() : target.resource));
    }

    public static GameObject CreateFreeGift(Vector3 position)
    {
        GameObject go = InstantiatePrefab(LEVEL_PATH + "Bg/FreeGiftBox");
        go.transform.position = position;
        return go;
    }

    public static MusicCustomerView CreateMusicCustomer()
    {
        return Instantiate<MusicCustomerView>(LEVEL_PATH + "Customers/MusicCustomer");
    }

    public static JamCustomerView CreateJamCustomer()
    {
        return Instantiate<JamCustomerView>(LEVEL_PATH + "Customers/JamCustomer");
    }

    public static CollectionCustomerView CreateCollectionCustomer()
    {
        return Instantiate<CollectionCustomerView>(LEVEL_PATH + "Customers/CollectionCustomer");
    }

    public static WalkCustomerView CreateWalkCustomer()
    {
        return Instantiate<WalkCustomerView>(LEVEL_PATH + "Customers/WalkCustomer");
    }

    public static CartoonCustomerView CreateMixedCartoonCustomer(MixedCustomerType type)
    {
        return Instantiate<CartoonCustomerView>(LEVEL_PATH + "Customers/Cartoon" + type);
    }

    /// <summary>The prop a cartoon customer holds; suffix picks a variant (e.g. "_weeks").</summary>
    public static GameObject CreateMixedCartoonCustomerProp(MixedCustomerType type, string suffix = "")
    {
        return InstantiatePrefab(LEVEL_PATH + "Customers/Cartoon" + type + "Prop" + suffix);
    }
}
