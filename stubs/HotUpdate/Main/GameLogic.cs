// Stand-in for the downloaded main game-logic assembly, which is not this project's: the types that
// GameDriver looks up, each logging what it is asked to do.
using System.Collections;
using UnityEngine;

public static class Global
{
	public static void SetServerIP(string resourceServer, string authServer)
	{
		Debug.Log(string.Format("Global.SetServerIP({0}, {1})", resourceServer, authServer));
	}
}

public class GameEngine : MonoBehaviour
{
	void Start()
	{
		Debug.Log("GameEngine started");
	}
}

public class AssetUpdate : MonoBehaviour
{
	void Start()
	{
		Debug.Log("AssetUpdate started");
	}
}

/// <summary>
/// Loads the game's configuration in three stages, each reporting its progress up to 1 over frames.
/// </summary>
public class FirstRun : MonoBehaviour
{
	public void InitConfig(Callback<float> callback)
	{
		StartCoroutine(LoadStages(callback));
	}

	IEnumerator LoadStages(Callback<float> callback)
	{
		for (int stage = 0; stage < 3; ++stage)
		{
			yield return null;
			callback(0.5f);
			yield return null;
			callback(1f);
		}
	}
}
