/*
 * Reads the TimeLimitedSale config sheet into LimitedTimeSaleConfig.Current.items, one LTSItem per
 * row in the order the rows come. Init must run before items is used, and each call clears and
 * rebuilds the list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using QuabeRex.Utils;

/// <summary>
/// One limited time sale. Type 0 is a daily sale started when triggered; any other type is a
/// holiday sale that runs from its configured startTime.
/// </summary>
public class LTSItem
{
    public int id;
    /// <summary>
    /// This default title key is kept when a row has no saleTitle.
    /// </summary>
    public string titleLangKey = "limitedTimeSale.dailySale";
    public string descLangKey = string.Empty;
    public string iapKey = string.Empty;
    public int discount;
    public int timeLimitInSeconds;
    public DateTime startTime;
    public int order;
    public int type;

    public bool isDailyItem()
    {
        return type == 0;
    }

    public override string ToString()
    {
        return string.Format("[LTSItem: id={0}, type={1}, order={2}, iapKey={3}, limit={4}]", id, type, order, iapKey, timeLimitInSeconds);
    }
}

/// <summary>
/// The "TimeLimitedSale" sheet, rows in file order; the row key is the item id.
/// </summary>
public class LimitedTimeSaleConfig
{
    private static LimitedTimeSaleConfig _current;
    public static LimitedTimeSaleConfig Current
    {
        get
        {
            if (_current == null) _current = new LimitedTimeSaleConfig();
            return _current;
        }
    }

    public List<LTSItem> items = new List<LTSItem>();

    public void Init()
    {
        items.Clear();
        var rows = ConfigSheet.Rows(ConfEnumsFileEnum.TimeLimitedSale.ToString());
        if (rows == null) return;
        foreach (var p in rows)
        {
            MTJSONObject v = p.Value;
            LTSItem item = new LTSItem();
            int id;
            // The id is the row key when it parses as an integer, else the row's id field, else
            // the item's position: a third row keyed "x" with no id gets 2.
            item.id = int.TryParse(p.Key, out id) ? id : v.GetInt("id", items.Count);
            // Passing the current field as the fallback keeps the initializer defaults for missing
            // columns.
            item.titleLangKey = v.GetString(KeyTimeLimitedSaleEnum.saleTitle.ToString(), item.titleLangKey);
            item.descLangKey = v.GetString(KeyTimeLimitedSaleEnum.saleIntro.ToString(), item.descLangKey);
            item.iapKey = v.GetString(KeyTimeLimitedSaleEnum.saleContent.ToString(), item.iapKey);
            item.discount = v.GetInt(KeyTimeLimitedSaleEnum.discount.ToString(), 0);
            item.timeLimitInSeconds = v.GetInt(KeyTimeLimitedSaleEnum.duration.ToString(), 0);
            string start = v.GetString(KeyTimeLimitedSaleEnum.startTime.ToString(), string.Empty);
            // A missing or unparseable startTime leaves startTime at default(DateTime). The parse
            // uses the invariant culture, so the accepted format does not depend on the device
            // locale.
            DateTime.TryParse(start, CultureInfo.InvariantCulture, DateTimeStyles.None, out item.startTime);
            item.order = v.GetInt(KeyTimeLimitedSaleEnum.position.ToString(), 0);
            // The holidaySale column sets type, so a 0 or missing value marks a daily item.
            item.type = v.GetInt(KeyTimeLimitedSaleEnum.holidaySale.ToString(), 0);
            items.Add(item);
        }
    }
}
