using System.Collections.Generic;

// 客户端多条并集
public class AdditionConfig
{
	public AdditionType type;
	public int hp;
	public int rowSpan = 1;
	public int colSpan = 1;

	public AdditionConfig()
	{
		type = AdditionType.None;
		hp = 0;
	}

	public AdditionConfig(Dictionary<string, QuabeRex.Utils.MTJSONObject> json)
	{
		type = (AdditionType)json["type"].i;

        // A missing hp means 1 here, while the parameterless constructor leaves 0.
        if (json.ContainsKey("hp")) hp = json["hp"].i;
        else hp = 1; // default hp value = 1

		if (json.ContainsKey("rowSpan")) rowSpan = json["rowSpan"].i;
		if (json.ContainsKey("colSpan")) colSpan = json["colSpan"].i;
	}

	public string GetResource()
	{
		string res = null;
		switch (type)
		{
			// Each layer type has its own art and hp selects the variant, e.g. hp 2 gives
			// "ice2". Other types return null.
			case AdditionType.IceLayer:
				res = "ice";
				break;
			case AdditionType.Cloud:
				res = "cloud";
				break;
		}

		if (res != null)
		{
			res += hp;
		}

		return res;
	}

	/// <summary>
	/// Only type and hp are written, not the spans, so reading this back gives rowSpan and colSpan
	/// of 1.
	/// </summary>
	public QuabeRex.Utils.MTJSONObject GetJsonData()
	{
		var jAddition = QuabeRex.Utils.MTJSONObject.CreateDict();
		jAddition.Add("type", (int)type);
		jAddition.Add("hp", hp);
		return jAddition;
	}
}
