using System;

/// <summary>A request to show or hide a dialog: its type, prefab, way, data, and what to track.</summary>
public class PopupPanelAnimInfo
{
    public Type popupPanelType;
    public string url;
    public PopupPanelWayType wayType;
    public object data;
    public bool userInfo;
    public PopupPanelType trackV1;
    public int trackV3;
    public string trackV4;
    public string trackV5;
}
