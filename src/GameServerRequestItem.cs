/*
 * Wraps a base request item, builds its outgoing JSON text, and carries a delegate that receives
 * the result.
 */
using QuabeRex.Utils;

public class GameServerRequestItem
{
    public GameServerRequestItem(GameServerRequestBaseItem item)
    {
        this.baseItem = item;
    }

    public string GetMessage()
    {
        // The stored message is parsed as JSON; cmd and time are added afterwards, so each call
        // stamps the current UTC time.
        MTJSONObject item = MTJSON.Deserialize(this.baseItem.message, true);
        item.Add("cmd", this.baseItem.cmd.ToString());
        item.Add("time", TimeUtil.GetUTCTimestamp().ToString());
        return item.ToString();
    }

    public GameServerRequestItem.ItemRequestResult callBack;
    public GameServerRequestBaseItem baseItem;

    public delegate void ItemRequestResult(int ret, GameServerRequestItem requstItem, MTJSONObject res);
}
