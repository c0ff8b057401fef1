// Stand-in for the Unity engine: the small host loop that the example and the tests drive in the
// place of Unity's player loop. It is not Unity's API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace UnityEngine
{
	public static class Host
	{
		sealed class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator routine;
			public int frame;
		}

		static List<Routine> s_routines = new List<Routine>();
		internal static HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
		static int s_frame;

		/// <summary>
		/// True once Application.Quit was called.
		/// </summary>
		public static bool quit;

		/// <summary>
		/// Each scene asked for through SceneManager.LoadScene, in order.
		/// </summary>
		public static List<int> scenes = new List<int>();

		/// <summary>
		/// Each line logged through Debug, the Android bridge and Application.OpenURL.
		/// </summary>
		public static List<string> log = new List<string>();

		/// <summary>
		/// Destroys every object and starts afresh with persistentDataPath in a folder of its own.
		/// </summary>
		public static void Reset(string persistentDataPath)
		{
			DestroyAll();
			s_routines.Clear();
			s_keys.Clear();
			scenes.Clear();
			log.Clear();
			quit = false;
			Directory.CreateDirectory(persistentDataPath);
			Application.persistentDataPath = persistentDataPath;
		}

		static void DestroyAll()
		{
			foreach (GameObject go in GameObject.s_all.ToArray())
			{
				Object.DestroyImmediate(go);
			}
		}

		static List<MonoBehaviour> LiveBehaviours()
		{
			List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
			foreach (GameObject go in GameObject.s_all)
			{
				if (go.activeInHierarchy)
				{
					foreach (Component component in go.m_components)
					{
						MonoBehaviour behaviour = component as MonoBehaviour;
						if (behaviour != null)
						{
							behaviours.Add(behaviour);
						}
					}
				}
			}
			return behaviours;
		}

		/// <summary>
		/// Sends a message such as OnApplicationPause to every behaviour on an active object.
		/// </summary>
		public static void Send(string message, params object[] args)
		{
			foreach (MonoBehaviour behaviour in LiveBehaviours())
			{
				if (behaviour)
				{
					behaviour.Send(message, args);
				}
			}
		}

		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
			{
				s_keys.Add(key);
			}
			else
			{
				s_keys.Remove(key);
			}
		}

		internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Routine started = new Routine { owner = owner, routine = routine, frame = s_frame };
			if (Step(started))
			{
				s_routines.Add(started);
			}
		}

		static bool Step(Routine routine)
		{
			try
			{
				return routine.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
				return false;
			}
		}

		/// <summary>
		/// One frame: Start before a behaviour's first Update, Update for enabled behaviours on active
		/// objects, then the coroutines that are not waiting for a WWW. A scene asked for in the frame
		/// destroys every object at its end.
		/// </summary>
		public static void Frame()
		{
			++s_frame;
			int sceneCount = scenes.Count;
			Thread.Sleep(10);
			foreach (MonoBehaviour behaviour in LiveBehaviours())
			{
				if (!behaviour || !behaviour.enabled || !behaviour.gameObject.activeInHierarchy)
				{
					continue;
				}
				if (!behaviour.m_started)
				{
					behaviour.m_started = true;
					behaviour.Send("Start");
				}
				if (behaviour && behaviour.enabled)
				{
					behaviour.Send("Update");
				}
			}
			foreach (Routine routine in s_routines.ToArray())
			{
				WWW www = routine.routine.Current as WWW;
				if (!routine.owner)
				{
					s_routines.Remove(routine);
				}
				else if (routine.frame < s_frame && (www == null || www.isDone) && !Step(routine))
				{
					s_routines.Remove(routine);
				}
			}
			if (scenes.Count > sceneCount)
			{
				DestroyAll();
			}
		}

		/// <summary>
		/// Runs frames until done() holds or maxFrames have run; tells whether done() holds.
		/// </summary>
		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; !done(); ++i)
			{
				if (i == maxFrames)
				{
					return false;
				}
				Frame();
			}
			return true;
		}
	}
}
