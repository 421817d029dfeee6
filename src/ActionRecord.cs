/*
 * Tracks one counter for a "type_subType" action key as a confirmed Count plus a local
 * CountVariation waiting to be uploaded, and CountTotal adds the two. For the current user's
 * record, any change marks user data dirty and notifies ModelBinder under the UserRecord key.
 * Local saves store both parts, while sync payloads send only the total, with the key split into
 * two integers.
 */
using UnityEngine;
using QuabeRex;
using QuabeRex.Utils;
using System;

[Serializable]
public class ActionRecord {

	/// <summary>
	/// Multiplier applied to every IncCountVariation amount, including the adjustments made while
	/// loading and clearing.
	/// </summary>
	public static int incRate = 1;
	bool _currUser;
	public string type;//type_subType
	private int _count;//累计值
	private int _countVariation;//累计估值 

	public ActionRecord(bool currUser,string type_){
		_currUser = currUser;
		type = type_;
	}
		
	public void DeserializeFromJson(MTJSONObject curJson,bool sync){

        if (sync)
        {
            Count = curJson.GetInt("count", Count);
        }
        else
        {
		    Count = curJson.GetInt("count", Count);
		    // Adds the difference between the stored and current variation, so with incRate 1 the
		    // variation ends equal to the stored value.
		    IncCountVariation(curJson.GetInt("countVariation", CountVariation) - CountVariation,true);
        }
	}

    public MTJSONObject SerializeToJson(bool justSyncData)
    {

        MTJSONObject json = MTJSONObject.CreateDict();
        if (justSyncData)
        {
            string[] arr = type.Split('_');
            // The key must be two integers joined by '_': "3_12" gives type 3 and subtype 12, and
            // any other shape throws.
            json.Set("type",int.Parse(arr[0]));
            json.Set("subtype",int.Parse(arr[1]));
            json.Set("count", CountTotal());
        }
        else
        {
            json.Set("count",Count);
            json.Set("countVariation",CountVariation);
        }
        return json;
    }

	//本地数据提交到服务器后可以请求
	public void ClearLocalVariationValues(){
		// Folds the pending variation into Count, then cancels it.
		Count = CountTotal();
		IncCountVariation(-CountVariation, true);
	}

	public int Count{
		get{
			return _count;
		}
		set{
			_count = value;
			if (_currUser) {
				Singleton<GameManager>.Instance.MarkUserDataIsDirty();
                ModelBinder.OnPropChanged(ModelPropKey.UserRecord.ToString(), type, 0f);
			}
		}
	}
		
	public int CountVariation{
		get{
			return _countVariation;
		}
	}

	public void IncCountVariation(int num,bool mark = true){
		_countVariation += num*incRate;

		if (mark && _currUser) {
			Singleton<GameManager>.Instance.MarkUserDataIsDirty();
            ModelBinder.OnPropChanged(ModelPropKey.UserRecord.ToString(), type, 0f);
		}
	}

	public int CountTotal(){
		int res = Count + CountVariation;
		// If Count plus a positive variation wraps past int.MaxValue, the total is clamped to
		// int.MaxValue instead of turning negative.
		if (res < 0 && CountVariation > 0) {
			res = int.MaxValue;
		}
		return res;
	}
}
