// Stand-in for the GoKit tween library: tweens of float properties, their configs and chains.
// A tween moves each named public property or field of its target in a straight line from the
// value it has when the tween starts (after the delay) to the end value, over the duration.
using System;
using System.Collections.Generic;
using System.Reflection;

public enum LoopType
{
	None,
	RestartFromBeginning,
	PingPong
}

public enum EaseType
{
	Linear
}

public class TweenConfig
{
	internal class FloatProp
	{
		public string name;
		public float value;
		public bool isRelative;
	}

	internal List<FloatProp> props = new List<FloatProp>();
	public float delay;
	internal Action<AbstractTween> onCompleteHandler;

	public TweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
	{
		FloatProp prop = new FloatProp();
		prop.name = propertyName;
		prop.value = endValue;
		prop.isRelative = isRelative;
		props.Add(prop);
		return this;
	}

	public TweenConfig setDelay(float seconds)
	{
		delay = seconds;
		return this;
	}

	public TweenConfig onComplete(Action<AbstractTween> onComplete)
	{
		onCompleteHandler = onComplete;
		return this;
	}
}

public abstract class AbstractTween
{
	// Moves the tween on by deltaTime; true once it has finished.
	public abstract bool update(float deltaTime);

	// Puts the tween at its end without waiting.
	protected abstract void jumpToEnd();

	public void play()
	{
		Go.addTween(this);
	}

	public void complete()
	{
		jumpToEnd();
		Go.removeTween(this);
	}
}

public class Tween : AbstractTween
{
	private class TweenProp
	{
		public string name;
		public float value;
		public bool isRelative;
		public PropertyInfo property;
		public FieldInfo field;
		public float start;
		public float end;
	}

	public object target;
	public float duration;
	public float delay;
	private List<TweenProp> _props = new List<TweenProp>();
	private Action<AbstractTween> _onComplete;
	private float _delayLeft;
	private float _elapsed;
	private bool _started;
	private bool _reversed;

	// The config is shared by many tweens, so what it holds is copied now.
	public Tween(object target, float duration, TweenConfig config)
	{
		this.target = target;
		this.duration = duration;
		delay = config.delay;
		_onComplete = config.onCompleteHandler;
		foreach (TweenConfig.FloatProp spec in config.props)
		{
			TweenProp prop = new TweenProp();
			prop.name = spec.name;
			prop.value = spec.value;
			prop.isRelative = spec.isRelative;
			prop.property = target.GetType().GetProperty(spec.name, BindingFlags.Public | BindingFlags.Instance);
			if (prop.property == null)
				prop.field = target.GetType().GetField(spec.name, BindingFlags.Public | BindingFlags.Instance);
			_props.Add(prop);
		}
		_delayLeft = delay;
	}

	internal bool hasProperty(string propertyName)
	{
		foreach (TweenProp prop in _props)
		{
			if (prop.name == propertyName)
				return true;
		}
		return false;
	}

	// Drops the properties that the other tween moves too.
	internal void removeProperties(Tween other)
	{
		_props.RemoveAll(delegate(TweenProp prop) { return other.hasProperty(prop.name); });
	}

	// Runs again from the start (or, reversed, from the end back to the start values).
	internal void restart(bool reversed)
	{
		_reversed = reversed;
		_elapsed = 0;
		_delayLeft = delay;
	}

	public override bool update(float deltaTime)
	{
		if (_delayLeft > 0)
		{
			_delayLeft -= deltaTime;
			return false;
		}
		if (!_started)
			start();
		_elapsed += deltaTime;
		float t = duration > 0 ? Math.Min(_elapsed / duration, 1) : 1;
		apply(_reversed ? 1 - t : t);
		if (t < 1)
			return false;
		if (_onComplete != null)
			_onComplete(this);
		return true;
	}

	protected override void jumpToEnd()
	{
		if (!_started)
			start();
		apply(1);
	}

	private void start()
	{
		_started = true;
		foreach (TweenProp prop in _props)
		{
			prop.start = getValue(prop);
			prop.end = prop.isRelative ? prop.start + prop.value : prop.value;
		}
	}

	private void apply(float t)
	{
		foreach (TweenProp prop in _props)
		{
			float value = prop.start + (prop.end - prop.start) * t;
			if (prop.property != null)
				prop.property.SetValue(target, value, null);
			else
				prop.field.SetValue(target, value);
		}
	}

	private float getValue(TweenProp prop)
	{
		if (prop.property != null)
			return (float)prop.property.GetValue(target, null);
		return (float)prop.field.GetValue(target);
	}
}

// Tweens run one after another; with iterations -1 the chain loops for ever, and PingPong plays
// every other pass backwards.
public class TweenChain : AbstractTween
{
	private List<Tween> _tweens = new List<Tween>();
	private int _iterations = 1;
	private LoopType _loopType = LoopType.None;
	private int _iterationsDone;
	private int _index;
	private bool _reversed;

	public TweenChain append(Tween tween)
	{
		_tweens.Add(tween);
		return this;
	}

	public TweenChain setIterations(int iterations, LoopType loopType)
	{
		_iterations = iterations;
		_loopType = loopType;
		return this;
	}

	public override bool update(float deltaTime)
	{
		if (_tweens.Count == 0 || !_tweens[_index].update(deltaTime))
			return false;
		_index += _reversed ? -1 : 1;
		if (_index < 0 || _index >= _tweens.Count)
		{
			_iterationsDone++;
			if (_iterations >= 0 && _iterationsDone >= _iterations)
				return true;
			if (_loopType == LoopType.PingPong)
				_reversed = !_reversed;
			_index = _reversed ? _tweens.Count - 1 : 0;
		}
		_tweens[_index].restart(_reversed);
		return false;
	}

	protected override void jumpToEnd()
	{
		foreach (Tween tween in _tweens)
		{
			tween.complete();
		}
	}
}
