/*
 * Holds a RoadNodeModel for a map node object; setting it has no other effect.
 */
using UnityEngine;
using QuabeRex.Actions;

public class RoadNodeView : MonoBehaviour
{
    private RoadNodeModel _model;
    public RoadNodeView()
    {
    }

    public RoadNodeModel model
    {
        get { return _model; }
        set { _model = value; }
    }
}
