/*
 * Collects the effects on one GameObject as they wake and, whenever the monitor is enabled, calls
 * Reset on each in registration order.
 */
using System.Collections.Generic;
using UnityEngine;

public class EffectMonitor : MonoBehaviour
{
	List<EffectBase> m_activeEffect = new List<EffectBase>();

    public void AddEffect(EffectBase eb)
    {
        m_activeEffect.Add(eb);
    }

    private void OnEnable()
    {
        int iCount = m_activeEffect.Count;

        for (int i = 0; i < iCount; ++i)
        {
            m_activeEffect[i].Reset();
        }
    }
}
