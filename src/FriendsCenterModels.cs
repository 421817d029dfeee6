/*
 * Holds plain data for awards and friend messages. A SystemAwardItem can be built from a JSON dict
 * with type, subType and num keys, from explicit values, or from a system id that UserModel maps
 * to a type and subtype.
 */
using QuabeRex.Actions;
using QuabeRex.Utils;
using System;
using UnityEngine;

[Serializable]
public class SystemAwardItem
{
    public SysteItemType type;
    public int subType;
    public int num;

    public SystemAwardItem(MTJSONObject json)
    {
        this.type = (SysteItemType)json["type"].i;
        this.subType = json["subType"].i;
        this.num = json["num"].i;
    }

    public SystemAwardItem(SysteItemType type, int subType, int num)
    {
        this.type = type;
        this.subType = subType;
        this.num = num;
    }

    public SystemAwardItem(int systemId, int num)
    {
        UserModel.GetTypeBySystemId(systemId, out type, out subType);
        this.num = num;
    }

    public override string ToString()
    {
        return string.Format("[SystemAwardItem] type = " + this.type + ", subType = " + this.subType + ", num = " + this.num);
    }

    /// <summary>
    /// For UnlimitEnergy, num is read as minutes: 90 gives "1h30min", 60 gives "1h", and 0 gives an
    /// empty string. Other types return num as text.
    /// </summary>
    public string GetNumDes()
    {
        if (type == SysteItemType.UnlimitEnergy)
        {
            int hourNum = num / 60;
            int minuteNum = num % 60;

            string des = (hourNum > 0? hourNum + "h":string.Empty) + 
                (minuteNum > 0? minuteNum + "min":string.Empty);

            return des;
        }
        else
        {
            return num.ToString();
        }
    }
}

[Serializable]
public class MessageInfo
{
    public string id;
    public FriendActionType actionType;
    public int type;
    public int time;

    public MessageInfo(string id_, FriendActionType actionType_, int type_, int time_ = 0)
    {
        id = id_;
        actionType = actionType_;
        type = type_;
        time = time_;
    }
}
