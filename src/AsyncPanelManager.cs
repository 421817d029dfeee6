using System;
using System.Collections.Generic;

/// <summary>
/// A panel to show later, when the map is free: the call that shows it and its arguments.
/// </summary>
public class AsyncPanelInfo
{
    public Action<object[]> showPanelCallback;
    public object[] showPanelArgs;

    public AsyncPanelInfo(Action<object[]> showPanelCallback, object[] showPanelArgs)
    {
        this.showPanelCallback = showPanelCallback;
        this.showPanelArgs = showPanelArgs;
    }
}

/// <summary>
/// Panels queued from background work; the map shows them first, one at a time, oldest first.
/// </summary>
public static class AsyncPanelManager
{
    private static readonly Queue<AsyncPanelInfo> _panels = new Queue<AsyncPanelInfo>();

    public static void AddPopupPanel(AsyncPanelInfo info)
    {
        _panels.Enqueue(info);
    }

    public static AsyncPanelInfo GetPopupPanel()
    {
        return _panels.Count > 0 ? _panels.Dequeue() : null;
    }
}
