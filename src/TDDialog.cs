using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A message with a row of buttons, shown through TDDialogQueue. buttons is a comma-separated list
/// of labels, or null for none. Choosing a button sets buttonIdx (0-based), fires SignalSelection
/// and takes the dialog off the queue; back closes it only when shouldPop is set.
/// </summary>
public class TDDialog : FContainer
{
	public event Action<TDDialog> SignalSelection;

	public bool shouldPop;
	public int buttonIdx = -1;
	public object data;
	public FLabel _msgLbl;

	private FSprite _bg;
	private List<TDButton> _buttons = new List<TDButton>();
	private int _selIdx;

	public TDDialog(string message, string buttons, bool shouldPop = true)
	{
		this.shouldPop = shouldPop;

		_bg = new FSprite("dialog_bg");
		AddChild(_bg);

		_msgLbl = new FLabel("TDGameFont", message);
		_msgLbl.y = 20;
		AddChild(_msgLbl);

		if (buttons != null) {
			string[] labels = buttons.Split(',');
			for (int i = 0; i < labels.Length; i++) {
				TDButton btn = new TDButton("dialog_button");
				btn.AddLabel("TDGameFont", labels[i], Color.white);
				// The row is centred, buttons 8 apart.
				btn.x = (i - (labels.Length - 1) / 2f) * (btn.width + 8);
				btn.y = -70;
				btn.SignalRelease += HandleButton;
				AddChild(btn);
				_buttons.Add(btn);
			}
		}
		ShowSelection();
	}

	public TDButton ButtonWithIndex(int index)
	{
		return _buttons[index];
	}

	private void ShowSelection()
	{
		for (int i = 0; i < _buttons.Count; i++) {
			_buttons[i].sprite.alpha = (i == _selIdx) ? 1f : 0.5f;
		}
	}

	private void HandleButton(TDButton button)
	{
		Choose(_buttons.IndexOf(button));
	}

	private void Choose(int index)
	{
		buttonIdx = index;
		if (SignalSelection != null) {
			SignalSelection(this);
		}
		TDDialogQueue.removeDialog(this);
	}

	/// <summary>
	/// Called by the queue each frame while this dialog is the one shown: left and right move
	/// between the buttons, select chooses, back closes.
	/// </summary>
	public void HandleInput()
	{
		if (NBUtils.selectSelected(true)) {
			if (_buttons.Count > 0) {
				Choose(_selIdx);
			}
		} else if (NBUtils.backSelected(true)) {
			if (shouldPop) {
				TDDialogQueue.removeDialog(this);
			}
		} else if (NBUtils.rightSelected(true)) {
			if (_selIdx < _buttons.Count - 1) {
				_selIdx++;
				ShowSelection();
			}
		} else if (NBUtils.leftSelected(true)) {
			if (_selIdx > 0) {
				_selIdx--;
				ShowSelection();
			}
		}
	}
}
