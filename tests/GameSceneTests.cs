// Jobs of the game scene (PLAN 10-25), played through the example host against the stand-in server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>
/// xUnit runs the tests of the "server" collection one after another and passes the ServerFixture
/// they share to the constructor. ServerLog depends on this, because with no other test running,
/// the server output after serverFrom belongs to this test.
/// </summary>
[Collection("server")]
public class GameSceneTests
{
	readonly ServerFixture server;
	readonly int serverFrom;
	/// <summary>
	/// The server output only grows, so its length at construction is where this test's part of the
	/// log begins.
	/// </summary>
	public GameSceneTests(ServerFixture server) { this.server = server; serverFrom = server.Output.Length; }

	// What the server printed during this test.
	string ServerLog => server.Output.Substring(serverFrom);

	// ---- reading the `show` output ----
	static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
	/// <summary>
	/// Durations for key and wait commands, with two decimals and never below 0.05, so a distance
	/// already covered or overshot still gives a valid short press. For example, 0.123 gives "0.12"
	/// and -1 gives "0.05".
	/// </summary>
	static string Sec(float s) => Math.Max(s, 0.05f).ToString("0.00", CultureInfo.InvariantCulture);
	/// <summary>
	/// The lines are repeated as a group, so Repeat(2, "wait 0.1", "show") gives wait, show, wait,
	/// show.
	/// </summary>
	static string[] Repeat(int n, params string[] lines) => Enumerable.Repeat(lines, n).SelectMany(l => l).ToArray();
	/// <summary>
	/// Everything from the last echoed "&gt; show" to the end, so the helpers below read only the
	/// newest state. If no show has been echoed, the whole output is kept.
	/// </summary>
	static string Last(string output) { int i = output.LastIndexOf("> show"); return i < 0 ? output : output.Substring(i); }
	/// <summary>
	/// Gives -1 when the pattern is not found in the last show, which lets conditions such as "is
	/// &gt;= 0" tell a missing line from a real zero.
	/// </summary>
	static int Number(string output, string pattern) { Match m = Regex.Match(Last(output), pattern); return m.Success ? int.Parse(m.Groups[1].Value) : -1; }

	static (float x, float z) Me(string output)
	{
		// Coordinates may be negative and have decimals. When the line is missing the assertion
		// fails and prints the last show.
		Match m = Regex.Match(Last(output), @"my unit \d+: position \((-?[\d.]+), (-?[\d.]+)\)");
		Assert.True(m.Success, "no unit in: " + Last(output));
		return (F(m.Groups[1].Value), F(m.Groups[2].Value));
	}

	static (float x, float z) Camera(string output)
	{
		// Nothing checks that this matched, so a show without a camera line makes the float parse
		// throw.
		Match m = Regex.Match(Last(output), @"camera \((-?[\d.]+), (-?[\d.]+)\)");
		return (F(m.Groups[1].Value), F(m.Groups[2].Value));
	}

	static List<(int id, float x, float z)> Monsters(string output) =>
		Regex.Matches(Regex.Match(Last(output), @"monsters ([^(;]*)").Groups[1].Value, @"(\d+)@([-\w]+),([-\w]+)")
			.Select(m => (int.Parse(m.Groups[1].Value), F(m.Groups[2].Value), F(m.Groups[3].Value))).ToList();

	// The monster nearest to a spawn point of the server's world.
	static (int id, float x, float z) Monster(string output, float x, float z) =>
		Monsters(output).OrderBy(m => Distance((m.x, m.z), x, z)).First();

	static (float x, float z)? Player(string output, string name)
	{
		// Player positions are whole numbers in the show. Null means that player is not listed.
		Match m = Regex.Match(Last(output), @"\d+/" + name + @"@(-?\d+),(-?\d+)");
		return m.Success ? (F(m.Groups[1].Value), F(m.Groups[2].Value)) : null;
	}

	// Screen pixels of a world point: my unit at the centre, about 31 pixels a unit.
	static string At((float x, float z) me, float x, float z) => (int)(640 + (x - me.x) * 31.2f) + " " + (int)(360 + (z - me.z) * 31.2f);

