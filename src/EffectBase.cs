using UnityEngine;

public class EffectBase : MonoBehaviour
{
	protected GameObject m_gameObject;

	protected bool m_bEffected = true;

	public virtual void Reset() {}

	protected virtual void Awake()
	{
		m_gameObject = this.gameObject;
		
		EffectMonitor tmp = m_gameObject.GetComponent<EffectMonitor>();
		if (tmp == null)
		{
            tmp = m_gameObject.AddComponent<EffectMonitor>();
		}

        tmp.AddEffect(this);
	}
}
