// Stand-in for the Unity engine (UnityEngine): the static services that the project's scripts call.
// Only the members that they call are here.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
			Host.log.Add(message.ToString());
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine(message);
			Host.log.Add(message.ToString());
		}
	}

	public static class Resources
	{
		/// <summary>
		/// Reads the file of that name, whatever its extension, from the Resources/ folder beside the
		/// running program; null when there is none.
		/// </summary>
		public static T Load<T>(string path) where T : Object
		{
			string fullPath = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			string folder = Path.GetDirectoryName(fullPath);
			if (!Directory.Exists(folder))
			{
				return null;
			}
			string file = Array.Find(Directory.GetFiles(folder), found => Path.GetFileNameWithoutExtension(found) == Path.GetFileName(fullPath));
			return file == null ? null : new TextAsset(File.ReadAllBytes(file)) as T;
		}
	}

	public static class Application
	{
		public static string persistentDataPath { get; internal set; }

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static void Quit()
		{
			Host.Send("OnApplicationQuit");
			Host.quit = true;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL " + url);
		}
	}

	public enum RuntimePlatform
	{
		Android = 11,
	}

	public static class Screen
	{
		public static int sleepTimeout;
		public static bool autorotateToLandscapeLeft;
		public static bool autorotateToLandscapeRight;
		public static bool autorotateToPortrait;
		public static bool autorotateToPortraitUpsideDown;
		public static ScreenOrientation orientation;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public enum ScreenOrientation
	{
		AutoRotation = 5,
	}

	public static class Input
	{
		public static bool GetKey(KeyCode key)
		{
			return Host.s_keys.Contains(key);
		}
	}

	public enum KeyCode
	{
		Escape = 27,
	}

	public static class Time
	{
		static readonly Stopwatch s_clock = Stopwatch.StartNew();

		public static float realtimeSinceStartup
		{
			get { return (float)s_clock.Elapsed.TotalSeconds; }
		}
	}

	public static class Mathf
	{
		public static int CeilToInt(float f)
		{
			return (int)Math.Ceiling(f);
		}
	}

	/// <summary>
	/// A real HTTP GET. A coroutine that yields it waits until it is done.
	/// </summary>
	public sealed class WWW
	{
		static readonly HttpClient s_client = new HttpClient();
		readonly Task<byte[]> m_task;
		string m_statusError;

		public WWW(string url)
		{
			m_task = Fetch(url);
		}

		async Task<byte[]> Fetch(string url)
		{
			using (HttpResponseMessage response = await s_client.GetAsync(url).ConfigureAwait(false))
			{
				if (!response.IsSuccessStatusCode)
				{
					m_statusError = string.Format("{0} {1}", (int)response.StatusCode, response.ReasonPhrase);
					return new byte[0];
				}
				return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
			}
		}

		public bool isDone
		{
			get { return m_task.IsCompleted; }
		}

		public string error
		{
			get
			{
				if (m_task.IsFaulted)
				{
					return m_task.Exception.GetBaseException().Message;
				}
				return isDone ? m_statusError : null;
			}
		}

		public byte[] bytes
		{
			get { return m_task.IsCompletedSuccessfully ? m_task.Result : new byte[0]; }
		}

		public string text
		{
			get { return System.Text.Encoding.UTF8.GetString(bytes); }
		}

		public float progress
		{
			get { return isDone ? 1f : 0f; }
		}

		public int bytesDownloaded
		{
			get { return bytes.Length; }
		}
	}

	public static class AndroidJNIHelper
	{
		public static bool debug;
	}

	/// <summary>
	/// Stands in for the Android Java bridge: logs each call with its arguments, and hands back a
	/// new bridge object, named after the call, where an object is asked for.
	/// </summary>
	public class AndroidJavaObject : IDisposable
	{
		readonly string m_name;

		public AndroidJavaObject(string className)
		{
			m_name = className;
		}

		public T GetStatic<T>(string fieldName)
		{
			return Answer<T>(m_name + "." + fieldName);
		}

		public void Call(string methodName, params object[] args)
		{
			Call<object>(methodName, args);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			T answer = Answer<T>(string.Format("{0}.{1}({2})", m_name, methodName, string.Join(", ", args)));
			// The device's UI thread runs a runnable that is handed on; here it runs at once.
			foreach (object arg in args)
			{
				if (arg is AndroidJavaRunnable)
				{
					((AndroidJavaRunnable)arg)();
				}
			}
			return answer;
		}

		static T Answer<T>(string member)
		{
			Debug.Log("AndroidJava " + member);
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(member) : default(T);
		}

		public void Dispose()
		{
		}
	}

	public delegate void AndroidJavaRunnable();

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>
		/// As in Unity, the scene changes at the end of the frame: the host loop then destroys every
		/// object, and the caller of the loop builds the new scene.
		/// </summary>
		public static void LoadScene(int sceneBuildIndex)
		{
			Debug.Log("LoadScene " + sceneBuildIndex);
			Host.scenes.Add(sceneBuildIndex);
		}
	}
}