	static float Distance((float x, float z) a, float x, float z) => MathF.Sqrt((a.x - x) * (a.x - x) + (a.z - z) * (a.z - z));

	// Shows every few frames until the condition holds; gives back the last show.
	static string Until(Game game, Func<string, bool> ok, int tries = 40)
	{
		string shown = "";
		// Each try waits 0.2 s of game time and then shows. The condition is tested on that show
		// alone, and if it never holds the last show is still returned, so the callers' own
		// assertions report the failure. The default of 40 tries waits about 8 s in all.
		for (int i = 0; i < tries && !ok(shown = Last(game.Do("wait 0.2", "show"))); i++) { }
		return shown;
	}

	// Waits until a monster stands at its spawn point (one that chased someone walks back first).
	static string AtSpawn(Game game, float x, float z) => Until(game, s => Monsters(s).Any(m => Distance((m.x, m.z), x, z) < 1));

	/// <summary>
	/// My unit line has to reach "angle &lt;number&gt;;" before the line ends.
	/// </summary>
	static bool Playing(string shown) => Regex.IsMatch(shown, @"my unit \d+: [^\n]*angle -?[\d.]+;");

	// Types the name, picks the character and waits until my unit is played.
	static string Play(Game game, string name, int character = 0)
	{
		game.EnterGame(name, character, 1.5f);
		return Until(game, Playing);
	}

	// Fires at the monster until it is gone (rockets of model 1); gives back everything shown meanwhile.
	static string Kill(Game game, int id, string shown)
	{
		string all = "";
		// Up to five volleys. The loop stops as soon as the latest show no longer lists the
		// monster.
		for (int i = 0; i < 5 && Monsters(shown).Any(m => m.id == id); i++)
		{
			// Each volley aims at where the monster was last shown, because a monster that chases
			// moves between volleys.
			var m = Monsters(shown).First(x => x.id == id);
			// After firing, 14 pairs of 0.1 s wait and show follow, so each volley covers 1.4 s.
			// All output is kept so callers can look for effects that only showed up partway
			// through.
			all += game.Do(new[] { "fire " + At(Me(shown), m.x, m.z) }.Concat(Repeat(14, "wait 0.1", "show")).ToArray());
			shown = Last(all);
		}
		return all;
	}

	// ---- jobs ----

	[Fact]
	public void StartUpLogsInShowsProgressAndFadesIntoPlay()
	{
		using var game = new Game();
		// A show every frame, all typed at once: the loading screen may be up for a few frames only.
		string loading = game.Do(new[] { "type NameInput Ada", "wait 1", "click Character0Button" }.Concat(Repeat(300, "wait 0.01", "show")).ToArray());
		// By now the loading screen has gone, so this show is the played state that the asserts
		// below check.
		string shown = Last(game.Do("wait 1.5", "show"));
		Assert.Contains("OnLogin, user: Ada", game.Output);
		Assert.Contains("OnRoomJoin, room: Arena", game.Output);
		Assert.Contains("join 'Ada' room 'Arena'", ServerLog);
		Assert.Contains("StartFadeLabel: Loading...", loading);
		// The fill has to be between 0.01 and 0.09..., which means one of the frame-by-frame shows
		// caught the bar partway through loading.
		Assert.Matches(@"ProgressBar \[image\]: [^\n]*fill 0\.(0[1-9]|[1-9])", loading);
		Assert.Contains("MyName: Ada", shown);
		Assert.Contains("MyHealth: 100 / 100", shown);
		Assert.Contains("state 7, connected", shown);
		Assert.Matches(@"players \d+/Ada@", shown);
		Assert.True(Playing(shown), shown);
		Assert.DoesNotContain("ProgressBar", shown);
		Assert.DoesNotContain("StartFadeLabel", shown);
		// The fade screen's alpha has to have reached 0 or below, meaning the fade into play has
		// finished.
		Assert.True(F(Regex.Match(shown, @"StartFadeScreen \[image\]: alpha (-?[\d.]+)").Groups[1].Value) <= 0, shown);
	}

