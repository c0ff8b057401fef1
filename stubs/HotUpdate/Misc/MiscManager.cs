// Stand-in for the downloaded interface-logic assembly, which is not this project's.
using UnityEngine;

namespace Misc
{
	public static class MiscManager
	{
		public static void Init()
		{
			Debug.Log("Misc.MiscManager.Init");
		}
	}
}
