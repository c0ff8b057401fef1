/*
 * On waking, each effect registers with its GameObject's EffectMonitor, adding one if missing, so
 * that monitor can call its Reset later.
 */
using UnityEngine;

public class EffectBase : MonoBehaviour
{
	protected GameObject m_gameObject;

	protected bool m_bEffected = true;

	public virtual void Reset() {}

	protected virtual void Awake()
	{
		m_gameObject = this.gameObject;
		
		EffectMonitor monitor = m_gameObject.GetComponent<EffectMonitor>();
		if (monitor == null)
		{
            monitor = m_gameObject.AddComponent<EffectMonitor>();
		}

        monitor.AddEffect(this);
	}
}