	[Fact]
	public void LocationsStreamOverHttpAndFollowTheUnit()
	{
		using var game = new Game(env: "GAME_USE_WEB=1");
		string shown = Play(game, "Lou");
		Assert.Contains("location meshes 9", shown);
		Assert.Contains("minimap: tile x9", shown);
		Assert.Contains("http GET /content/bundles/locations_so/loc_0_0 -> 200 OK", ServerLog);
		// Before the unit moves, the column that is two locations to the right has not been
		// loaded.
		Assert.DoesNotContain("locationName: loc_2_0", game.Output);
		// Into location (1, 0) (size 24), past its middle: the column u = 2 loads, the column u = -1 goes.
		game.Do("key D " + Sec((27 - Me(shown).x) / 6));
		// Up to 20 tries for the streaming to settle again at nine meshes and nine minimap tiles.
		shown = Until(game, s => s.Contains("location meshes 9") && s.Contains("tile x9"), 20);
		Assert.True(Me(shown).x > 24.5f, shown);
		Assert.Contains("LoadLocation, locationName: loc_2_0", game.Output);
		Assert.Contains("http GET /content/bundles/locations_so/loc_2_0 -> 200 OK", ServerLog);
		Assert.Contains("location meshes 9", shown);
		Assert.Contains("minimap: tile x9", shown);
	}

	[Fact]
	public void KeysMoveTheUnitWithCameraAndMoveSound()
	{
		using var game = new Game();
		var start = Me(Play(game, "Moe"));
		// One second holding D. This show is taken at once, while the unit is still moving.
		string moving = game.Do("key D 1", "show");
		string stopped = Last(game.Do("wait 1", "show"));
		var now = Me(stopped);
		// Holding D for one second should move 4.5 to 10 units along x, with less than 0.3 of
		// drift in z.
		Assert.InRange(now.x - start.x, 4.5f, 10f);
		Assert.InRange(now.z - start.z, -0.3f, 0.3f);
		// While moving, the move sound plays at a volume of at least 0.1.
		Assert.Matches(@"playing \[[^\]]*MoveSound 0\.[1-9]", moving);
		Assert.Contains("MoveSound 0.00", stopped);
		Assert.InRange(Camera(stopped).x - now.x, -0.2f, 0.2f);
		Assert.InRange(Camera(stopped).z - now.z, -0.2f, 0.2f);
		// Half a second later the unit is still within 0.2 of where it stopped, so it does not
		// drift.
		Assert.InRange(Me(game.Do("wait 0.5", "show")).x - now.x, -0.2f, 0.2f);
	}

	[Fact]
	public void FiringHitsTheMonsterWithEffectsSoundsAndCooldown()
	{
		using var game = new Game();
		Play(game, "Fay");
		string shown = AtSpawn(game, 10, 0);
		var target = Monster(shown, 10, 0);
		string aim = At(Me(shown), target.x, target.z);
		// Hovering first gives the monster's health out of 60. It has to be at least 20, so the
		// two hits of 10 checked below still leave it alive.
		int life = Number(game.Do("mouse " + aim, "wait 0.2", "show"), @"EnemyHealth: (\d+) / 60");
		Assert.InRange(life, 20, 60);
		// Fourteen shows 0.05 s apart cover 0.7 s of the rocket's flight and hit.
		string shot = game.Do(new[] { "fire " + aim }.Concat(Repeat(14, "wait 0.05", "show")).ToArray());
		Assert.Contains("bullets 1", shot);
		Assert.Contains("AS_Bullet0Start", shot);
		Assert.Contains("Explosion_01", shot);
		Assert.Contains("AS_Bullet0Damage", shot);
		Assert.Contains("MonsterHit_simple", shot);
		Assert.Contains("AS_MonsterHit", shot);
		// One hit takes 10 off the monster's health.
		Assert.Contains("EnemyHealth: " + (life - 10) + " / 60", Last(shot));
		Assert.Contains("bullets 0", Last(shot));
		// The second click comes within the client's cooldown (0.4 s * 1.1) but after the server's (0.4 s * 0.9).
		string twice = game.Do("wait 0.5", "fire " + aim, "wait 0.36", "fire " + aim, "wait 0.8", "show");
		// Only one of the two clicks hits: the earlier shot left life - 10, and one more hit of 10
		// gives life - 20.
		Assert.Contains("EnemyHealth: " + (life - 20) + " / 60", Last(twice));
	}

