using UnityEngine;
using Xunit;

public class EffectTests
{
	class CountingEffect : EffectBase
	{
		public int resets;

		public override void Reset()
		{
			++resets;
		}
	}

	[Fact]
	public void EveryEffectOnAnObjectIsResetEachTimeItIsEnabledAgain()
	{
		TestData.ResetHost();
		GameObject go = new GameObject("effect");
		CountingEffect first = go.AddComponent<CountingEffect>();
		CountingEffect second = go.AddComponent<CountingEffect>();
		Assert.Equal(0, first.resets);

		// Adding the components did not count as enabling (the count is still 0), so two
		// off-and-on cycles must give exactly 2 resets to each effect on the object.
		for (int i = 0; i < 2; ++i)
		{
			go.SetActive(false);
			go.SetActive(true);
		}
		Assert.Equal(2, first.resets);
		Assert.Equal(2, second.resets);
	}

	/// <summary>
	/// With relatedWidgetQueue 5 the material follows the draw call's queue plus 5, so 3000 gives
	/// 3005 and 3010 gives 3015.
	/// </summary>
	static RenderQueue AddRenderQueue(Material material, UIWidget widget)
	{
		GameObject go = new GameObject("mesh");
		go.AddComponent<Renderer>().material = material;
		RenderQueue queue = go.AddComponent<RenderQueue>();
		queue.widget = widget;
		queue.relatedWidgetQueue = 5;
		return queue;
	}

	static UIWidget AddWidget(int drawCallQueue)
	{
		GameObject go = new GameObject("widget");
		UIDrawCall drawCall = go.AddComponent<UIDrawCall>();
		drawCall.dynamicMaterial = new Material { renderQueue = drawCallQueue };
		UIWidget widget = go.AddComponent<UIWidget>();
		widget.drawCall = drawCall;
		return widget;
	}

	[Fact]
	public void WithoutAWidgetTheMaterialTakesTheFixedQueueAndIsDestroyedWithTheComponent()
	{
		TestData.ResetHost();
		Material material = new Material();
		RenderQueue queue = AddRenderQueue(material, null);
		// With no widget, the fixed value 3100 is applied and the component turns itself off after
		// one frame.
		queue.renderQueue = 3100;

		Host.Frame();
		Assert.Equal(3100, material.renderQueue);
		Assert.False(queue.enabled);

		// Destroying the object must also destroy the material, which then tests false.
		Object.DestroyImmediate(queue.gameObject);
		Assert.False((bool)material);
	}

	[Fact]
	public void TheQueueIsTheDrawCallsPlusTheOffsetAndFollowsItUnlessRunOnlyOnce()
	{
		TestData.ResetHost();
		UIWidget widget = AddWidget(3000);
		Material following = new Material();
		// Only this one is set to keep following. The other keeps the default, which applies once
		// and disables itself.
		AddRenderQueue(following, widget).runOnlyOnce = false;
		Material once = new Material();
		RenderQueue onlyOnce = AddRenderQueue(once, widget);

		Host.Frame();
		Assert.Equal(3005, following.renderQueue);
		Assert.Equal(3005, once.renderQueue);
		Assert.False(onlyOnce.enabled);

		widget.drawCall.dynamicMaterial.renderQueue = 3010;
		Host.Frame();
		Assert.Equal(3015, following.renderQueue);
		Assert.Equal(3005, once.renderQueue);
	}

	[Fact]
	public void ItStopsWhenTheDrawCallHasNoDynamicMaterial()
	{
		TestData.ResetHost();
		UIWidget widget = AddWidget(3000);
		RenderQueue queue = AddRenderQueue(new Material(), widget);
		queue.runOnlyOnce = false;
		Host.Frame();
		Assert.True(queue.enabled);

		// Taking the dynamic material away turns a following component off instead of leaving it
		// running.
		widget.drawCall.dynamicMaterial = null;
		Host.Frame();
		Assert.False(queue.enabled);
	}
}
