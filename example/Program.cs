// The host's part: what the engine would do to start the game. It puts Futile and TDGame on one
// GameObject, steps frames at 60 a second and takes commands from stdin, one a line:
//   wait SECONDS | key KEYCODE (pressed for one frame, then a frame with none) | type TEXT
//   tap X Y | swipe X1 Y1 X2 Y2 (points from the screen's centre) | focus 0|1 | dump
// The end of the input quits, as Application.Quit does: the save is written and the program ends.
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;

public static class Program
{
	// Frames run in real time when the program is started, so the server's answers arrive as they
	// would; tests step them at once.
	static bool _realTime;

	public static void Main(string[] args)
	{
		_realTime = true;
		Start();
		string line;
		while ((line = Console.ReadLine()) != null) {
			Console.Write(Run(line));
		}
		Application.Quit();
	}

	public static void Start()
	{
		GameObject go = new GameObject("Futile");
		go.AddComponent(typeof(Futile));
		go.AddComponent(typeof(TDGame));
		Host.Step();
	}

	/// <summary>
	/// Runs one command and returns what it prints.
	/// </summary>
	public static string Run(string line)
	{
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) {
			return string.Empty;
		}
		switch (words[0]) {
			case "wait":
				for (int i = (int)(Number(words[1]) * 60); i > 0; i--) {
					Host.Step();
					if (_realTime) {
						Thread.Sleep(1000 / 60);
					}
				}
				break;
			case "key":
				Host.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
				Host.Step();
				Host.Step();
				break;
			case "type":
				Host.TypeText(line.Trim().Substring(4).TrimStart());
				Host.Step();
				break;
			case "tap":
				Touch(new Vector2(Number(words[1]), Number(words[2])), new Vector2(Number(words[1]), Number(words[2])));
				break;
			case "swipe":
				Touch(new Vector2(Number(words[1]), Number(words[2])), new Vector2(Number(words[3]), Number(words[4])));
				break;
			case "focus":
				Host.SetFocus(words[1] == "1");
				Host.Step();
				break;
			case "dump":
				return Dump();
			default:
				return "unknown command: " + words[0] + "\n";
		}
		return string.Empty;
	}

	static float Number(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	static void Touch(Vector2 from, Vector2 to)
	{
		Futile.touchManager.SendTouch(from, TouchPhase.Began);
		Host.Step();
		if (from != to) {
			Futile.touchManager.SendTouch(to, TouchPhase.Moved);
			Host.Step();
		}
		Futile.touchManager.SendTouch(to, TouchPhase.Ended);
		Host.Step();
	}

	static string Dump()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("page: " + TDGame.instance._currentPageType + "\n");
		TDDialog dlg = TDDialogQueue.currentDialog();
		sb.Append("dialog: " + (dlg == null ? "none" : dlg._msgLbl.text.Replace("\n", " ")) + "\n");
		for (int i = 0; i < Futile.GetStageCount(); i++) {
			FStage stage = Futile.GetStageAt(i);
			sb.Append("stage " + stage.name + ":\n");
			DumpNode(sb, stage, 1);
		}
		sb.Append("end\n");
		return sb.ToString();
	}

	static void DumpNode(StringBuilder sb, FContainer container, int depth)
	{
		for (int i = 0; i < container.GetChildCount(); i++) {
			FNode node = container.GetChildAt(i);
			if (!node.isVisible || node.alpha <= 0) {
				continue;
			}
			Vector2 pos = node.LocalToGlobal(new Vector2(0, 0));
			string what = node.GetType().Name;
			if (node is FLabel) {
				what += " \"" + ((FLabel)node).text.Replace("\n", " ") + "\"";
			}
			else if (node is FSprite) {
				what += " " + ((FSprite)node).element.name;
			}
			sb.Append(new string(' ', depth * 2) + what + " @ " + Math.Round(pos.x) + "," + Math.Round(pos.y) + "\n");
			if (node is FContainer) {
				DumpNode(sb, (FContainer)node, depth + 1);
			}
		}
	}
}