	[Fact]
	public void HoverShowsAndHidesTheEnemyBar()
	{
		using var game = new Game();
		Assert.DoesNotContain("EnemyName", Play(game, "Hal"));
		// My own unit is not selected.
		Assert.DoesNotContain("EnemyName", Last(game.Do("mouse 640 360", "wait 0.2", "show")));
		string shown = AtSpawn(game, 10, 0);
		var target = Monster(shown, 10, 0);
		string over = Last(game.Do("mouse " + At(Me(shown), target.x, target.z), "wait 0.2", "show"));
		Assert.Contains("EnemyName: Monster", over);
		Assert.Matches(@"EnemyHealth: \d+ / 60", over);
		// 340 pixels below the centre, about 11 units from my unit, where the test expects nothing
		// to be hovered.
		string away = Last(game.Do("mouse 640 700", "wait 0.2", "show"));
		Assert.DoesNotContain("EnemyName", away);
		Assert.DoesNotContain("EnemyHealth", away);
	}

	[Fact]
	public void OtherPlayersAppearMoveAndLeave()
	{
		using var ann = new Game();
		using var bob = new Game();
		Play(ann, "Ann");
		string seen = Play(bob, "Bob");
		// Bob's view has to show Ann once both are playing.
		var first = Player(seen, "Ann");
		Assert.True(first.HasValue, seen);
		Assert.Contains("MinimapPlayer x1", seen);
		ann.Do("key D 1");
		// When Ann is missing from a show, the ?. gives a null float, and null >= 4 is false, so
		// Bob keeps waiting until Ann shows at least 4 units to the right.
		seen = Until(bob, s => Player(s, "Ann")?.x - first.Value.x >= 4, 10);
		Assert.InRange(Player(seen, "Ann").Value.x - first.Value.x, 4f, 10f);
		// Ann's game ends here. Bob then waits up to 20 tries for her and her minimap point to go.
		Assert.True(ann.Exited());
		seen = Until(bob, s => !s.Contains("/Ann@"), 20);
		Assert.DoesNotContain("/Ann@", seen);
		Assert.DoesNotContain("MinimapPlayer", seen);
	}

	[Fact]
	public void MonstersChaseAttackAndDie()
	{
		using var game = new Game();
		// Character 1 has 150 health, as the pattern below expects.
		string shown = Play(game, "Mona", 1);
		var target = Monster(shown, -10, 0);
		// Walk up to it (within its reach of 8): it comes and hits.
		game.Do("key A " + Sec((Me(shown).x - target.x - 5) / 5));
		// The -1 from a missing health line is ruled out, so this waits for a real hit that takes
		// health below 150.
		shown = Until(game, s => Number(s, @"MyHealth: (\d+) / 150") is >= 0 and < 150, 30);
		Assert.InRange(Number(shown, @"MyHealth: (\d+) / 150"), 0, 149);
		var chaser = Monsters(shown).First(m => m.id == target.id);
		// The monster has moved at least 1 unit from its spawn point, which shows that it chased.
		Assert.True(Distance((chaser.x, chaser.z), target.x, target.z) >= 1, shown);
		// The minimap count is taken before the kill, so the drop by one can be checked
		// afterwards.
		int points = Number(shown, @"MinimapMonster x(\d+)");
		string fight = Kill(game, target.id, shown);
		// The output is split at each echoed show, and the first part that has a monsters line
		// without the target is the first show after the monster died.
		string dead = fight.Split("> show").First(s => s.Contains("monsters") && !Monsters(s).Any(m => m.id == target.id));
		Assert.Contains("AS_MonsterDie", fight);
		Assert.Contains("Explosion_04", fight);
		// Dissolving: its entities stay for the delete delay, then go.
		Assert.Equal(Monsters(dead).Count + 1, Number(dead, @"\(entities (\d+)\)"));
		Assert.Equal(points - 1, Number(dead, @"MinimapMonster x(\d+)"));
		// After 2.5 s the entity count matches the monsters again, because the dissolved one has
		// been deleted.
		shown = Last(game.Do("wait 2.5", "show"));
		Assert.Equal(Monsters(shown).Count, Number(shown, @"\(entities (\d+)\)"));
	}

