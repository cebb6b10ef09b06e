using UnityEngine;

/// <summary>
/// Dialog that asks for the player's crew (Guild) name. Its page calls Update every frame, which
/// takes the typed letters and digits; OK stores the name in PlayerPrefs "TDEventCrew".
/// </summary>
public class TDEventRegister : TDDialog
{
	private string _crew;
	
	public TDEventRegister () : base("Name your Guild:\n#", "OK,Cancel", false)
	{
		_crew = PlayerPrefs.GetString("TDEventCrew");
		_msgLbl.text = "Name your Guild:\n#" + _crew;
		SignalSelection += HandleSelection;
	}
	
	public void Update ()
	{
		// Only the dialog on show takes typing.
		if (TDDialogQueue.currentDialog() != this) {
			return;
		}
		
		foreach (char c in Input.inputString) {
			if (c == '\b') {
				if (_crew.Length > 0) {
					_crew = _crew.Substring(0, _crew.Length - 1);
				}
			} else if (char.IsLetterOrDigit(c) && _crew.Length < 16) {
				_crew += c;
			}
		}
		_msgLbl.text = "Name your Guild:\n#" + _crew;
	}
	
	private void HandleSelection (TDDialog dlg)
	{
		if (buttonIdx == 0 && _crew.Length > 0) {
			PlayerPrefs.SetString("TDEventCrew", _crew);
			PlayerPrefs.Save();
		}
	}
}
