using System;
using System.IO;
using Start;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>A fresh player on an empty save folder of its own, driven through the start's host.</summary>
	public abstract class GameTest : IDisposable
	{
		protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		protected Host Host;

		/// <summary>A fresh phone: the stand-ins' own state is cleared too.</summary>
		protected GameTest()
		{
			GoogleIAB.ResetTestState();
			Chartboost.ResetTestState();
			FacebookCombo.logout();
		}

		protected Host Boot(int width = 320, int height = 480, string scene = "intro")
		{
			Host = new Host(width, height, SaveFolder, 1);
			Servers.Start();
			Host.Load(scene);
			return Host;
		}

		/// <summary>The intro's first start in English, then the main menu.</summary>
		protected void Menu(int width = 320, int height = 480)
		{
			Boot(width, height);
			Host.Wait(4f);
			Host.Click("IntroScriptObject", "langEnglish");
			Host.Wait(2f);
			Assert.Equal("MainMenuNew", Host.Scene);
		}

		protected static bool Shown(string name) { return Start.Host.Find(name).activeInHierarchy; }

		protected static T Saved<T>(string tag) { return ES2.Load<T>(tag); }

		/// <summary>No script threw while the test ran.</summary>
		protected static void NoErrors() { Assert.Empty(Engine.Errors); }

		public virtual void Dispose()
		{
			if (Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
		}
	}
}
