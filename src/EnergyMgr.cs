/*
 * Keeps one EnergyModel per FunctionType in a static dictionary that all callers share, and builds
 * the concrete model from its EnergyType on the first Set or load. Set swaps in a fresh model
 * whenever the requested type differs from the stored one, which drops that function's earlier
 * state. Serialization round-trips the whole dictionary under "energys", but only when sync is
 * false.
 */
using System.Collections.Generic;
using UnityEngine;
using QuabeRex.Utils;

public static class EnergyMgr
{
	static Dictionary<FunctionType, EnergyModel> dic = new Dictionary<FunctionType, EnergyModel>();
	
	public static EnergyModel Get(FunctionType funcType)
	{
		EnergyModel energyModel = null;
		// On a miss, TryGetValue leaves energyModel null, so an unregistered function yields null.
		dic.TryGetValue(funcType,out energyModel);
		return energyModel;
	}
	
	public static EnergyModel Set(FunctionType funcType,int upLimit,int cd = 1800,bool moreEnable = false,EnergyType type = EnergyType.Countdown,int cdPunish = 0)
	{
		EnergyModel m = null;
		if(!dic.TryGetValue(funcType,out m) || m.energyType != type)
		{
			m = GetModelByType(funcType,type);
			dic[funcType] = m;			
		}
		return m.Set(upLimit,cd,moreEnable,cdPunish);
	}
	
	public static EnergyModel ChangeEnergy(FunctionType funcType,int energy)
	{
		EnergyModel m = null;
		if(dic.TryGetValue(funcType,out m))
		{
			m.ChangeEnergy(energy);	
		}
		// Returns null and changes nothing when funcType has no model.
		return m;
	}
	
	public static void DeserializeFromJson (MTJSONObject curJson, bool updateJson, bool sync)
	{
		if(!sync)
		{
			MTJSONObject jsonEnergy = curJson.Get("energys");
			if(jsonEnergy!=null && jsonEnergy.count>0)
			{
				var enumerator = jsonEnergy.dict.GetEnumerator();
				while(enumerator.MoveNext())
				{
					MTJSONObject itemJson = enumerator.Current.Value;
					FunctionType funcType = (FunctionType)itemJson.GetInt("funcType");
					// An existing model keeps its concrete type and is overwritten from the JSON;
					// energyType is read only when the entry is missing.
					EnergyModel m = Get(funcType);
					if(m == null)
					{
						EnergyType type = (EnergyType)itemJson.GetInt("energyType");
						m = GetModelByType(funcType,type);
					}
					m.DeserializeFromJson(itemJson);
					dic[funcType] = m;
				}
			}
		}
	}

	public static void SerializeToJson (MTJSONObject res, bool sync)
	{
		if(!sync)
		{
			MTJSONObject list = MTJSONObject.CreateDict();
			var enumerator = dic.GetEnumerator();
			while(enumerator.MoveNext())
			{
				var kw = enumerator.Current;
				list.Set(kw.Key.ToString(), kw.Value.SerializeToJson());
			}
			res.Set("energys",list);
		}
	}
	
	public static void Reset()
	{
		dic.Clear();
	}
	
	public static void Remove(FunctionType funcType)
	{
		if(dic.ContainsKey(funcType))
		{
			dic.Remove(funcType);
		}
	}
	
	/// <summary>
	/// Any EnergyType other than Countdown or CrossDay yields null.
	/// </summary>
	static EnergyModel GetModelByType(FunctionType funcType,EnergyType type)
	{
		EnergyModel m = null;
		switch(type)
		{
			case EnergyType.Countdown:
				m = new CountdownEnergyModel(funcType);
			break;
			case EnergyType.CrossDay:
				m = new CrossDayEnergyModel(funcType);
			break;
		}
		return m;
	}
}
