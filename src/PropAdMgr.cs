/*
 * Gates the add-equipment rewarded ad. NeedShow requires the ad config to be loaded, the slot to
 * be open, today's play count to be below the slot maximum and the user's highest level to be at
 * least the slot minimum. A new-day event resets the play count.
 */
using UnityEngine;

public static class PropAdMgr
{
	/// <summary>
	/// Unity calls this method itself at startup, so the daily reset is registered once per run
	/// without any caller.
	/// </summary>
	[RuntimeInitializeOnLoadMethodAttribute]
	static public void Init()
	{
		QuabeRex.EventManager.RegisterEvent (TTEvent.OnNewDayStart.ToString (), () => {
			GameManager.Instance.User.AddEquipmentAdPlayTimes = 0;
		});
	}
	public static bool NeedShow
	{
		get
		{
			AdManager manager = AdManager.Instance;
			if (!manager.HasGetConfig)
				return false;
			AdConfig conf= manager.GetAdConfig(AdSlot.addEquipment);
			if (!conf.Open)
			{	
				return false;
			}
			UserModel user = GameManager.Instance.User;
			if (user.AddEquipmentAdPlayTimes >= conf.MaxTimes)
			{
				return false;
			}
			if (user.CurrMaxLevel < conf.MinLevel)
				return false;
			return true;
			
		}
	}
}
