// Stand-in for the Google Play OBB downloader plug-in: the expansion files live in the folder "obb"
// beside persistentDataPath, and FetchOBB stands in for the store's download.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
	public static string GetExpansionFilePath()
	{
		return Path.Combine(Path.GetDirectoryName(Application.persistentDataPath), "obb");
	}

	/// <summary>
	/// The main expansion file in that folder, or null when there is none or no folder.
	/// </summary>
	public static string GetMainOBBPath(string expansionFilePath)
	{
		if (expansionFilePath == null || !Directory.Exists(expansionFilePath))
		{
			return null;
		}
		string[] found = Directory.GetFiles(expansionFilePath, "main.*.obb");
		return found.Length > 0 ? found[0] : null;
	}

	public static void FetchOBB()
	{
		Debug.Log("FetchOBB");
		string folder = GetExpansionFilePath();
		Directory.CreateDirectory(folder);
		File.WriteAllBytes(Path.Combine(folder, "main.1.app.obb"), new byte[0]);
	}
}
