/*
 * Pairs a level group id with its list of pass awards. The list is stored by reference, not
 * copied.
 */
using UnityEngine;
using System.Collections.Generic;

public class TastyCircusPassAwardInfo
{
    public string levelGroupID;
    public List<SystemAwardItem> awardList;

    public TastyCircusPassAwardInfo(List<SystemAwardItem> awards, string groupID)
    {
        awardList = awards;
        levelGroupID = groupID;
    }
}
