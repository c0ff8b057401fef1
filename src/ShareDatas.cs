using System.Collections.Generic;

/// <summary>
/// Values shared between the start-up scripts and the platform SDK, by name.
/// </summary>
public static class ShareDatas
{
	public static Dictionary<string, object> shareDataDict = new Dictionary<string, object>();
}
