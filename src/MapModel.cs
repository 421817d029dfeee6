/*
 * Reads a map's id and its inclusive start and end node ids from the config dictionary, then hands
 * the node list to InitNodes.
 */
using System.Collections.Generic;
using QuabeRex.Utils;
using QuabeRex.Actions;
using UnityEngine;
using QuabeRex;

public class MapModel
{
    public int id;
    public int startID;
    public int endID;
    public int nodesCount;
    public static MapModel Instance { get; private set; }
    public int currentLV;   //Select Level

    public MapModel(Dictionary<string, MTJSONObject> conf)
    {
        id = conf["id"].i;
        startID = conf["start"].i;
        endID = conf["end"].i;
        
        // Both ends count, so start 1 and end 20 give 20 nodes.
        nodesCount = endID - startID + 1;
        InitNodes(conf["nodes"].list);
    }


    private void InitNodes(List<MTJSONObject> nodeList)
    {
    }

}
