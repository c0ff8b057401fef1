using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Does the engine's part: builds scene 0, runs frames until scene 1 is asked for, builds scene 1
/// and runs frames until the game is entered or the program quits, printing what the screen shows.
/// </summary>
public static class Program
{
	/// <summary>
	/// Caps each wait below at 3000 frames, so a run that never reaches its condition still ends.
	/// </summary>
	const int MAX_FRAMES = 3000;

	public static int Main(string[] args)
	{
		// The first argument, when given, replaces the default data folder under the system temp
		// path.
		string dataPath = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "game-example", "files");
		Host.Reset(dataPath);
		Console.WriteLine("persistentDataPath: " + dataPath);

		Scenes.BuildScene0(0.5f);
		// Scene 1 is built only when scene 0 asked for it within the frame limit and nothing quit
		// first.
		if (Host.RunUntil(() => Host.scenes.Contains(1) || Host.quit, MAX_FRAMES) && !Host.quit)
		{
			AssetUpdateLevel level = Scenes.BuildScene1();
			Transform tf = level.transform;
			UILabel stateInfo = tf.FindChild("offset/state_info").GetComponent<UILabel>();
			UISlider progressBar = tf.FindChild("offset/progress_bar").GetComponent<UISlider>();
			Transform alert = tf.FindChild("offset/AlertPrefab");
			string shown = null;
			// A line is printed only when the label or the bar changes, and any open alert is
			// answered Yes on every frame.
			Host.RunUntil(() =>
			{
				string screen = string.Format("screen: {0} [{1:0.00}]", stateInfo.text, progressBar.value);
				if (screen != shown)
				{
					Console.WriteLine(screen);
					shown = screen;
				}
				if (alert.gameObject.activeInHierarchy)
				{
					Console.WriteLine("alert: " + alert.FindChild("Label_Content").GetComponent<UILabel>().text);
					Console.WriteLine("pressing Yes");
					alert.FindChild("button_Yes").gameObject.SendMessage("OnClick");
				}
				// The game counts as entered once an AssetUpdate component is on the level's
				// object.
				return Host.quit || level.gameObject.GetComponent("AssetUpdate") != null;
			}, MAX_FRAMES);
		}

		if (Host.quit)
		{
			Console.WriteLine("quit");
		}
		else if (Host.RunUntil(() => Host.log.Contains("AssetUpdate started"), 2))
		{
			Console.WriteLine("entered the game");
		}
		else
		{
			Console.WriteLine(string.Format("stopped after {0} frames without entering the game", MAX_FRAMES));
			return 1;
		}
		return 0;
	}
}
