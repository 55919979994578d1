// The project's test scenes (PLAN 26-27), each run by the example host as `Example SCENE`.
using System;
using System.Diagnostics;
using Xunit;

/// <summary>
/// Runs the project's test scenes through the Game host, sends them input commands and checks the
/// text they print. The Fact first drives TestConnection, then starts a server process on port 9933
/// for NetworkControllerNext and always kills it afterwards. The Theory runs one scene per data row
/// and requires the expected pieces to appear in the given order. The "server" collection keeps
/// these tests from running in parallel with other tests in that collection.
/// </summary>
[Collection("server")]
public class TestScenesTests
{
	[Fact]
	public void ConnectionScenesConnectLogInAndLogEvents()
	{
		using (var game = new Game(scene: "TestConnection"))
		{
			// Each expected line only has to occur somewhere in the returned log as a substring,
			// in any order, so a prefix such as "Update user [User: test user" is enough.
			string log = game.Do("click ConnectButton", "wait 2");
			foreach (string line in new[] { "Connect: True", "OnLogin, user: test user", "Update user [User: test user", "Update aoi", "Server lag: " })
				Assert.Contains(line, log);
		}
		// NetworkControllerNext connects to port 9933, fixed in its code: a server of its own there (one already there answers as well).
		Process server = Game.StartServer(9933, Game.FreePort());
		try
		{
			// The using declaration disposes the scene when the try block ends, which is before
			// the finally stops the server.
			using var next = new Game(scene: "NetworkControllerNext");
			string log = next.Do("click ConnectButton", "wait 1.5");
			foreach (string line in new[] { "Click connect", "Connect to server: True", "Connection mode is: socket", "Login success", "Join to the room Arena", "User data updates: test", "Proximity list update" })
				Assert.Contains(line, log);
		}
		finally
		{
			// Kill(true) ends the whole process tree, and it runs even when an assertion above
			// fails. WaitForExit then keeps the test from returning while the server is still
			// running.
			if (!server.HasExited) server.Kill(true);
			server.WaitForExit();
		}
	}

	// Input lines ('|' between them), then what the scene prints, in that order; "[watch]" lines come from the host's Watch.
	[Theory]
	[InlineData("TestEffectsScene", "fire 640 360|wait 0.1", "particles Explosion01_particles0 playing Explosion01_particles1 playing")]
	[InlineData("TestEffectsScene:LoopParticles", "fire 640 360|wait 2.3", "particles Explosion01_particles0 playing Explosion01_particles1 playing", "> wait 2.3",
		"[watch] particles Explosion01_particles0 stopped Explosion01_particles1 stopped")]
	[InlineData("TestEffectsScene:Entity", "fire 640 360|wait 0.1|fire 640 360|wait 0.1", "> fire", "[watch] entities (", "> fire", ") (")]
	[InlineData("TestEffectsScene:EntityFlash", "fire 640 360|wait 0.4", "> fire", "[watch] flashes scale 0", "[watch] flashes \n")]
	[InlineData("TestModelTester", "fire 640 360|wait 1|press Z|wait 0.6|key D 0.1|press Z",
		"attack on yaw 0", "attack on yaw 1.2", "attack on yaw -1.2", "attack off yaw 0", "start disolving for objects 1", "dissolve on material monster_dissolve level 0.1",
		"speed x 1 z 0 lean x 0 z -0.3", "dissolve off material monster level 0")]
	[InlineData("TestSetup", "wait 0.2", "copies at (0, 0, 0) (1, 0, 0) (2, 0, 0) (3, 0, 0) (4, 0, 0)\n")]
	[InlineData("UnitAnimatorSystem", "wait 2.5", "copies at (0, 0.5, 0) (1, 0.5, 0) (2, 0.5, 0) (3, 0.5, 0) (4, 0.5, 0)", "copies at (0, -0.5, 0) (1, -0.5, 0) (2, -0.5, 0) (3, -0.5, 0) (4, -0.5, 0)")]
	[InlineData("TestGlow", "wait 0.2", "rendered box/tower at (0, 0, 0) extents (1, 1.5, 1), box/tower_glow at (0, 3, 0) extents (1.3, 0.2, 1.3) (child)\n")]
	[InlineData("TestMeshes", "wait 0.2", "rendered box/enemy at (-3, 0.5, 5) extents (0.5, 1, 0.5)\n")]
	[InlineData("TestData", "wait 0.1|toggle TestDataActive off|wait 0.3", "0 0.70710677 0 0.70710677\n> toggle TestDataActive off\n> wait 0.3\n> #mark")]
	public void TestSceneRunsAsItsCodeSays(string scene, string input, params string[] expected)
	{
		using var game = new Game(scene: scene);
		// Splitting on '|' turns "fire 640 360|wait 0.1" into two commands, "fire 640 360" and
		// "wait 0.1".
		game.Do(input.Split('|'));
		// Removing '\r' lets expected strings containing "\n" match output that uses Windows line
		// endings.
		string output = game.Output.Replace("\r", "");
		Assert.DoesNotContain("Exception", output);
		int at = 0;
		foreach (string e in expected)
		{
			// The search starts after the previous match. In the Entity row, after "> fire" is
			// found at position p, the search resumes at p+6, so the second "> fire" must be a
			// later occurrence.
			int found = output.IndexOf(e, at, StringComparison.Ordinal);
			Assert.True(found >= 0, "missing (in this order) \"" + e + "\" in:\n" + output);
			at = found + e.Length;
		}
	}
}
