// Stand-in for the Futile renderer: the base of the display tree. Nothing is drawn; a node keeps
// its place, scale, rotation, alpha and visibility, knows its container and stage, and maps points
// between its own space and the stage's (points from the screen centre, y up).
using System;
using UnityEngine;

public class FNode
{
	protected float _x;
	protected float _y;
	protected float _scaleX = 1;
	protected float _scaleY = 1;
	protected float _rotation;
	protected float _alpha = 1;
	protected bool _isVisible = true;
	protected float _sortZ;
	protected FContainer _container;
	protected FStage _stage;

	public float x
	{
		get { return _x; }
		set { _x = value; }
	}

	public float y
	{
		get { return _y; }
		set { _y = value; }
	}

	public float scaleX
	{
		get { return _scaleX; }
		set { _scaleX = value; }
	}

	public float scaleY
	{
		get { return _scaleY; }
		set { _scaleY = value; }
	}

	public float scale
	{
		get { return _scaleX; }
		set { _scaleX = _scaleY = value; }
	}

	// Degrees, clockwise.
	public float rotation
	{
		get { return _rotation; }
		set { _rotation = value; }
	}

	public float alpha
	{
		get { return _alpha; }
		set { _alpha = value; }
	}

	public bool isVisible
	{
		get { return _isVisible; }
		set { _isVisible = value; }
	}

	public float sortZ
	{
		get { return _sortZ; }
		set { _sortZ = value; }
	}

	public FContainer container
	{
		get { return _container; }
	}

	public FStage stage
	{
		get { return _stage; }
		internal set { _stage = value; }
	}

	public void SetPosition(float newX, float newY)
	{
		_x = newX;
		_y = newY;
	}

	public void SetPosition(Vector2 pos)
	{
		_x = pos.x;
		_y = pos.y;
	}

	public Vector2 GetPosition()
	{
		return new Vector2(_x, _y);
	}

	public void RemoveFromContainer()
	{
		if (_container != null)
			_container.RemoveChild(this);
	}

	public void MoveToTop()
	{
		if (_container != null)
			_container.AddChild(this);
	}

	public virtual void HandleAddedToStage()
	{
	}

	public virtual void HandleRemovedFromStage()
	{
	}

	internal void HandleAddedToContainer(FContainer newContainer)
	{
		_container = newContainer;
		if (newContainer.stage != null)
		{
			_stage = newContainer.stage;
			HandleAddedToStage();
		}
	}

	internal void HandleRemovedFromContainer()
	{
		if (_stage != null)
		{
			HandleRemovedFromStage();
			_stage = null;
		}
		_container = null;
	}

	public Vector2 LocalToGlobal(Vector2 localPoint)
	{
		Vector2 p = localPoint;
		for (FNode n = this; n != null; n = n._container)
		{
			p = n.ToParent(p);
		}
		return p;
	}

	public Vector2 GlobalToLocal(Vector2 globalPoint)
	{
		if (_container == null)
			return FromParent(globalPoint);
		return FromParent(_container.GlobalToLocal(globalPoint));
	}

	// Scale, then rotate, then move: a point in this node's space seen from its container.
	private Vector2 ToParent(Vector2 p)
	{
		float sx = p.x * _scaleX;
		float sy = p.y * _scaleY;
		double r = -_rotation * Math.PI / 180.0;
		float c = (float)Math.Cos(r);
		float s = (float)Math.Sin(r);
		return new Vector2(_x + sx * c - sy * s, _y + sx * s + sy * c);
	}

	private Vector2 FromParent(Vector2 p)
	{
		float dx = p.x - _x;
		float dy = p.y - _y;
		double r = _rotation * Math.PI / 180.0;
		float c = (float)Math.Cos(r);
		float s = (float)Math.Sin(r);
		return new Vector2((dx * c - dy * s) / _scaleX, (dx * s + dy * c) / _scaleY);
	}
}
