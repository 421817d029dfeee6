// Stand-in for the game's own server (the one GameServerHelper talks to): keeps what a `save` sent,
// per user, and answers each command plainly. POST /api takes {cmd, devId, uid, ...}; GET
// /time/real, /time/user, /time/user/set?offset=N and /time/user/reset answer seconds as text.
// A week race, level activity, buy-diamond activity or ad config set by a run is answered; scores
// sent to the race are kept, ranked by each user's best, and its end reward is settled once per user.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.Json.Nodes;

namespace Servers
{
    public class GameServer : LocalHttpServer
    {
        public const int NoActivity = -11, BadSign = -2, BadCommand = -1;
        static GameServer _server;
        public static GameServer Current => _server;
        public static string Start(int port) { Stop(); _server = new GameServer(); _server.Open(port); return _server.Url; }
        public static void Stop() { _server?.Close(); _server = null; }

        /// <summary>When set, a request whose sign is not md5(body + SignKey) is refused.</summary>
        public string SignKey;
        /// <summary>The last user each `save` sent, by uid (or devId when uid is empty).</summary>
        public readonly Dictionary<string, JsonObject> Users = new Dictionary<string, JsonObject>();
        /// <summary>Feature switches sent by getFunctionInfo: function id -> open, and its config.</summary>
        public readonly JsonObject FunctionSwitches = new JsonObject(), FunctionConfigs = new JsonObject();
        /// <summary>Deep-link rewards by link id, as the game reads them: "item_<id>_<num>", "cash_<n>",
        /// "energy_<n>", "infiniteEnergy_<n>", joined by ';'; each user gets each once.</summary>
        public readonly Dictionary<int, string> DeepLinks = new Dictionary<int, string>();
        /// <summary>Every command received, in order.</summary>
        public readonly List<string> Commands = new List<string>();
        public Func<DateTime> Now = () => DateTime.UtcNow;
        /// <summary>The running week race (weekRaceId, cycleIndex, startTime, duration, levelIds), the
        /// running level activity (id, startTime, duration, minRandTime, maxRandTime), the buy-diamond
        /// activity (infiniteEnergyTime in minutes, endTime) and the ad config getAdConfig answers
        /// (interstitialAd: enable, winType, ...); null: none.</summary>
        public JsonObject WeekRace, LevelActivity, BuyDiamondActivity, AdConfig;
        /// <summary>Each user's week-race scores sent in the race it joined last, by uid (or devId).</summary>
        public readonly Dictionary<string, List<int>> RaceScores = new Dictionary<string, List<int>>();
        readonly Dictionary<string, JsonObject> _state = new Dictionary<string, JsonObject>();

        JsonObject State(string key)
        {
            if (!_state.TryGetValue(key, out var s)) _state[key] = s = new JsonObject { ["inbox"] = new JsonArray(), ["links"] = new JsonArray() };
            return s;
        }

        long Seconds => (long)(Now() - DateTime.UnixEpoch).TotalSeconds;
        static string RaceKey(JsonNode id, JsonNode cycle) => ((int?)id ?? 0) + "_" + ((int?)cycle ?? 0);
        string Running => WeekRace == null ? null : RaceKey(WeekRace["weekRaceId"], WeekRace["cycleIndex"]);
        int Best(string user) => RaceScores.TryGetValue(user, out var l) ? l.DefaultIfEmpty(0).Max() : 0;
        /// <summary>The users whose last joined race is this one (the race's one group).</summary>
        IEnumerable<string> Group(string race) => _state.Where(p => (string)p.Value["race"] == race).Select(p => p.Key);

