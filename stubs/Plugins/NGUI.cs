// Stand-in for the NGUI interface kit: only the members that the project's scripts call.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public UIDrawCall drawCall;
}

public class UIDrawCall : MonoBehaviour
{
	public Material dynamicMaterial;
}

public class UILabel : UIWidget
{
	public string text;
}

public class UISlider : MonoBehaviour
{
	public float value;
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		return listener != null ? listener : go.AddComponent<UIEventListener>();
	}

	/// <summary>
	/// Sent when the player clicks the object.
	/// </summary>
	void OnClick()
	{
		if (onClick != null)
		{
			onClick(gameObject);
		}
	}
}

/// <summary>
/// Fades over duration seconds from its first frame, then executes onFinished once.
/// </summary>
public class TweenAlpha : MonoBehaviour
{
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	float m_startTime;

	void Start()
	{
		m_startTime = Time.realtimeSinceStartup;
	}

	void Update()
	{
		if (Time.realtimeSinceStartup - m_startTime >= duration)
		{
			enabled = false;
			foreach (EventDelegate finished in onFinished.ToArray())
			{
				finished.m_callback();
			}
		}
	}
}

public class EventDelegate
{
	public delegate void Callback();

	internal Callback m_callback;

	public static void Add(List<EventDelegate> list, Callback callback)
	{
		list.Add(new EventDelegate { m_callback = callback });
	}
}
