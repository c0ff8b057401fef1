using System;
using System.IO;
using UnityEngine;
using Xunit;

// The stand-in engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestData
{
	/// <summary>
	/// Destroys what another test left and gives persistentDataPath a new folder, with the OBB
	/// folder beside it.
	/// </summary>
	public static string ResetHost()
	{
		string dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"), "files");
		Host.Reset(dataPath);
		return dataPath;
	}
}
