/*
 * Serializable pair of a command value and its message string, both stored as passed to the
 * constructor.
 */
using System;

[System.Serializable]
public class GameServerRequestBaseItem
{
    public GameServerRequestCmd cmd;
    public string message;
    public GameServerRequestBaseItem(GameServerRequestCmd cmd_, string message_)
    {
        cmd = cmd_;
        message = message_;
    }
}
