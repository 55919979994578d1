// Jobs of the start scene (PLAN 1-9), through the example host and the stand-in server.
using System.IO;
using Xunit;

/// <summary>
/// Facts in this collection don't run in parallel with each other, since they share one server.
/// Each Game runs the example with its own user folder, and Do runs commands in order and returns
/// what the show commands print.
/// </summary>
[Collection("server")]
public class StartSceneTests
{
	[Fact]
	public void OpensWithRemoteConfigApplied()
	{
		string userData = Game.NewFolder();
		// Config values are written as JSON fragments: the model name is quoted and the port is a
		// bare number.
		using var game = new Game(userData, config: Game.Config(userData, ("unit_1_model", "\"Mortar\""), ("tcp_port", "29999")));
		string shown = game.Do("show");
		Assert.Contains("[Analytics] game_start", game.Output);
		Assert.Contains("Unit1Model: Mortar", shown);
		// The 6 m/s comes from the written config; without a config the default of 5 stays, as the
		// next fact checks.
		Assert.Contains("Unit0Parameters: Speed: <color=#4cff4c>6 m/s</color>", shown);
		Assert.Contains("screen 1280x720 windowed; network 127.0.0.1 tcp 29999", shown);
	}

	[Fact]
	public void WithoutRemoteConfigTheDefaultsStay()
	{
		using var game = new Game(config: "/nonexistent/remote-config.json");
		string shown = game.Do("show");
		Assert.Contains("Unit0Parameters: Speed: <color=#4cff4c>5 m/s</color>", shown);
		Assert.Contains("Unit0Model: Unit 0", shown);
	}

	[Fact]
	public void TypingANameFadesTheHintsAndEnablesTheCharacters()
	{
		using var game = new Game();
		// Before any name is typed, the character buttons refuse clicks.
		Assert.Contains("Character0Button does not take clicks now", game.Do("click Character0Button"));
		// The one-second wait lets the hint fade finish before the alpha is checked.
		string shown = game.Do("type NameInput Alice", "wait 1", "show");
		Assert.Contains("SelectHint (alpha 0.00)", shown);
		Assert.Contains("  Character0Label: Choose", shown);
		string clicked = game.Do("click Character0Button", "show");
		Assert.DoesNotContain("does not take clicks now", clicked);
		Assert.Contains("ConnectingLabel(Clone): Connecting...", clicked);
	}

	[Fact]
	public void EmptyNameBringsTheHintsBackAndBlocksTheCharacters()
	{
		using var game = new Game();
		// "type NameInput" with no text empties the field, which brings the hints back.
		string shown = game.Do("type NameInput Alice", "wait 1", "type NameInput", "wait 1", "show", "click Character0Button");
		Assert.Contains("  SelectHint: Enter your name", shown);
		Assert.Contains("Character0Label (alpha 0.00)", shown);
		Assert.Contains("Character0Button does not take clicks now", shown);
	}

	[Fact]
	public void PickingACharacterFadesLooksUpTheIpConnectsAndLoadsTheGame()
	{
		using var game = new Game();
		string picked = game.Do("type NameInput Alice", "wait 1", "click Character1Button", "show");
		Assert.Contains("ConnectingLabel(Clone): Connecting...", picked);
		// The fade screen starts at alpha 0 and rises from there.
		Assert.Contains("FadeScreen(Clone) [image]: alpha 0.00", picked);
		// 2.5 s covers the IP lookup, the connection and the game scene's load.
		string played = game.Do("wait 2.5", "show");
		// Multiline mode matches a line that is exactly the address. The optional carriage return
		// allows either line ending.
		Assert.Matches(@"(?m)^127\.0\.0\.1\r?$", game.Output);   // the IP page's reply
		Assert.Contains("OnConnection, success: True", game.Output);
		Assert.Contains("[Analytics] select_model type=1", game.Output);
		Assert.Contains("MyName: Alice", played);
		Assert.DoesNotContain("SelectHint", played);
	}

	[Fact]
	public void NoServerGivesTheRetryPromptAndRetryReloadsTheStartScene()
	{
		string userData = Game.NewFolder();
		using var game = new Game(userData, config: Game.Config(userData, ("tcp_port", "29999")));
		// Nothing listens on 29999, so the refusal arrives within half a second.
		string failed = game.Do("type NameInput Bob", "wait 1", "click Character0Button", "wait 0.5", "show");
		Assert.Contains("RetryScreenReason: Unable to connect to 127.0.0.1:29999", failed);
		string reloaded = game.Do("click RetryScreenButton", "wait 1", "show");
		Assert.Contains("[Analytics] game_start", reloaded);
		// The name field is empty again after the reload. Carriage returns are removed so the
		// check holds with either line ending.
		Assert.Contains("NameInput [input]: \n", reloaded.Replace("\r", ""));
		Assert.DoesNotContain("RetryScreenReason", reloaded);
		// the prompt comes again on the reloaded scene
		Assert.Contains("RetryScreenReason: Unable to connect", game.Do("type NameInput Bob", "wait 1", "click Character0Button", "wait 0.5", "show"));
	}

