/*
 * Stores an addition type and hit points on a Unity component and moves them to and from a JSON
 * dictionary under the keys "type" and "hp", so GetJsonData output can be fed back into the JSON
 * Init.
 */
using UnityEngine;
using QuabeRex.Utils;
using System.Collections.Generic;

namespace EditorTool
{
    public class EditorAdditionConfig : MonoBehaviour
    {
        public AdditionType type;
        public int hp;

        public EditorAdditionConfig() { }

        public void Init()
        {
            type = AdditionType.IceLayer;
            hp = 1;
        }

        public void Init(AdditionType type, int hp)
        {
            this.type = type;
            this.hp= hp;
        }

        /// <summary>
        /// The type arrives as its integer value, and a missing key throws KeyNotFoundException.
        /// </summary>
        public void Init(Dictionary<string, MTJSONObject> json)
        {
            type = (AdditionType)json["type"].i;
            hp = json["hp"].i;
        }

        public string GetResource()
        {
            string resource = this.type.ToString();
            return resource;
        }

        public MTJSONObject GetJsonData()
        {
            MTJSONObject jsonData = MTJSONObject.CreateDict();

            jsonData.Add("type", (int)type);
            jsonData.Add("hp", hp);

            return jsonData;
        }
	}
}
