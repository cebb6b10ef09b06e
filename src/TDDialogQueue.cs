using System.Collections.Generic;

/// <summary>
/// Shows dialogs one at a time, in the order they were added. While one is up it takes the keys in
/// its update, which runs before the pages', and every touch that the dialog's own buttons don't.
/// </summary>
public class TDDialogQueue : FContainer, FSingleTouchableInterface
{
	public static TDDialogQueue instance = new TDDialogQueue();

	private List<TDDialog> _dialogs = new List<TDDialog>();

	public static void addDialog(TDDialog dlg)
	{
		instance._dialogs.Add(dlg);
		if (instance._dialogs.Count == 1) {
			instance.Show(dlg);
		}
	}

	/// <summary>
	/// Takes a dialog off the queue, shown or waiting; the next one shows if it was the shown one.
	/// </summary>
	public static void removeDialog(TDDialog dlg)
	{
		int idx = instance._dialogs.IndexOf(dlg);
		if (idx < 0) {
			return;
		}
		instance._dialogs.RemoveAt(idx);
		if (idx == 0) {
			dlg.RemoveFromContainer();
			if (instance._dialogs.Count > 0) {
				instance.Show(instance._dialogs[0]);
			} else {
				Futile.touchManager.RemoveSingleTouchTarget(instance);
			}
		}
	}

	public static TDDialog currentDialog()
	{
		return instance._dialogs.Count > 0 ? instance._dialogs[0] : null;
	}

	// The queue becomes the newest touch target before the dialog's buttons are, so they still
	// get their touches and everything under the dialog gets none.
	private void Show(TDDialog dlg)
	{
		Futile.touchManager.RemoveSingleTouchTarget(this);
		Futile.touchManager.AddSingleTouchTarget(this);
		AddChild(dlg);
	}

	private void HandleUpdate()
	{
		TDDialog dlg = currentDialog();
		if (dlg != null) {
			dlg.HandleInput();
		}
	}

	public bool HandleSingleTouchBegan(FTouch touch)
	{
		return currentDialog() != null;
	}

	public void HandleSingleTouchMoved(FTouch touch)
	{
	}

	public void HandleSingleTouchEnded(FTouch touch)
	{
	}

	public void HandleSingleTouchCanceled(FTouch touch)
	{
	}

	public override void HandleAddedToStage()
	{
		Futile.instance.SignalUpdate += HandleUpdate;
		base.HandleAddedToStage();
	}

	public override void HandleRemovedFromStage()
	{
		Futile.instance.SignalUpdate -= HandleUpdate;
		base.HandleRemovedFromStage();
	}
}