	[Fact]
	public void TowersShowLifeAndAreDestroyed()
	{
		using var game = new Game();
		string shown = Play(game, "Tom", 1);
		// Within rocket range (15) of the tower at (20, 20), out of its own (10).
		shown = game.Do("key D " + Sec((9 - Me(shown).x) / 5), "show");
		shown = game.Do("key W " + Sec((10 - Me(shown).z) / 5), "wait 0.3", "show");
		// Before the attack, the tower at (20, 20) shows two parts.
		Assert.Contains("1/Tower 1@20,20 (parts 2)", Last(shown));
		string fight = "";
		// Up to 14 volleys. Each one hovers and fires at the tower and then takes 9 shows 0.15 s
		// apart, and the loop ends once the tower is listed with no parts left.
		for (int i = 0; i < 14 && !fight.Contains("Tower 1@20,20 (parts 0)"); i++)
		{
			string aim = At(Me(shown), 20, 20);
			fight += game.Do(new[] { "mouse " + aim, "fire " + aim }.Concat(Repeat(9, "wait 0.15", "show")).ToArray());
			shown = Last(fight);
		}
		Assert.Contains("EnemyName: Tower 1", fight);
		// The first hit leaves the tower at 270 of 300.
		Assert.Contains("EnemyHealth: 270 / 300", fight);
		Assert.Contains("EnemyHealth: 0 / 300", fight);
		Assert.Contains("Tower 1@20,20 (parts 0)", fight);
		Assert.Contains("Explosion_05_large", fight);
		Assert.Contains("AS_DestroyTower", fight);
		Assert.Contains("[Analytics] destroy_tower", game.Output);
		Assert.Contains("Tower 1 1 destroyed by 'Tom'", ServerLog);
	}

	[Fact]
	public void CollectablesAreCollectedWithEffectAndSound()
	{
		using var game = new Game();
		string shown = Play(game, "Cole");
		int count = Number(shown, @"collectables (\d+)");
		var me = Me(shown);
		float z = me.z >= 0 ? 4 : -4;   // the nearer one of type 0 at (4, +-4)
		// Walks to about x = 4, the x of the collectable.
		me = Me(game.Do("key D " + Sec((4 - me.x) / 6), "wait 0.5", "show"));
		// Steps of 0.1 s toward the collectable's z, one for each 0.6 units of distance plus four
		// extra. For example, from z = 0 to z = 4 that is 6 + 4 = 10 presses of W. A show follows
		// each step.
		string walk = game.Do(Repeat((int)(Math.Abs(z - me.z) / 0.6f) + 4, "key " + (z > me.z ? "W" : "S") + " 0.1", "show"));
		Assert.Contains("'Cole' collected", ServerLog);
		Assert.Contains("collectables " + (count - 1), Last(walk));
		Assert.Contains("collect_0", walk);
		Assert.Contains("AS_Collect_0", walk);
	}