        protected override string Answer(string path, NameValueCollection query, string body, string sign)
        {
            if (path.StartsWith("time"))
            {
                var st = State(query["devId"] ?? "");
                if (path == "time/user/set") st["offset"] = long.Parse(query["offset"] ?? "0");
                if (path == "time/user/reset") st["offset"] = 0L;
                return (Seconds + (path == "time/real" ? 0 : (long?)st["offset"] ?? 0)).ToString();
            }
            var res = new JsonObject { ["ret"] = 0 };
            if (SignKey != null && !string.Equals(sign, Md5(body + SignKey), StringComparison.OrdinalIgnoreCase)) { res["ret"] = BadSign; return res.ToJsonString(); }
            var msg = JsonNode.Parse(body).AsObject();
            string cmd = (string)msg["cmd"], uid = (string)msg["uid"], dev = (string)msg["devId"];
            string key = string.IsNullOrEmpty(uid) ? dev ?? "" : uid;
            Commands.Add(cmd);
            var s = State(key);
            Users.TryGetValue(key, out var user);
            string race = (string)s["race"];
            void Copy(JsonObject from) { foreach (var p in from) res[p.Key] = p.Value?.DeepClone(); }
            void Last() { var ids = race.Split('_'); res["lastWeekRaceId"] = int.Parse(ids[0]); res["lastCycleIndex"] = int.Parse(ids[1]); }
            switch (cmd)
            {
                case "user": res["user"] = user?.DeepClone(); break;
                case "save":
                case "fbSync":
                    if (msg["user"] is JsonObject sent) Users[key] = user = (JsonObject)sent.DeepClone();
                    res["user"] = user?.DeepClone(); break;
                case "getContinuousLoginInfo":
                {
                    long today = Seconds / 86400, last = (long?)s["bonusDay"] ?? -2;
                    int day = last == today ? (int?)s["dayIndex"] ?? 1 : last == today - 1 ? (int)((((int?)s["dayIndex"] ?? 0) % 7) + 1) : 1;
                    res["hasReceivedToday"] = last == today;
                    res["dayIndex"] = day;
                    res["cycleIndex"] = (int?)s["cycleIndex"] ?? 0;
                    res["remainingSeconds"] = (today + 1) * 86400 - Seconds;
                    break;
                }
                case "getTodayBonus":
                {
                    long today = Seconds / 86400, last = (long?)s["bonusDay"] ?? -2;
                    if (last == today) { res["ret"] = 1; break; }
                    int day = last == today - 1 ? (((int?)s["dayIndex"] ?? 0) % 7) + 1 : 1;
                    if (day == 1 && last >= 0) s["cycleIndex"] = ((int?)s["cycleIndex"] ?? 0) + 1;
                    s["bonusDay"] = today; s["dayIndex"] = day; res["dayIndex"] = day;
                    break;
                }
                case "getFunctionInfo":
                    res["functionSwitchStatus"] = FunctionSwitches.DeepClone();
                    res["functionConfigStatus"] = FunctionConfigs.DeepClone(); break;
                case "getDeeplinkReward":
                {
                    int id = (int?)msg["id"] ?? 0;
                    var links = s["links"].AsArray();
                    bool got = links.Any(n => (int)n == id);
                    res["type"] = !DeepLinks.ContainsKey(id) ? 4 : got ? 2 : 1;
                    res["award"] = DeepLinks.ContainsKey(id) && !got ? DeepLinks[id] : "";
                    if (DeepLinks.ContainsKey(id) && !got) links.Add(id);
                    break;
                }
                case "sendGift":
                    foreach (var to in msg["friends"]?.AsArray() ?? new JsonArray())
                        State((string)to)["inbox"].AsArray().Add(new JsonObject { ["id"] = key, ["actionType"] = (int?)msg["actionType"] ?? 0, ["type"] = (int?)msg["type"] ?? 0, ["time"] = Seconds });
                    break;
                case "getInboxMessages": res["messages"] = s["inbox"].DeepClone(); break;
                case "acceptGift":
                {
                    var inbox = s["inbox"].AsArray();
                    var m = inbox.FirstOrDefault(n => (string)n["id"] == (string)msg["id"] && (int)n["type"] == ((int?)msg["type"] ?? 0));
                    if (m == null) res["ret"] = 1; else inbox.Remove(m);
                    break;
                }
                case "friends": case "levelScores": res["friends"] = new JsonObject(); break;
                case "saveEmail": s["email"] = (string)msg["email"]; break;
                case "getEmailInfo": case "getMailResult": res["hasGotEmail"] = s["email"] != null; res["hasGotBonus"] = false; break;
                case "syncFbEmail": case "clearEmail": s.Remove("email"); break;
                case "addNotifyToken": s["token"] = (string)msg["token"]; break;
                case "getAdConfig": if (AdConfig != null) res["config"] = AdConfig.DeepClone(); break;
                case "getBuyDiamondActivityInfo" when BuyDiamondActivity != null: Copy(BuyDiamondActivity); break;
                case "getLevelActivityInfo" when LevelActivity != null:
                    Copy(LevelActivity);
                    res["curTime"] = Seconds; break;
                case "getWeekRaceActivityInfo" when WeekRace != null:
                {
                    Copy(WeekRace);
                    bool joined = race == Running;
                    var scores = joined ? RaceScores[key] : new List<int>();
                    res["hasJoined"] = joined;
                    res["highestScore"] = scores.DefaultIfEmpty(0).Max(); res["totalScore"] = scores.Sum();
                    res["rewardIdsClaimed"] = joined ? s["raceClaimed"]?.DeepClone() : new JsonArray();
                    res["serverTime"] = Seconds; break;
                }
                case "joinWeekRace" when WeekRace != null:
                    if (race != Running) { s["race"] = Running; s["raceClaimed"] = new JsonArray(); RaceScores[key] = new List<int>(); }
                    break;
                case "updateWeekRaceScore" when WeekRace != null && race == Running:
                    RaceScores[key].Add((int?)msg["score"] ?? 0); break;
                case "claimWeekRaceTotalScoreReward" when WeekRace != null && race == Running:
                {
                    var claimed = s["raceClaimed"].AsArray();
                    int id = (int?)msg["rewardId"] ?? 0;
                    if (claimed.Any(n => (int)n == id)) res["ret"] = 1; else claimed.Add(id);
                    break;
                }
                case "getWeekRaceGroupRankList" when WeekRace != null:
                    res["list"] = new JsonArray(Group(RaceKey(msg["id"], msg["cycleIndex"])).OrderByDescending(Best)
                        .Select(u => (JsonNode)new JsonObject { ["uid"] = u, ["highestScore"] = Best(u) }).ToArray());
                    break;
                // The race joined last, once it is over: status 0 with the user's best and the others' of
                // its group until the user confirms it, then 1 (nothing left to settle).
                case "claimWeekRaceEndReward":
                {
                    bool open = race != null && race != Running && (string)s["raceConfirmed"] != race;
                    res["status"] = open ? 0 : 1;
                    if (!open) break;
                    res["selfScore"] = Best(key);
                    res["scoreList"] = new JsonArray(Group(race).Where(u => u != key).Select(u => (JsonNode)Best(u)).ToArray());
                    Last(); break;
                }
                case "getLastJoinedWeekRace" when race != null: Last(); break;
                case "confirmLastWeekRaceEndReward" when race != null && RaceKey(msg["id"], msg["cycleIndex"]) == race:
                    s["raceConfirmed"] = race; break;
                case "getLevelActivityInfo": case "getBuyDiamondActivityInfo": case "getWeekRaceActivityInfo":
                case "joinWeekRace": case "updateWeekRaceScore": case "claimWeekRaceTotalScoreReward":
                case "getWeekRaceGroupRankList": case "getLastJoinedWeekRace":
                case "confirmLastWeekRaceEndReward": case "requestTastyCircusActivityInfo":
                    res["ret"] = NoActivity; break;
                default: res["ret"] = BadCommand; break;
            }
            return res.ToJsonString();
        }
    }
}
