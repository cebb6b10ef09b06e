// Stand-in for the GoKit tween library: Go keeps the live tweens and moves them on every frame from
// the Update of a hidden component that it adds to a GameObject of its own on first use.
using System.Collections.Generic;
using UnityEngine;

public enum DuplicatePropertyRuleType
{
	None,
	RemoveRunningProperty
}

public class Go : MonoBehaviour
{
	public static EaseType defaultEaseType = EaseType.Linear;
	public static DuplicatePropertyRuleType duplicatePropertyRule = DuplicatePropertyRuleType.None;

	private static Go _instance;
	private static List<AbstractTween> _tweens = new List<AbstractTween>();

	public static Tween to(object target, float duration, TweenConfig config)
	{
		Tween tween = new Tween(target, duration, config);
		addTween(tween);
		return tween;
	}

	// With RemoveRunningProperty, a new tween on a property that a running tween of the same
	// target already moves takes it over.
	public static void addTween(AbstractTween tween)
	{
		if (_instance == null || !_instance.enabled)
		{
			_instance = new GameObject("GoKit").AddComponent<Go>();
			_tweens.Clear();
		}
		if (_tweens.Contains(tween))
			return;
		Tween added = tween as Tween;
		if (added != null && duplicatePropertyRule == DuplicatePropertyRuleType.RemoveRunningProperty)
		{
			foreach (AbstractTween running in _tweens)
			{
				Tween other = running as Tween;
				if (other == null || other.target != added.target)
					continue;
				other.removeProperties(added);
			}
		}
		_tweens.Add(tween);
	}

	public static bool removeTween(AbstractTween tween)
	{
		return _tweens.Remove(tween);
	}

	void Update()
	{
		foreach (AbstractTween tween in _tweens.ToArray())
		{
			if (_tweens.Contains(tween) && tween.update(Time.deltaTime))
				_tweens.Remove(tween);
		}
	}
}
