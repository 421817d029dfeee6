/*
 * Wraps the level server's HTTP API as coroutines that post form data with the app id to paths
 * under ServerSettings.LevelServerUrl and report through optional callbacks. Each call shows
 * LEWaitingPanel.current before sending and hides it after the callback returns, except GetLevels
 * when silent is set. JSON replies are accepted only when they parse and carry "ret" 0, and then
 * their "content" value is handed over. A transport error or a bad reply gives ok false and an
 * error text. Callers run these with StartCoroutine, since they yield on the WWW request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuabeRex.Utils;

namespace LevelEditor
{
	public class LE_CS
	{
		private static string rootUrl { get { return ServerSettings.LevelServerUrl; } }

		/// <summary>
		/// Sent as the "appid" field in every request below.
		/// </summary>
		public string appId
		{
			get { return "YOUR_APP_ID"; }
		}

		public IEnumerator Login(string username, string password, Action<bool, string, string> callback = null)
		{
			LEWaitingPanel.current.Show();

			WWWForm form = new WWWForm();
			form.AddField("appid", appId);
			form.AddField("user", username);

			Dictionary<string, string> headers = form.headers;
			byte[] rawData = form.data;

			string url = ServerSettings.LevelServerUrl + "auth";
			// Credentials go in an HTTP Basic Authorization header, the Base64 of "user:password"
			// in ASCII, added to the form's own headers.
			headers["Authorization"] = "Basic " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(username + ":" + password));

			var www = new WWW(url, rawData, headers);

			yield return www;

			if (callback != null)
			{
				var error = www.error;
				// Success here means only that the request had no transport error; the body is not
				// examined.
				var ok = string.IsNullOrEmpty(error);

				callback(ok, username, error);
			}

			LEWaitingPanel.current.Hide();
		}

		public IEnumerator GetVersions(Action<bool, MTJSONObject[], string> callback = null)
		{
			LEWaitingPanel.current.Show();
			
			WWWForm form = new WWWForm();
			form.AddField("appid", appId);
			
			var www = new WWW(rootUrl + "level/list_config", form);
			
			yield return www;
			
			if (callback != null)
			{
				var error = www.error;
				var ok = string.IsNullOrEmpty(error);

				MTJSONObject[] versions = null;
				if (ok)
				{
					var data = MTJSON.Deserialize(www.text, true);
					// A missing "ret" reads as -1, so a reply without a code counts as failure.
					ok = data != null && data.GetInt("ret", -1) == 0;
					if (ok)
					{
						versions = data["content"].list.ToArray();
					}
					else
					{
						error = "Bad server data: " + www.text;
					}
				}

				callback(ok, versions, error);
			}
			
			LEWaitingPanel.current.Hide();
		}

		public IEnumerator GetLevels(int version, int level = 0, Action<bool, MTJSONObject[], string> callback = null, bool silent = false)
		{
			if (!silent)
			{
				LEWaitingPanel.current.Show();
			}
			
			WWWForm form = new WWWForm();
			form.AddField("appid", appId);
			form.AddField("confVersion", version);
			// Only a positive level is sent; otherwise the field is omitted.
			if (level > 0)
			{
				form.AddField("level", level);
			}
			
			var www = new WWW(rootUrl + "level/list_level", form);
			
			yield return www;
			
			if (callback != null)
			{
				var error = www.error;
				var ok = string.IsNullOrEmpty(error);
				
				MTJSONObject[] array = null;
				if (ok)
				{
					var data = MTJSON.Deserialize(www.text, true);
					ok = data != null && data.GetInt("ret", -1) == 0;
					if (ok)
					{
						var list = data["content"].list;
						array = list.ToArray();
					}
					else
					{
						error = "Bad server data: " + www.text;
					}
				}
				
				callback(ok, array, error);
			}
			
			if (!silent)
			{
				LEWaitingPanel.current.Hide();
			}
		}

		public IEnumerator PushLevel(string username, int version, int level, byte[] levelData, byte[] snapshotData,
			string lastAuthor, int lastTime, Action<bool, MTJSONObject, string> callback = null)
		{
			LEWaitingPanel.current.Show();
			
			WWWForm form = new WWWForm();
			form.AddField("appid", appId);
			form.AddField("user", username);
			form.AddField("confVersion", version);
			form.AddField("level", level);
			// Level data and thumbnail are sent as binary form parts.
			form.AddBinaryData("levelconfig", levelData);
			form.AddBinaryData("thumbnail", snapshotData);
			form.AddField("lastAuthor", lastAuthor);
			form.AddField("lastTime", lastTime);

			var www = new WWW(rootUrl + "level/config_upload", form);
			
			yield return www;
			
			if (callback != null)
			{
				var error = www.error;
				var ok = string.IsNullOrEmpty(error);

				MTJSONObject result = null;
				if (ok)
				{
					var data = MTJSON.Deserialize(www.text, true);
					ok = data != null && data.GetInt("ret", -1) == 0;
					if (ok)
					{
						result = data["content"];

						// Even with ret 0, the upload succeeds only when content's "status" is
						// "OK"; any other status string becomes the error, and result is still
						// passed to the callback.
						var status = result["status"].s;
						ok = status == "OK";
						if (!ok)
						{
							error = status;
						}
					}
					else
					{
						error = "Bad server data: " + www.text;
					}
				}
				
				callback(ok, result, error);
			}

			LEWaitingPanel.current.Hide();
		}

		public IEnumerator PullLevel(string fileId, Action<bool, byte[], string> callback = null)
		{
			LEWaitingPanel.current.Show();
			
			WWWForm form = new WWWForm();
			form.AddField("appid", appId);
			form.AddField("id", fileId);
			
			var www = new WWW(rootUrl + "level/config_download", form);
			
			yield return www;
			
			if (callback != null)
			{
				var error = www.error;
				var ok = string.IsNullOrEmpty(error);

				// The raw body bytes are passed on as they are, with no JSON check.
				callback(ok, www.bytes, error);
			}
			
			LEWaitingPanel.current.Hide();
		}
	}
}
