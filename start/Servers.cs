using System.Collections.Generic;
using System.Net.Http;

namespace Start
{
	/// <summary>The stand-in game server, run on this machine; GlobalVars.SERVER_URL points at it.</summary>
	public static class Servers
	{
		public static void Start()
		{
			GameServer.ReceiptIssuedPaid = GoogleIAB.WasIssuedPaid;
			GlobalVars.SERVER_URL = GameServer.Start();
		}
		public static void Stop() { GameServer.Stop(); }

		/// <summary>What a phone and its store hold for a run from the start: a Facebook user signed in
		/// to the stand-in with two friends, Sam, who already plays (on the game server, with progress
		/// and a high score), and Kim, who does not, all three with a blank picture the game server
		/// serves; and the five products the game asks the store for. A purchase still answers unpaid.</summary>
		public static void SetUpPhone()
		{
			string picture = GlobalVars.SERVER_URL + "picture";
			Facebook.user = new FacebookUser { id = "fb-alex", firstName = "Alex", pictureUrl = picture, friends = { "fb-sam", "fb-kim" } };
			foreach (string name in new[] { "Sam", "Kim" })
				Facebook.users["fb-" + name.ToLower()] = new FacebookUser { id = "fb-" + name.ToLower(), firstName = name, pictureUrl = picture, friends = { "fb-alex" } };
			using (var http = new HttpClient())
			{
				var form = new FormUrlEncodedContent(new Dictionary<string, string> {
					{ "fbid", "fb-sam" }, { "first", "Sam" }, { "progress", "{\"stats1PM2HighScore\":100,\"stats1PM2Total\":100,\"generalLevel\":2}" } });
				http.PostAsync(GlobalVars.SERVER_URL + "user", form).Result.EnsureSuccessStatusCode();
			}
			GoogleIAB.AddProduct("com.mysticmarbles.gemdoubler", "Gem Doubler", 1590000);
			GoogleIAB.AddProduct("com.mysticmarbles.gempack1", "10000 Gems", 990000);
			GoogleIAB.AddProduct("com.mysticmarbles.gempack2", "26000 Gems", 2390000);
			GoogleIAB.AddProduct("com.mysticmarbles.gempack3", "95000 Gems", 7990000);
			GoogleIAB.AddProduct("com.mysticmarbles.gempack4", "175000 Gems", 14990000);
		}
	}
}
