using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// The game's client of its server (GlobalVars.SERVER_URL): registers the player, links the Facebook
/// id, syncs the saved progress both ways, fetches the friends' leaderboard, uploads scores and has
/// store receipts validated. Its own state (player id, Facebook id and link, server version, last
/// sync time) is kept in the save. A request that fails is logged and its coroutine simply ends.
/// </summary>
public class ServerHandler : MonoBehaviour {

	// A save tag that starts with one of these belongs to the player's progress and is synced.
	private static readonly string[] PROGRESS_TAGS = new string[] {"generalGems", "generalLevel", "generalMultiplier", "lastMissionSet", "pur", "dblr", "frc", "pgb4", "tut", "item", "multiplier", "mission", "stats1P"};

	private bool newerData = false;
	private bool receiptOk = false;
	private ArrayList leaderBoard = null;
	private ArrayList inviteUsers = null;

	//STATE

	public bool hasPlayerId() {
		return getPlayerId() != string.Empty;
	}

	private string getPlayerId() {
		return ES2.Exists("srvPlayerId") ? ES2.Load<string>("srvPlayerId") : string.Empty;
	}

	public bool hasFacebookId() {
		return getFacebookId() != string.Empty;
	}

	public string getFacebookId() {
		return ES2.Exists("srvFacebookId") ? ES2.Load<string>("srvFacebookId") : string.Empty;
	}

	public void setFacebookId(string id) {
		// Another id must be linked on the server again.
		if (id != getFacebookId()) {
			ES2.Save(id, "srvFacebookId");
			ES2.Save(0, "srvFacebookReg");
		}
	}

	public bool isFacebookSessionValid() {
		return FacebookCombo.isSessionValid();
	}

	public bool facebookIdRegisteredToServer() {
		return ES2.Exists("srvFacebookReg") && ES2.Load<int>("srvFacebookReg") == 1;
	}

	public bool okToSync() {
		if (!ES2.Exists("srvSyncTime")) {
			return true;
		}
		int interval = (isFacebookSessionValid() && facebookIdRegisteredToServer()) ? GlobalVars.TIME_SYNC_INTERVAL_FACEBOOK : GlobalVars.TIME_SYNC_INTERVAL;
		return now() - ES2.Load<double>("srvSyncTime") >= interval;
	}

	public bool serverHadNewerData() {
		return newerData;
	}

	public ArrayList getLeaderBoard() {
		return leaderBoard;
	}

	public ArrayList getInviteUsers() {
		return inviteUsers;
	}

	public bool wasReceiptOk() {
		return receiptOk;
	}

	//REQUESTS

	/// <summary>
	/// Registers the player (or finds it by the Facebook id when a session is open), links the id
	/// and sends the saved progress. When the server holds newer progress it is written into the
	/// save and serverHadNewerData() is true.
	/// </summary>
	private IEnumerator initUser() {
		newerData = false;
		bool facebook = hasFacebookId() && isFacebookSessionValid();
		string firstName = string.Empty;

		if (facebook) {
			bool answered = false;
			Facebook.instance.graphRequest("me", Prime31.HTTPVerb.GET, (string error, object obj) => {
				Dictionary<string,object> me = obj as Dictionary<string,object>;
				if (error == null && me != null && me.ContainsKey("first_name")) {
					firstName = me["first_name"].ToString();
				}
				answered = true;
			});
			while (!answered) {
				yield return null;
			}
		}

		WWWForm form = new WWWForm();
		form.AddField("pid", getPlayerId());
		form.AddField("fbid", facebook ? getFacebookId() : string.Empty);
		form.AddField("first", firstName);
		form.AddField("ver", ES2.Exists("srvVersion") ? ES2.Load<int>("srvVersion") : 0);
		form.AddField("progress", progressToJson());
		WWW www = new WWW(GlobalVars.SERVER_URL + "user", form);
		yield return www;

		Hashtable reply = decode(www);
		if (reply == null) {
			yield break;
		}

		if (Convert.ToBoolean(reply["newer"])) {
			progressFromServer(reply["progress"] as Hashtable);
			newerData = true;
		}
		ES2.Save(reply["pid"].ToString(), "srvPlayerId");
		ES2.Save(Convert.ToInt32(reply["ver"]), "srvVersion");
		if (facebook && reply["fbid"].ToString() == getFacebookId()) {
			ES2.Save(1, "srvFacebookReg");
		}
		ES2.Save(now(), "srvSyncTime");
	}

