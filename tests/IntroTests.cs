using UnityEngine;
using Xunit;

namespace Tests
{
	public class IntroTests : GameTest
	{
		[Fact]
		public void FirstStartShowsThePickerAndSavesTheChosenLanguage()
		{
			Boot(640, 960);
			Host.Wait(4f);
			Assert.Contains("GroupLanguageSelection/btnGerman: German", Host.Labels());
			Assert.Equal(10000, Saved<int>("generalGems"));
			Assert.Equal(105, Saved<int>("generalDevice"));
			Assert.Equal("HD", Saved<string>("generalUIPrefix"));
			Assert.Equal(480, Saved<int>("generalManualHeight"));

			Host.Click("IntroScriptObject", "langGerman");
			Assert.Equal("German", Saved<string>("lang"));
			Host.Wait(1f);
			Assert.Equal("MainMenuNew", Host.Scene);
			NoErrors();

			// a later start skips the picker
			Boot(640, 960);
			Host.Wait(4f);
			Assert.DoesNotContain("GroupLanguageSelection/btnGerman: German", Host.Labels());
			Assert.Equal("MainMenuNew", Host.Scene);
		}
	}
}