	[Fact]
	public void NameAndHealthBarDeathBlockScreenAndRespawn()
	{
		using var al = new Game();
		using var bo = new Game();
		string mine = Play(al, "Al");
		Assert.Contains("MyName: Al", mine);
		Assert.Contains("MyHealth: 100 / 100", mine);
		Play(bo, "Bo", 1);
		string seen = "";
		// Up to 8 shots from Bo. Each one aims at where Bo last saw Al, while Al's game shows 14
		// times over 1.4 s. The loop stops once Al sees the death message.
		for (int i = 0; i < 8 && !seen.Contains("You are dead"); i++)
		{
			string view = Last(bo.Do("show"));
			// Value throws if Bo's view does not list Al.
			var target = Player(view, "Al").Value;
			bo.Do("fire " + At(Me(view), target.x, target.z));
			seen += al.Do(Repeat(14, "wait 0.1", "show"));
		}
		// One rocket takes 30 health, so 100 goes to 70, and the bar's fill of 0.70 below is 70 /
		// 100.
		Assert.Contains("MyHealth: 70 / 100", seen);
		Assert.Contains("MyHealthBar [image]: alpha 1.00, sprite MyHealthBar, fill 0.70", seen);
		Assert.Contains("MyHealth: 0 / 100", seen);
		Assert.Contains("Text: You are dead. Waiting for respawn...", seen);
		Assert.Contains("AS_PlayerDie", seen);
		Assert.Matches(@"life 0, angle -?[\d.]+, game inactive", seen);
		// Up to 50 tries, about 10 s of game wait, for the respawn with full health.
		string back = Until(al, s => Playing(s) && s.Contains("MyHealth: 100 / 100"), 50);
		Assert.True(Playing(back), back);
		Assert.Contains("MyHealth: 100 / 100", back);
		Assert.DoesNotContain("You are dead", back);
		Assert.Contains("respawn 'Al'", ServerLog);
	}

	[Fact]
	public void KillsTableFillsAndItsHiddenStateIsSaved()
	{
		// Both games get the same user data folder, so the second one reads what the first one
		// saved.
		string userData = Game.NewFolder();
		using (var game = new Game(userData))
		{
			string shown = Play(game, "Kira", 1);
			Assert.Contains("KillsHideButtonLabel: Hide kills", shown);
			Assert.DoesNotContain("KillsName", shown);
			// Kills the monster nearest to the spawn point (0, 12).
			string rows = Last(Kill(game, Monster(shown, 0, 12).id, shown));
			Assert.Contains("KillsName: Kira", rows);
			Assert.Contains("KillsTotal: 1", rows);
			Assert.Contains("KillsMonsters: 1", rows);
			string hidden = Last(game.Do("click KillsHideButton", "show"));
			Assert.Contains("KillsShowButtonLabel: Show kills", hidden);
			Assert.DoesNotContain("KillsName", hidden);
		}
		// A new game with the same data still starts with the kills table hidden, even though this
		// time the character is different.
		using (var game = new Game(userData))
		{
			string shown = Play(game, "Kira");
			Assert.Contains("KillsShowButtonLabel: Show kills", shown);
			Assert.DoesNotContain("KillsHideButtonLabel", shown);
		}
	}

	[Fact]
	public void ChatOpensSendsReceivesAndCloses()
	{
		using var game = new Game();
		Play(game, "Cher");
		// Return opens the chat input.
		Assert.Contains("ChatInput [input]", game.Do("press Return", "show"));
		string sent = game.Do("type ChatInput hello all", "press Return", "wait 0.5", "show");
		Assert.Contains("[Analytics] chat_message_sent", sent);
		Assert.Contains("chat 'Cher': hello all", ServerLog);
		Assert.Contains("ChatMessages: <color=#ffffff>Cher: hello all</color>", Last(sent));
		Assert.DoesNotContain("ChatInput [input]", Last(sent));
		// Escape closes the input without sending, so the draft never reaches the server.
		string closed = game.Do("click ChatButton", "type ChatInput draft", "press Escape", "wait 0.3", "show");
		Assert.DoesNotContain("ChatInput [input]", Last(closed));
		Assert.DoesNotContain("draft", ServerLog);
	}

