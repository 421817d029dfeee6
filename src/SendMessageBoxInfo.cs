/*
 * Data passed to a message-sending box: the box type to go back to, a payload, the friend action
 * type, an int type and two optional callbacks that default to null. exitEvent decides whether
 * closing may go ahead, and onSendFunc takes no arguments.
 */
using System;

/// <summary>
/// 送体力回调，返回true表示允许关闭。
/// </summary>
public class SendMessageBoxInfo
{
    public delegate bool OnExitEvent(object parameter);
    /// <summary>
    /// 关闭窗口回调
    /// 1、true表示继续本来的关闭流程
    /// 2、false表示不允许关闭。
    /// </summary>
    public OnExitEvent exitEvent;
    /// <summary>
    /// 返回的界面类型，一般返回AskForLivesBox
    /// </summary>
    public Type backType;
    public object data;
    public FriendActionType actionType;
    public int type;
    public Action onSendFunc;
    public SendMessageBoxInfo(Type backType_, object data_, FriendActionType actionType_, int type_, OnExitEvent eEvent = null, Action onSendFunc=null)
    {
        backType = backType_;
        data = data_;
        actionType = actionType_;
        type = type_;
        exitEvent = eEvent;
        this.onSendFunc = onSendFunc;
    }
}
