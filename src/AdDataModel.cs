/*
 * Keeps one AdDataElementModel per AdSlot and stores them in JSON as a dictionary keyed by each
 * slot's name. ResetAdDataDic creates an entry for every enum value. DeserializeFromJson replaces
 * or adds only the slots found in the saved data, skipping keys that DataUtil.GetEnum does not
 * turn into an AdSlot, and falls back to a full reset when the adDataDic object is missing, empty
 * or not a dictionary. AddLevelInterval counts each slot's level interval down toward zero, and
 * the curUser flag is passed to every element this class creates.
 */
using System.Collections;
using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
///  广告所有的播放信息记录模型，包括所有AD类型的播放信息
/// </summary>
public class AdDataModel {
    // 是否属于当前玩家
    private bool curUser;

    // key.为AdSlot，value为当前类型广告的游玩信息
    private Dictionary<AdSlot, AdDataElementModel> adDataDic = new Dictionary<AdSlot, AdDataElementModel>();

    /// <summary>
    /// The dictionary starts empty here; Reset or DeserializeFromJson fills it.
    /// </summary>
    public AdDataModel(bool curUser) {
        this.curUser = curUser;
    }

    /// <summary>
    /// 重置AD所有的类型数据
    /// </summary>
    public void Reset() {
        this.ResetAdDataDic();
    }

    public void ResetAdDataDic() {
        // Clearing first is needed because Dictionary.Add throws on a key that already exists.
        this.adDataDic.Clear();

        // Enum.GetValues yields every AdSlot value, so afterwards each slot has a fresh element
        // with all counters at zero.
        System.Array adTypes = System.Enum.GetValues(typeof(AdSlot));
        System.Collections.IEnumerator ie = adTypes.GetEnumerator();
        while(ie.MoveNext()) {
            this.adDataDic.Add((AdSlot)ie.Current, new AdDataElementModel(this.curUser));
        }
    }

    public AdDataElementModel GetAdElementData(AdSlot adSlot) {
        AdDataElementModel adDataElementModel = new AdDataElementModel(this.curUser);
        if(this.adDataDic != null) {
            this.adDataDic.TryGetValue(adSlot, out adDataElementModel);
        }

        return adDataElementModel;
    }

    public void AddLevelInterval() {
        if(this.adDataDic == null) {
            return;
        }

        Dictionary<AdSlot, AdDataElementModel>.Enumerator ime = this.adDataDic.GetEnumerator();
        while(ime.MoveNext()) {
            // Only positive intervals are decremented, so a slot at 0 stays at 0; for example, 2
            // becomes 1 and then 0 over two calls. Each decrement goes through the property setter
            // and so can mark user data dirty.
            if(ime.Current.Value.AdShowLevelInterval > 0) {
                ime.Current.Value.AdShowLevelInterval--;
            }
        }
    }

    public void DeserializeFromJson(MTJSONObject json, bool sync) {
        MTJSONObject adDataList = json.Get("adDataDic");
        if(adDataList != null && adDataList.count > 0 && adDataList.isDict) {
            Dictionary<string, MTJSONObject>.Enumerator ime = adDataList.dict.GetEnumerator();
            while(ime.MoveNext()) {
                // The key is the slot name that SerializeToJson wrote with ToString; when GetEnum
                // returns null the entry is skipped.
                object adType = DataUtil.GetEnum(typeof(AdSlot), ime.Current.Key, false);
                if(adType != null) {
                    AdDataElementModel newAdData = new AdDataElementModel(this.curUser);
                    newAdData.DeserializeFromJson(ime.Current.Value, sync);

                    // Per-entry logging happens only while AdManager.IsAdDataDebug is set.
                    if(AdManager.IsAdDataDebug) {
                        DebugEx.Log("AdDataModel", "[DeserializeFromJson] key = " + (AdSlot)adType + "\tvalue = " + ime.Current.Value, AdManager.COLOR, false);
                    }

                    // Existing slots are overwritten and new ones are added; slots absent from the
                    // JSON keep whatever element the dictionary already held.
                    if(!this.adDataDic.ContainsKey((AdSlot)adType)) {
                        this.adDataDic.Add((AdSlot)adType, newAdData);
                    } else {
                        this.adDataDic[(AdSlot)adType] = newAdData;
                    }
                }
            }
        } else {
            // 初始化
            this.ResetAdDataDic();
        }
    }

    /// <summary>
    /// Produces {adDataDic: {slotName: {...}}}, the same shape DeserializeFromJson reads back.
    /// </summary>
    public MTJSONObject SerializeToJson(bool justSyncData) {
        MTJSONObject ret = MTJSONObject.CreateDict();

        MTJSONObject adDataDic = MTJSONObject.CreateDict();
        Dictionary<AdSlot, AdDataElementModel>.Enumerator ie = this.adDataDic.GetEnumerator();
        while(ie.MoveNext()) {
            AdDataElementModel adDataElementModel = ie.Current.Value;
            MTJSONObject adJson = adDataElementModel.SerializeToJson(justSyncData);

            if(AdManager.IsAdDataDebug) {
                DebugEx.Log("AdDataModel", "[SerializeToJson] key = " + ie.Current.Key + "\tvalue = " + adJson, AdManager.COLOR, false);
            }

            adDataDic.Add(ie.Current.Key.ToString(), adJson);
        }

        ret.Add("adDataDic", adDataDic);

        return ret;
    }
}