	[Fact]
	public void ChatBlocksMovementAndShowsServerMessages()
	{
		using var game = new Game();
		var start = Me(Play(game, "Rita"));
		// The chat input is opened first, so holding D should not move the unit more than 0.2
		// units.
		var typing = Me(game.Do("press Return", "key D 0.5", "wait 0.3", "show"));
		Assert.InRange(typing.x - start.x, -0.2f, 0.2f);
		server.Command("admin Server restarts soon");
		server.Command("private Rita psst");
		string shown = Until(game, s => s.Contains("psst"), 20);
		// An admin message for everyone is shown in red, while a private one is shown in white.
		Assert.Contains("<color=#ff4040>Admin: Server restarts soon</color>", shown);
		Assert.Contains("<color=#ffffff>Admin: psst</color>", shown);
	}

	[Fact]
	public void MinimapPointsFollowWhatIsInSight()
	{
		using var game = new Game();
		Play(game, "Mini");
		// Within sight (30) of the tower at (-20, -20), then far enough right to lose it.
		string near = Last(game.Do("key A 0.5", "wait 0.5", "show"));
		Assert.Contains("Tower 2@", near);
		// Every tower listed in the show has a point on the minimap, and likewise every monster
		// below.
		Assert.Equal(Regex.Matches(near, "Tower \\d@").Count, Number(near, @"MinimapTower x(\d+)"));
		Assert.Equal(Monsters(near).Count, Number(near, @"MinimapMonster x(\d+)"));
		string far = Last(game.Do("key D 2", "wait 0.5", "show"));
		Assert.True(Me(far).x > 6, far);
		Assert.DoesNotContain("Tower 2@", far);
		// Once Tower 2 is out of sight, one tower point is still on the minimap.
		Assert.Contains("MinimapTower x1", far);
		Assert.Equal(Monsters(far).Count, Number(far, @"MinimapMonster x(\d+)"));
	}

	[Fact]
	public void KickShowsTheDisconnectScreenExitsToStartAndReconnects()
	{
		using var game = new Game();
		Play(game, "Kit");
		server.Command("kick Kit");
		string gone = Until(game, s => s.Contains("DisconnectScreenTitle"), 20);
		Assert.Contains("DisconnectScreenTitle: Disconnected", gone);
		Assert.Contains("DisconnectScreenReason: Connection lost. The reason: kick | You have been kicked by the administrator", gone);
		Assert.Contains("game inactive", gone);
		game.Do("click DisconnectScreenButton");
		string start = Until(game, s => s.Contains("NameInput [input]"), 20);
		Assert.Contains("Unit0Model", start);
		Assert.True(Playing(Play(game, "Kit")));
		// Counted over the whole output of this game: once for the first login and once after the
		// reconnect.
		Assert.Equal(2, Regex.Matches(game.Output, "OnLogin, user: Kit").Count);
	}

	[Fact]
	public void UnknownZoneAndMissingContentShowTheirScreens()
	{
		using (var game = new Game(env: "GAME_ZONE=Nowhere"))
		{
			game.EnterGame("Zed", 0, 1.5f);
			string shown = Until(game, s => s.Contains("DisconnectScreenReason"), 30);
			Assert.Contains("DisconnectScreenReason: Login error: Zone 'Nowhere' does not exist", shown);
		}
		using (var game = new Game(env: "UNITY_STREAMING_ASSETS=" + Game.NewFolder()))
		{
			game.EnterGame("Cid", 0, 1.5f);
			string shown = Until(game, s => s.Contains("ContentErrorScreen"), 30);
			Assert.Contains("ContentErrorScreenTitle: Can't load the game content", shown);
			Assert.Contains("Warning: Fail to load manifset assetbundle.", game.Output);
			game.Do("click ContentErrorScreenButton");
			Assert.Contains("NameInput [input]", Until(game, s => s.Contains("NameInput"), 20));
		}
	}

