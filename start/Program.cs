/*
 * Reads the options, builds the Host, starts the servers and loads the first scene, then runs
 * standard-input lines as host commands until the game quits or input ends; the servers stop
 * through the finally block however the loop exits.
 */
using System;
using System.IO;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// Starts the game: dotnet run --project start -- [WIDTHxHEIGHT] [--save DIR] [--seed N] [--scene NAME] [--log]
	/// then reads commands on standard input (see Host.Command).
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			int width = 320, height = 480, seed = 1;
			string save = null, scene = "intro";
			for (int i = 0; i < args.Length; i++)
			{
				string a = args[i];
				if (a == "--save") save = args[++i];
				else if (a == "--seed") seed = int.Parse(args[++i]);
				else if (a == "--scene") scene = args[++i];
				else if (a == "--log") Engine.Log = Console.Error;
				else if (a.Contains("x"))
				{
					// Any other argument containing x is a size: "480x800" gives width 480, height
					// 800.
					string[] wh = a.Split('x');
					width = int.Parse(wh[0]); height = int.Parse(wh[1]);
				}
			}
			var host = new Host(width, height, save, seed);
			Servers.Start();
			try
			{
				Servers.SetUpPhone();
				host.Load(scene);
				string line;
				while (!Engine.Quit && (line = Console.ReadLine()) != null)
				{
					try { Console.Write(host.Command(line)); }
					catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException) { Console.WriteLine("error: " + e.Message); }
					// Scenes the loader found no description for are reported once, after the
					// command that loaded them.
					foreach (string s in host.UnbuiltScenes) Console.WriteLine("scene not built yet: " + s);
					host.UnbuiltScenes.Clear();
				}
			}
			finally { Servers.Stop(); }
			return 0;
		}
	}
}
