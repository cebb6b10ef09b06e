using System.IO;
using UnityEngine;
using Xunit;

public class GameRoomTests
{
	[Fact]
	public void Explore()
	{
		Harness.NewGame();
		Harness.Run("key Return");
		string log = Harness.Dump();
		Harness.Run("wait 1");
		log += Harness.Dump();
		Harness.Run("wait 3");
		log += Harness.Dump();
		File.WriteAllText("/tmp/g_explore.txt", log);
	}
}
