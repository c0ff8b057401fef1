/*
 * Drives scene 1's update screen frame by frame on the test host against a local HTTP server that
 * serves a "www" folder beside the data path. Each test first writes local state such as
 * resversion.txt, patch files or the downloaded-list file. Serve then writes checkVersion and the
 * update list, starts the server and builds the scene. Results are read from label texts, files in
 * the data path, the host log and the quit flag. Dispose resets the host and stops any server a
 * test started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// The update screen as scene 1 joins it, against the stand-in server on data each test makes.
/// CheckGameUpdate keeps its lists for the life of the process, so every test lists files of its
/// own names, and all of them but CheckAndDownload's add under 100 bytes to the total size.
/// </summary>
public class UpdateScreenTests : IDisposable
{
	/// <summary>
	/// Name of the downloaded-list file in the data path, holding one file name per line. The tests
	/// show it written when the app pauses or Escape is pressed, and gone once a download
	/// completes.
	/// </summary>
	const string DownloadedList = "123o277630.bytes";
	/// <summary>
	/// Field initializers run before the constructor body, so the data path is ready when the
	/// server root is derived from it.
	/// </summary>
	readonly string m_dataPath = TestData.ResetHost();
	readonly string m_serverRoot;
	GameServer m_server;
	AssetUpdateLevel m_level;

	public UpdateScreenTests()
	{
		// The "2" folder matches the minor version that Serve puts in checkVersion, and "update"
		// matches downloadDir in env. The two addresses in env are the ones the game test expects
		// in Global.SetServerIP.
		m_serverRoot = Path.Combine(Path.GetDirectoryName(m_dataPath), "www");
		Directory.CreateDirectory(Path.Combine(m_serverRoot, "update", "2"));
		File.WriteAllText(Path.Combine(m_serverRoot, "env"), "{\"resourceIP\":\"http://127.0.0.1:8765/\",\"authIP\":\"http://127.0.0.1:8765/\",\"downloadDir\":\"update\"}");
	}

	public void Dispose()
	{
		Host.Reset(m_dataPath);
		if (m_server != null)
		{
			m_server.Dispose();
		}
	}

	/// <summary>
	/// A line of the update list, with the file on the server when served.
	/// </summary>
	string Listed(string type, string name, string content, bool served)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(content);
		if (served)
		{
			File.WriteAllBytes(Path.Combine(m_serverRoot, "update", "2", name), bytes);
		}
		// The MD5 is hashed from content even when nothing is served, so a test can later serve
		// other bytes under the same name and get a mismatch. Example: content "1" gives length 1
		// and a 32-character uppercase hex hash.
		return string.Format("{0}\t{1}\t{2}\t{3}", type, name, Convert.ToHexString(MD5.HashData(bytes)), bytes.Length);
	}

	/// <summary>
	/// Starts the server, whose checkVersion names mainVersion and minor version 2, with the update
	/// list when there are lines, and builds scene 1.
	/// </summary>
	void Serve(string mainVersion, params string[] listLines)
	{
		// With no lines, checkVersion names no updateFile, but an empty list.txt is still written.
		string updateFile = listLines.Length > 0 ? ",\"updateFile\":\"list.txt\"" : "";
		File.WriteAllText(Path.Combine(m_serverRoot, "checkVersion"), "{\"mainVersion\":\"" + mainVersion + "\",\"minorVersion\":\"2\"" + updateFile + ",\"linkUrl\":\"http://127.0.0.1:8765/store\"}");
		File.WriteAllText(Path.Combine(m_serverRoot, "update", "list.txt"), string.Join("\n", listLines));
		m_server = new GameServer(m_serverRoot, GameServer.DefaultPort);
		// The scene is built last, so checkVersion and the list already exist for its first check.
		m_level = Scenes.BuildScene1();
	}

	UILabel StateInfo
	{
		get { return m_level.transform.FindChild("offset/state_info").GetComponent<UILabel>(); }
	}

	bool Downloaded()
	{
		// A download counts as finished only when the label still shows a download text and the
		// progress bar has reached 1.
		return StateInfo.text.StartsWith("Downloading ") && m_level.transform.FindChild("offset/progress_bar").GetComponent<UISlider>().value >= 1f;
	}

	/// <summary>
	/// Runs frames until done, keeping each text that the state label shows.
	/// </summary>
	bool RunUntil(Func<bool> done, List<string> shown)
	{
		return Host.RunUntil(() =>
		{
			// Keeps the order of first appearance without duplicates, so a text repeated over many
			// frames is stored once.
			if (!shown.Contains(StateInfo.text))
			{
				shown.Add(StateInfo.text);
			}
			return done();
		}, 300);
	}

	string Data(string name)
	{
		string path = Path.Combine(m_dataPath, name);
		// A missing file gives null, which lets tests assert deletions with Assert.Null.
		return File.Exists(path) ? File.ReadAllText(path) : null;
	}

	[Fact]
	public void StatusTextsComeFromTheTxtResourceAndNoServerEndsInCheckError()
	{
		// No Serve call here, so no server answers the check.
		m_level = Scenes.BuildScene1();
		Assert.Equal("Checking for updates...", StateInfo.text);
		Assert.True(Host.RunUntil(() => StateInfo.text == "Could not check for updates, retrying...", 300));
	}

	[Fact]
	public void CheckAndDownloadFollowTheUpdateList()
	{
		File.WriteAllText(Path.Combine(m_dataPath, "resversion.txt"), "1.0&1");
		File.WriteAllText(Path.Combine(m_dataPath, "gone.bytes"), "old");
		string added = new string('a', 3000);
		string replaced = new string('b', 1900);
		// The "-" line carries no hash or size. The sizes add to 3000 + 1900 = 4900 bytes, and the
		// label shows that total as "/5KB ".
		Serve("1.0", Listed("+", "added.bytes", added, true), Listed("=", "replaced.bytes", replaced, true), "-\tgone.bytes");

		List<string> shown = new List<string>();
		Assert.True(RunUntil(Downloaded, shown));
		Assert.All(shown.FindAll(text => text.StartsWith("Downloading ")), text => Assert.Contains("/5KB ", text));
		Assert.Equal(added, Data("added.bytes"));
		Assert.Equal(replaced, Data("replaced.bytes"));
		Assert.Null(Data("gone.bytes"));
		// The local minor version 1 becomes the server's minor version 2 after the update.
		Assert.Equal("1.0&2", Data("resversion.txt"));
		Assert.Null(Data(DownloadedList));
	}

	[Fact]
	public void AVersionFileOfAnotherMainVersionIsResetAndThePatchFilesDeleted()
	{
		// Main version 0.9 differs from the server's 1.0, so the version resets to "1.0&1" with
		// minor 1 and the patch files go.
		File.WriteAllText(Path.Combine(m_dataPath, "resversion.txt"), "0.9&5");
		File.WriteAllText(Path.Combine(m_dataPath, "patch.bytes"), "patch");
		Directory.CreateDirectory(Path.Combine(m_dataPath, "patches"));
		Serve("1.0");

		Assert.True(Host.RunUntil(() => Data("resversion.txt") == "1.0&1" && !File.Exists(Path.Combine(m_dataPath, "patch.bytes")), 100));
		Assert.False(Directory.Exists(Path.Combine(m_dataPath, "patches")));
	}

	[Fact]
	public void AnotherMainVersionOnTheServerShowsTheAlertWhoseYesQuitsAndOpensTheLink()
	{
		Serve("2.0");
		Transform alert = m_level.transform.FindChild("offset/AlertPrefab");
		Assert.True(Host.RunUntil(() => alert.gameObject.activeInHierarchy, 100));
		Assert.Equal("A new version is out. Please update the game.", alert.FindChild("Label_Content").GetComponent<UILabel>().text);
		// The link opens only when Yes is clicked, not when the alert appears.
		Assert.DoesNotContain(Host.log, line => line.StartsWith("OpenURL"));

		alert.FindChild("button_Yes").gameObject.SendMessage("OnClick");
		Assert.True(Host.quit);
		Assert.Contains("OpenURL http://127.0.0.1:8765/store", Host.log);
	}

	[Fact]
	public void AFileServedUnlikeItsMD5ShowsDownloadErrorAndIsTakenOnlyWithItsMD5()
	{
		string late = Listed("+", "late.bytes", "late", false);
		// The served bytes differ from the listed MD5, so late.bytes fails while first.bytes
		// succeeds.
		File.WriteAllText(Path.Combine(m_serverRoot, "update", "2", "late.bytes"), "LATE");
		Serve("1.0", Listed("+", "first.bytes", "1", true), late);
		Assert.True(Host.RunUntil(() => StateInfo.text == "Download failed, retrying...", 300));
		Assert.Equal("1", Data("first.bytes"));
		Assert.Null(Data("late.bytes"));
		// No version file was seeded, so this value is written by the check and the failed
		// download leaves it there.
		Assert.Equal("1.0&1", Data("resversion.txt"));

		// Pausing writes the files downloaded so far to the list.
		Host.Send("OnApplicationPause", true);
		Assert.Equal("first.bytes\n", Data(DownloadedList));

		// Serves content that matches the listed MD5. The returned line is not needed.
		Listed("+", "late.bytes", "late", true);
		Assert.True(Host.RunUntil(Downloaded, 100));
		Assert.Equal("late", Data("late.bytes"));
	}

	[Fact]
	public void AFileInTheDownloadedListIsNotFetchedAgain()
	{
		File.WriteAllText(Path.Combine(m_dataPath, "resversion.txt"), "1.0&1");
		// kept.bytes is already listed as downloaded, so it is skipped and never written to the
		// data path.
		File.WriteAllText(Path.Combine(m_dataPath, DownloadedList), "kept.bytes\n");
		Serve("1.0", Listed("+", "kept.bytes", "k", true), Listed("+", "fresh.bytes", "f", true));

		Assert.True(Host.RunUntil(Downloaded, 300));
		Assert.Equal("f", Data("fresh.bytes"));
		Assert.Null(Data("kept.bytes"));
	}

	[Fact]
	public void EscapeQuitsAndClosesTheDownloadedList()
	{
		Serve("1.0", Listed("+", "before.bytes", "b", true), Listed("+", "stuck.bytes", "s", false));
		Assert.True(Host.RunUntil(() => StateInfo.text == "Download failed, retrying...", 300));
		// While the download runs, the list file exists but stays empty until Escape.
		Assert.Equal("", Data(DownloadedList));

		Host.SetKey(KeyCode.Escape, true);
		Host.Frame();
		Host.SetKey(KeyCode.Escape, false);
		Assert.True(Host.quit);
		Assert.Equal("before.bytes\n", Data(DownloadedList));

		// Frames keep running after quit, so the download still completes once the file is served.
		Listed("+", "stuck.bytes", "s", true);
		Assert.True(Host.RunUntil(Downloaded, 100));
	}

	[Fact]
	public void TheGameIsEnteredThroughTheLoadingStagesWithTheDownloadedAssemblyFirst()
	{
		string inResources = Path.Combine(AppContext.BaseDirectory, "Resources", "0", "530o2l717.bytes");
		File.WriteAllText(Path.Combine(m_dataPath, "resversion.txt"), "1.0&1");
		File.Copy(inResources, Path.Combine(m_dataPath, "530o2l717.bytes"));
		// With the Resources copy moved aside, the assembly can only come from the data path. The
		// finally block restores it because the base directory is shared by all tests.
		File.Move(inResources, inResources + ".aside");
		try
		{
			Serve("1.0");
			List<string> shown = new List<string>();
			Assert.True(RunUntil(() => m_level.gameObject.GetComponent("AssetUpdate") != null, shown));
			// Other texts come before the loading stages, so the three stages are checked as a run
			// starting at the first one.
			int loading1 = shown.IndexOf("Loading (1/3)...");
			Assert.True(loading1 >= 0);
			Assert.Equal(new[] { "Loading (1/3)...", "Loading (2/3)...", "Loading (3/3)..." }, shown.GetRange(loading1, 3));
			Assert.NotNull(m_level.gameObject.GetComponent("GameEngine"));
			Assert.Contains("Global.SetServerIP(http://127.0.0.1:8765/, http://127.0.0.1:8765/)", Host.log);
			Assert.Contains("Misc.MiscManager.Init", Host.log);
		}
		finally
		{
			File.Move(inResources + ".aside", inResources);
		}

		Host.Frame();
		// After the game is entered, a focus event makes the system UI call through AndroidJava.
		Host.Send("OnApplicationFocus", true);
		Assert.Contains("AndroidJava com.unity3d.player.UnityPlayer.currentActivity.getWindow().getDecorView().setSystemUiVisibility(4102)", Host.log);
	}

	[Fact]
	public void ShowLogoCallMarksTheSdkReadyAndShowsTheCocoLogo()
	{
		m_level = Scenes.BuildScene1();
		GameObject coco = m_level.transform.FindChild("logo/coco").gameObject;
		// Starting inactive shows that only ShowLogoCall(true) activates the logo, while false
		// leaves it hidden.
		coco.SetActive(false);

		m_level.ShowLogoCall(false);
		Assert.False(coco.activeInHierarchy);
		m_level.ShowLogoCall(true);
		Assert.True(coco.activeInHierarchy);
		Assert.Equal(true, ShareDatas.shareDataDict["AnySDKTool::isInit"]);
	}
}
