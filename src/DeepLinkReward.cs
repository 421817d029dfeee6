/*
 * Data holder for one deep-link reward outcome: its source, its result status, and a map of reward
 * ids to amounts.
 */
using System.Collections.Generic;

public class DeepLinkReward
{
	public GotPropSourceType sourceType;

	public DeepLinkRewardType rewardType;

	public Dictionary<int, int> rewardDic;

	public DeepLinkReward(GotPropSourceType sType, DeepLinkRewardType type, Dictionary<int, int> dic)
	{
		this.sourceType = sType;
		this.rewardType = type;
		this.rewardDic = dic;
	}
}
