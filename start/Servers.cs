namespace Start
{
	/// <summary>The stand-in servers the game talks to, run on this machine.</summary>
	public static class Servers
	{
		public static void Start() { }
		public static void Stop() { }
	}
}
