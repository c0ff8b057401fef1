using System.IO;
using UnityEngine;
using Xunit;

public class SplashTests
{
	[Fact]
	public void StartInitialisesTheSdkAndAPresentObbLoadsScene1OnceAfterTheFade()
	{
		// ResetHost returns the data path, and the obb folder sits beside it.
		string obbFolder = Path.Combine(Path.GetDirectoryName(TestData.ResetHost()), "obb");
		Directory.CreateDirectory(obbFolder);
		// An empty file with this name counts as a present obb.
		File.WriteAllBytes(Path.Combine(obbFolder, "main.3.app.obb"), new byte[0]);
		Scenes.BuildScene0(0.1f);

		Host.Frame();
		Assert.Contains(Host.log, line => line.StartsWith("AndroidJava com.unity3d.player.UnityPlayer.currentActivity.kick9_unity3d_init_method({\"region\":\"us\",\"servertype\":\"production\""));
		Assert.Empty(Host.scenes);

		Assert.True(Host.RunUntil(() => Host.scenes.Count > 0, 100));
		// Five more frames check that scene 1 was asked for only once.
		Host.RunUntil(() => false, 5);
		Assert.Equal(new[] { 1 }, Host.scenes);
		Assert.DoesNotContain("FetchOBB", Host.log);
	}

	[Fact]
	public void AMissingObbIsFetchedAndScene1LoadsOnceTheFileAppears()
	{
		TestData.ResetHost();
		Scenes.BuildScene0(0f);

		Host.Frame();
		Assert.Contains("FetchOBB", Host.log);
		Assert.Empty(Host.scenes);

		// With no obb, scene 1 is asked for only after FetchOBB and within five frames.
		Host.RunUntil(() => false, 5);
		Assert.Equal(new[] { 1 }, Host.scenes);
	}
}