	[Fact]
	public void FullRoomAndServerGoneShowTheirScreens()
	{
		int tcp = Game.FreePort(), http = Game.FreePort();
		// A separate server on free ports whose rooms hold only one player, so the second player
		// is turned away.
		using var own = Game.StartServer(tcp, http, "GAME_ROOM_SIZE=1");
		try
		{
			string folder = Game.NewFolder();
			string config = Game.Config(folder, ("ip_request", "\"http://127.0.0.1:" + http + "/ip\""), ("tcp_port", tcp.ToString()));
			using var first = new Game(config: config);
			using var second = new Game(config: config);
			Assert.True(Playing(Play(first, "One")));
			second.EnterGame("Two", 0, 1.5f);
			string full = Until(second, s => s.Contains("RoomFullScreen"), 30);
			Assert.Contains("RoomFullScreenTitle: The room is full", full);
			second.Do("click RoomFullScreenButton");
			Assert.Contains("NameInput [input]", Until(second, s => s.Contains("NameInput"), 20));
			// Kills the server's whole process tree while the first game is still playing, so that
			// game loses its link.
			own.Kill(true);
			string gone = Until(first, s => s.Contains("DisconnectScreenReason"), 20);
			Assert.Contains("DisconnectScreenReason: Connection lost. The reason: unknown", gone);
		}
		finally
		{
			// Stops the separate server if an assertion failed before it was killed.
			if (!own.HasExited) own.Kill(true);
		}
	}

	[Fact]
	public void LagMonitorMeasuresASlowLink()
	{
		// A slow link: the game's messages wait 300 ms on their way to the server.
		var proxy = new TcpListener(IPAddress.Loopback, 0);
		proxy.Start();
		new Thread(() =>
		{
			try
			{
				for (;;)
				{
					// For each game connection that is accepted, a connection to the shared
					// server's port is opened. Data from the game is delayed and data from the
					// server is not.
					TcpClient game = proxy.AcceptTcpClient(), to = new TcpClient("127.0.0.1", Game.TcpPort);
					Pipe(game, to, 300);
					Pipe(to, game, 0);
				}
			}
			catch (SocketException) { }
		}) { IsBackground = true }.Start();
		try
		{
			string folder = Game.NewFolder();
			using var game = new Game(folder, config: Game.Config(folder, ("tcp_port", ((IPEndPoint)proxy.LocalEndpoint).Port.ToString())));
			Play(game, "Lag");
			string shown = Until(game, s => Number(s, @"lag (\d+) ms") > 0, 30);
			// The measured lag should reflect the 300 ms delay and stay between 100 and 1000 ms.
			Assert.InRange(Number(shown, @"lag (\d+) ms"), 100, 1000);
		}
		finally { proxy.Stop(); }
	}

	static void Pipe(TcpClient from, TcpClient to, int delay) => new Thread(() =>
	{
		var buffer = new byte[65536];
		// Sleeps for the delay before forwarding each chunk that is read, so every read on the way
		// to the server arrives 300 ms late.
		try { for (int n; (n = from.GetStream().Read(buffer, 0, buffer.Length)) > 0;) { Thread.Sleep(delay); to.GetStream().Write(buffer, 0, n); } }
		catch (Exception) { }
		// Both ends are closed when either side ends or fails, which also ends the pipe running in
		// the other direction, because that pipe reads from one of these clients.
		from.Close();
		to.Close();
	}) { IsBackground = true }.Start();

	[Fact]
	public void FpsCounterAndTimeScaleKeys()
	{
		using var game = new Game();
		Play(game, "Fps");
		string fps = Last(game.Do("press LeftShift+F", "wait 0.8", "show"));
		// LeftShift+F turns the counter on, and it has to show more than 5 frames a second.
		// Pressing it again hides the counter.
		Assert.True(F(Regex.Match(fps, @"FpsCount: ([\d.]+)").Groups[1].Value) > 5, fps);
		Assert.DoesNotContain("FpsCount", Last(game.Do("press LeftShift+F", "show")));
		// Each wheel step changes the time scale by 0.1: two steps down give 0.8, and one step up
		// brings it to 0.9.
		string slower = Last(game.Do("wheel -1", "wheel -1", "show"));
		Assert.Contains("TimeScale: Time Scale : 0.8", slower);
		Assert.Contains("time scale 0.8", slower);
		string faster = Last(game.Do("wheel 1", "show"));
		Assert.Contains("TimeScale: Time Scale : 0.9", faster);
		Assert.Contains("time scale 0.9", faster);
	}
}
