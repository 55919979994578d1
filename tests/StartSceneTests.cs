// Jobs of the start scene (PLAN 1-9), through the example host.
using System.IO;
using Xunit;

public class StartSceneTests
{
	[Fact]
	public void OpensWithRemoteConfigApplied()
	{
		string userData = Path.Combine(Path.GetTempPath(), "twoworlds-test-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(userData);
		using var game = new Game(userData, config: Game.Config(userData, ("unit_1_model", "\"Mortar\""), ("tcp_port", "29999")));
		string shown = game.Do("show");
		Assert.Contains("[Analytics] game_start", game.Output);
		Assert.Contains("Unit1Model: Mortar", shown);
		Assert.Contains("Unit0Parameters: Speed: <color=#4cff4c>6 m/s</color>", shown);
		Assert.Contains("screen 1280x720 windowed; network 127.0.0.1 tcp 29999", shown);
	}
}
