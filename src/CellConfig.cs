using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
/// One cell of a level grid as the level data holds it. Every key is optional: "enable" (false
/// makes a closed cell), "direction" (the Direction int the content falls, Down when absent),
/// "element", "obstacle", "addition", "generatorId", "isExit", "isShaft", "teleId", "Jam",
/// "conveyor", "dyeRug", "roadNode", "nozzle", "cameraTarget", "cameraTargetOffset" and
/// "cameraMoveToId". "collection" is read by GridConfig.
/// </summary>
public class CellConfig
{
    private Dictionary<string, MTJSONObject> _json;

    public bool enable = true;
    public int direction;
    public ElementConfig element;
    public ObstacleConfig obstacle;
    public AdditionConfig addition;
    public int generatorId;
    public bool isExit;
    public bool isShaft;
    public int teleId;
    public bool hasJam;
    public ConveyorConfig conveyor;
    public DyeRugConfig dyeRug;
    public RoadNodeConfig roadNode;
    public NozzleConfig nozzle;
    public int cameraTarget;
    public int cameraTargetOffset;
    public int cameraMoveToId;

    public CellConfig()
    {
        _json = new Dictionary<string, MTJSONObject>();
    }

    public CellConfig(Dictionary<string, MTJSONObject> json)
    {
        _json = json;
        if (json.ContainsKey("enable")) enable = json["enable"].b;
        if (json.ContainsKey("direction")) direction = json["direction"].i;
        if (json.ContainsKey("element")) element = new ElementConfig(json["element"].dict);
        if (json.ContainsKey("obstacle")) obstacle = new ObstacleConfig(json["obstacle"].dict);
        if (json.ContainsKey("addition")) addition = new AdditionConfig(json["addition"].dict);
        if (json.ContainsKey("generatorId")) generatorId = json["generatorId"].i;
        if (json.ContainsKey("isExit")) isExit = json["isExit"].b;
        if (json.ContainsKey("isShaft")) isShaft = json["isShaft"].b;
        if (json.ContainsKey("teleId")) teleId = json["teleId"].i;
        if (json.ContainsKey("Jam")) hasJam = json["Jam"].b;
        if (json.ContainsKey("conveyor")) conveyor = new ConveyorConfig(json["conveyor"].dict);
        if (json.ContainsKey("dyeRug")) dyeRug = new DyeRugConfig(json["dyeRug"].dict);
        if (json.ContainsKey("roadNode")) roadNode = new RoadNodeConfig(json["roadNode"].dict);
        if (json.ContainsKey("nozzle")) nozzle = new NozzleConfig(json["nozzle"].dict);
        if (json.ContainsKey("cameraTarget")) cameraTarget = json["cameraTarget"].i;
        if (json.ContainsKey("cameraTargetOffset")) cameraTargetOffset = json["cameraTargetOffset"].i;
        if (json.ContainsKey("cameraMoveToId")) cameraMoveToId = json["cameraMoveToId"].i;
    }

    /// <summary>
    /// The cell as it was read, so keys this class does not model survive a round trip.
    /// </summary>
    public MTJSONObject GetJsonData()
    {
        var jo = MTJSONObject.CreateDict();
        foreach (var kvp in _json)
        {
            jo.Add(kvp.Key, kvp.Value);
        }
        return jo;
    }
}
