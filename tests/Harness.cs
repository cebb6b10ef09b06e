using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts a game as the example does, on a save of its own, and drives it with the example's
/// commands. The game keeps its state in statics, so each start runs their initializers again.
/// </summary>
public static class Harness
{
	public static readonly string prefsFile = Path.Combine(Path.GetTempPath(), "tdtests-" + Environment.ProcessId + ".txt");

	static Harness()
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefsFile);
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://localhost:1/");
	}

	/// <summary>
	/// A new save, prefs set by seed before the game starts, then the start.
	/// </summary>
	public static void NewGame(Action seed = null)
	{
		File.Delete(prefsFile);
		Restart(seed);
	}

	/// <summary>
	/// The program starts again on the save it left.
	/// </summary>
	public static void Restart(Action seed = null)
	{
		Host.Reset();
		foreach (Type t in typeof(TDGame).Assembly.GetTypes()) {
			if (!t.ContainsGenericParameters && t != typeof(TDGame)) {
				Rerun(t);
			}
		}
		Rerun(typeof(TDGame));
		if (seed != null) {
			seed();
			PlayerPrefs.Save();
		}
		Program.Start();
	}

	static void Rerun(Type t)
	{
		foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly)) {
			if (!f.IsLiteral && !f.IsInitOnly) {
				f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
			}
		}
		if (t.TypeInitializer == null) {
			return;
		}
		System.Reflection.Emit.DynamicMethod dm = new System.Reflection.Emit.DynamicMethod("cctor", null, Type.EmptyTypes, typeof(Harness).Module, true);
		System.Reflection.Emit.ILGenerator il = dm.GetILGenerator();
		il.Emit(System.Reflection.Emit.OpCodes.Call, t.TypeInitializer);
		il.Emit(System.Reflection.Emit.OpCodes.Ret);
		((Action)dm.CreateDelegate(typeof(Action)))();
	}

	public static string Run(string command)
	{
		return Program.Run(command);
	}

	public static string Dump()
	{
		return Program.Run("dump");
	}

	/// <summary>
	/// Steps frames until the condition holds, giving the server time to answer.
	/// </summary>
	public static void WaitFor(Func<bool> condition, float seconds = 10)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (!condition()) {
			Assert.True(DateTime.Now < end, "timed out");
			Host.Step();
			Thread.Sleep(5);
		}
	}

	/// <summary>
	/// The first node under the container, at any depth, that matches.
	/// </summary>
	public static FNode Find(FContainer container, Predicate<FNode> match)
	{
		for (int i = 0; i < container.GetChildCount(); i++) {
			FNode n = container.GetChildAt(i);
			FNode found = match(n) ? n : (n is FContainer ? Find((FContainer)n, match) : null);
			if (found != null) {
				return found;
			}
		}
		return null;
	}

	public static string DialogText()
	{
		TDDialog dlg = TDDialogQueue.currentDialog();
		return dlg == null ? null : dlg._msgLbl.text;
	}
}