	[Fact]
	public void IpLookUpFailuresGiveTheirReasonsAfterTheWait()
	{
		string missing = Game.NewFolder(), notIp = Game.NewFolder();
		// One lookup points at a page that doesn't exist. The other points at a page whose reply
		// is JSON rather than an address.
		using var noPage = new Game(missing, config: Game.Config(missing, ("ip_request", "\"http://127.0.0.1:" + Game.HttpPort + "/nothing\"")));
		using var badReply = new Game(notIp, config: Game.Config(notIp, ("ip_request", "\"http://127.0.0.1:" + Game.HttpPort + "/content/remote-config.json\"")));
		noPage.Do("type NameInput Bob", "wait 1", "click Character0Button");
		badReply.Do("type NameInput Bob", "wait 1", "click Character0Button");
		// The missing page gives its reason only after the 11 s wait, while the bad reply gives
		// its reason after 1.2 s.
		Assert.Contains("RetryScreenReason: Couldn't get server ip-adress", noPage.Do("wait 11", "show"));
		Assert.Contains("RetryScreenReason: The server does not answer", badReply.Do("wait 1.2", "show"));
	}

	[Fact]
	public void HttpPortToggleIsSavedAndUsedToConnect()
	{
		string userData = Game.NewFolder();
		string config = Game.Config(userData, ("bluebox_port", "29998"));
		// The using block disposes the first game before the second opens the same folder, so the
		// saved toggle is read back.
		using (var game = new Game(userData, config: config))
			Assert.Contains("RetryScreenReason: Unable to connect to 127.0.0.1:29998", game.Do("toggle HttpToggle on", "type NameInput Bob", "wait 1", "click Character0Button", "wait 0.5", "show"));
		using var again = new Game(userData, config: config);
		Assert.Contains("http 29998 (BlueBox)", again.Do("show"));
	}

	[Fact]
	public void VolumeSliderIsSavedWithIconAndListenerVolume()
	{
		string userData = Game.NewFolder();
		// The first game is closed before the second starts, so the saved volume is read from the
		// folder.
		using (var game = new Game(userData))
			game.Do("slide VolumeSlider 0");
		using var again = new Game(userData);
		string shown = again.Do("show");
		Assert.Contains("VolumeValue: 0", shown);
		Assert.Contains("VolumeIcon [image]: alpha 1.00, sprite volume_off", shown);
		Assert.Contains("listener volume 0.00", shown);
	}

	[Fact]
	public void MusicSwitchIsSaved()
	{
		string userData = Game.NewFolder();
		using (var game = new Game(userData))
			Assert.Contains("sprite music_off", game.Do("show", "click MusicButton"));
		using var again = new Game(userData);
		string shown = again.Do("show");
		Assert.Contains("MusicButton [image]: alpha 1.00, sprite music_on", shown);
		Assert.Matches(@"playing \[[^\]]*BackgroundMusic", shown);
	}

	[Fact]
	public void ExitFadesAndQuits()
	{
		using var game = new Game();
		// A fade screen with alpha from 0.1 up to 0.99 after 0.3 s shows the fade has begun but
		// not finished.
		Assert.Matches(@"FadeScreen\(Clone\) \[image\]: alpha 0\.[1-9]", game.Do("click ExitButton", "wait 0.3", "show"));
		// After 2 s the game has quit, so no screen line is printed.
		Assert.DoesNotContain("screen 1280x720", game.Do("wait 2", "show"));
	}

	[Fact]
	public void ButtonsPlayPressThenDelayedReleaseSounds()
	{
		using var game = new Game();
		string pressed = game.Do("click MusicButton", "show");
		// The press sound plays at once, alongside the music the click turned on.
		Assert.Matches(@"playing \[ClickDown, BackgroundMusic\]", pressed);
		// The release sound follows within five waits of 0.03 s, about 0.15 s in all.
		Assert.Contains("ClickUp", game.Do("wait 0.03", "show", "wait 0.03", "show", "wait 0.03", "show", "wait 0.03", "show", "wait 0.03", "show"));
	}
}
