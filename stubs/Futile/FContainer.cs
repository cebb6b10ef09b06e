// Stand-in for the Futile renderer: containers and stages. Children are kept in add order (the
// last one drawn on top); a child joins or leaves the stage with its container, all the way down.
using System.Collections.Generic;

public class FContainer : FNode
{
	protected List<FNode> _childNodes = new List<FNode>();

	public void AddChild(FNode node)
	{
		AddChildAtIndex(node, _childNodes.Count);
	}

	// A node already in this container only moves; one from elsewhere leaves its old container first.
	public void AddChildAtIndex(FNode node, int newIndex)
	{
		if (node.container == this)
		{
			_childNodes.Remove(node);
			_childNodes.Insert(newIndex > _childNodes.Count ? _childNodes.Count : newIndex, node);
			return;
		}
		node.RemoveFromContainer();
		_childNodes.Insert(newIndex > _childNodes.Count ? _childNodes.Count : newIndex, node);
		node.HandleAddedToContainer(this);
	}

	public void RemoveChild(FNode node)
	{
		if (node.container != this)
			return;
		_childNodes.Remove(node);
		node.HandleRemovedFromContainer();
	}

	public void RemoveAllChildren()
	{
		foreach (FNode node in _childNodes.ToArray())
		{
			RemoveChild(node);
		}
	}

	public int GetChildCount()
	{
		return _childNodes.Count;
	}

	public FNode GetChildAt(int index)
	{
		return _childNodes[index];
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		foreach (FNode node in _childNodes.ToArray())
		{
			if (node.container == this && node.stage == null)
			{
				node.stage = _stage;
				node.HandleAddedToStage();
			}
		}
	}

	public override void HandleRemovedFromStage()
	{
		foreach (FNode node in _childNodes.ToArray())
		{
			if (node.container == this && node.stage != null)
			{
				node.HandleRemovedFromStage();
				node.stage = null;
			}
		}
		base.HandleRemovedFromStage();
	}
}

// A stage is its own stage from the start, so whatever is added to it is on stage.
public class FStage : FContainer
{
	public string name;

	public FStage(string name)
	{
		this.name = name;
		_stage = this;
	}
}
