/*
 * Sets the render queue of this renderer's own material, either to a fixed value or to a widget
 * draw call's queue plus an offset. Start applies the fixed value and then disables the component.
 * In the widget case, Update retries until the draw call is ready and, unless runOnlyOnce is set,
 * follows later changes to its queue. OnDestroy destroys the material instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Render Queue offset. If mat is from widget, set relatedWidgetQueue is fine.
[AddComponentMenu("BeldaLia/Effect/RenderQueue")]
public class RenderQueue : MonoBehaviour
{
    // the material part
    Material m_mat;

    // Default queue
    public int renderQueue = 3000;

    // the next 2 part is from widget
    public UIWidget widget;
    /// <summary>
    /// Offset added to the widget draw call's queue: with a queue of 3000 and an offset of 2, the
    /// material gets 3002.
    /// </summary>
    public int relatedWidgetQueue;

    // Whether we run only once
    public bool runOnlyOnce = true;

    // If run more than once, check this
    int m_oldRenderQueue;

    void Start()
    {
        Renderer renderer = GetComponent<Renderer>();
        if (renderer)
        {
            // Renderer.material gives this renderer its own material instance, which is why
            // OnDestroy destroys it.
            m_mat = renderer.material;
        }

        if ( !m_mat )
        {
            this.enabled = false;
            return;
        }

        // for widget
        if ( widget )
        {
            // If the widget has no draw call or dynamic material yet, the component stays enabled
            // so Update can retry.
            UIDrawCall drawCall = widget.drawCall;

            if ( drawCall && drawCall.dynamicMaterial )
            {
                m_oldRenderQueue = drawCall.dynamicMaterial.renderQueue;
                m_mat.renderQueue = m_oldRenderQueue + relatedWidgetQueue;
                renderQueue = m_mat.renderQueue;
                if ( runOnlyOnce )
                {
                    this.enabled = false;
                }
            }
        }
        // for normal
        else
        {
            m_mat.renderQueue = renderQueue;
            this.enabled = false;
        }

    }

    void OnDestroy()
    {
        if ( m_mat )
        {
            UnityEngine.Object.DestroyImmediate(m_mat);
        }
    }

    void Update()
    {
        if ( widget )
        {
            UIDrawCall drawCall = widget.drawCall;

            if ( drawCall )
            {
                if ( !drawCall.dynamicMaterial )
                {
                    this.enabled = false;
                    return;
                }

                int drawCallQueue = drawCall.dynamicMaterial.renderQueue;
                // m_oldRenderQueue starts at 0, so the first pass always applies; after that, an
                // unchanged draw call queue skips the work.
                if ( m_oldRenderQueue > 0 && drawCallQueue == m_oldRenderQueue )
                {
                    return;
                }

                m_oldRenderQueue = drawCallQueue;
                m_mat.renderQueue = m_oldRenderQueue + relatedWidgetQueue;
                renderQueue = m_mat.renderQueue;
                if ( runOnlyOnce )
                {
                    this.enabled = false;
                }
            }
        }
    }
}
