using System.Collections.Generic;

/// <summary>
/// The rewards a Christmas award box shows and grants on claim.
/// </summary>
public class ChristmasRewardInfo
{
    public List<SystemAwardItem> awards;

    public ChristmasRewardInfo(List<SystemAwardItem> awards)
    {
        this.awards = awards;
    }
}
