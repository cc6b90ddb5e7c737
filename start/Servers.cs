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
	}
}