	/// <summary>
	/// Fills getLeaderBoard() with the player and the friends who play (Hashtables with first,
	/// highscore, fbid and level, best first) and getInviteUsers() with the ids of the friends who
	/// do not. Both stay null when the server cannot be reached.
	/// </summary>
	private IEnumerator initLeaderBoard() {
		leaderBoard = null;
		inviteUsers = null;

		List<string> friends = new List<string>();
		bool answered = false;
		Facebook.instance.graphRequest("me/friends", Prime31.HTTPVerb.GET, (string error, object obj) => {
			Dictionary<string,object> result = obj as Dictionary<string,object>;
			if (error == null && result != null && result.ContainsKey("data") && result["data"] is IList) {
				foreach (object friend in (IList)result["data"]) {
					Dictionary<string,object> f = friend as Dictionary<string,object>;
					if (f != null) {
						friends.Add(f["id"].ToString());
					}
				}
			}
			answered = true;
		});
		while (!answered) {
			yield return null;
		}

		WWWForm form = new WWWForm();
		form.AddField("pid", getPlayerId());
		form.AddField("fbid", getFacebookId());
		form.AddField("friends", string.Join(",", friends.ToArray()));
		WWW www = new WWW(GlobalVars.SERVER_URL + "leaderboard", form);
		yield return www;

		Hashtable reply = decode(www);
		if (reply != null) {
			leaderBoard = reply["leaderboard"] as ArrayList;
			inviteUsers = reply["invite"] as ArrayList;
		}
	}

	/// <summary>Uploads a finished game's score with its statistics, boosts and multipliers.</summary>
	public IEnumerator initScoreUpload(float score, int bonusGems, int matches, int extraTimeBought, int bonusLShapes, int bonusTShapes, int bonusXShapes,
		int specialSameColored, int specialQuestion, int specialBombMode, int specialStarMode, int specialLineMode,
		int boost1, int boost2, int boost3, int multiplier1, int multiplier2, int multiplier3, int multiplier4) {

		WWWForm form = new WWWForm();
		form.AddField("pid", getPlayerId());
		form.AddField("fbid", getFacebookId());
		form.AddField("score", score.ToString(CultureInfo.InvariantCulture));
		string[] names = new string[] {"bonusGems", "matches", "extraTimeBought", "bonusL", "bonusT", "bonusX", "sameColored", "question", "bombMode", "starMode", "lineMode", "boost1", "boost2", "boost3", "multiplier1", "multiplier2", "multiplier3", "multiplier4"};
		int[] values = new int[] {bonusGems, matches, extraTimeBought, bonusLShapes, bonusTShapes, bonusXShapes, specialSameColored, specialQuestion, specialBombMode, specialStarMode, specialLineMode, boost1, boost2, boost3, multiplier1, multiplier2, multiplier3, multiplier4};
		for (int i = 0; i < names.Length; i++) {
			form.AddField(names[i], values[i]);
		}
		WWW www = new WWW(GlobalVars.SERVER_URL + "score", form);
		yield return www;
		decode(www);
	}

	/// <summary>Has the server check a store receipt; wasReceiptOk() tells the answer afterwards.</summary>
	public IEnumerator initPurchaseValidation(string productId, int amount, string purchaseData, string signature) {
		receiptOk = false;

		WWWForm form = new WWWForm();
		form.AddField("pid", getPlayerId());
		form.AddField("product", productId);
		form.AddField("amount", amount);
		form.AddField("data", purchaseData);
		form.AddField("signature", signature);
		WWW www = new WWW(GlobalVars.SERVER_URL + "receipt", form);
		yield return www;

		Hashtable reply = decode(www);
		receiptOk = reply != null && Convert.ToBoolean(reply["ok"]);
	}

	//HELPERS

	private Hashtable decode(WWW www) {
		if (www.error != null) {
			Debug.Log("ServerHandler: " + www.url + " failed: " + www.error);
			return null;
		}
		return NGUIJson2.jsonDecode(www.text) as Hashtable;
	}

	private static bool isProgressTag(string tag) {
		foreach (string prefix in PROGRESS_TAGS) {
			if (tag.StartsWith(prefix)) {
				return true;
			}
		}
		return false;
	}

	// The progress tags of the save as one JSON object (the save keeps each value as JSON).
	private string progressToJson() {
		StringBuilder json = new StringBuilder("{");
		foreach (KeyValuePair<string,string> entry in ES2.All()) {
			if (isProgressTag(entry.Key)) {
				if (json.Length > 1) {
					json.Append(",");
				}
				json.Append("\"" + entry.Key + "\":" + entry.Value);
			}
		}
		return json.Append("}").ToString();
	}

	// Replaces the save's progress with the server's, each value with the type the game loads it as.
	private void progressFromServer(Hashtable progress) {
		List<string> old = new List<string>();
		foreach (KeyValuePair<string,string> entry in ES2.All()) {
			if (isProgressTag(entry.Key) && !progress.ContainsKey(entry.Key)) {
				old.Add(entry.Key);
			}
		}
		foreach (string tag in old) {
			ES2.Delete(tag);
		}
		foreach (DictionaryEntry entry in progress) {
			string tag = entry.Key.ToString();
			double value = Convert.ToDouble(entry.Value);
			if (tag.StartsWith("mission") || tag == "stats1PM2HighScore") {
				ES2.Save((float)value, tag);
			} else if (tag == "stats1PM2Total") {
				ES2.Save((ulong)value, tag);
			} else {
				ES2.Save((int)value, tag);
			}
		}
	}

	private static double now() {
		return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
	}
}
