// Challenge mode and its analytics. A board set just so is a saved game continued in a second run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Xunit.Assert;
using T = TileData.TileType;
using Kind = TileDestroyedArgs.DestroyType;
using Back = M3BackTile.BackTileType;

public class ChallengeTests
{
	static readonly T[] Potions = { T.BottleBlue, T.BottleGreen, T.BottlePurple, T.BottleRed, T.BottleWhite, T.BottleYellow };
	static readonly T[] Tapped = Enumerable.Range((int)T.Heart, 25).Select(i => (T)i).ToArray();   // Heart..FireCrystal

	static void NewChallenge(Game g)
	{
		g.host.Execute("press NewGameButton");
		g.host.Execute("press NoButton");
		g.host.Wait(1);
		g.host.Execute("press NewGameBigButton");
		Settle(g, 4);
	}

	/// Lets the board fall and refill till it waits for the player.
	static void Settle(Game g, float max = 5)
	{
		// Gives up after max seconds, in steps of 0.1, without failing. A later assertion catches
		// a board that never settles.
		for (float t = 0; t < max && g.scene.match3.curState != Match3.Match3State.Stable; t += 0.1f)
			g.host.Wait(0.1f);
	}

	/// The board's tiles, cell i at row i / 6, column i % 6.
	static T?[] Board(Game g) => Enumerable.Range(0, 36).Select(i => g.scene.match3.GetGridSpace(i / 6, i % 6).TileType?.type).ToArray();
	static int Find(Game g, Func<T?, bool> which) => Array.FindIndex(Board(g), t => which(t));
	/// <summary>
	/// A type above 8 counts as special. An empty cell (null) compares false, so it is never
	/// special.
	/// </summary>
	static bool Special(T? t) => (int?)t > 8;
	static int Count(Func<int, bool> which) => Enumerable.Range(0, 36).Count(which);

	/// The longest line of a potion through cell i.
	static int Line(T?[] b, int i)
	{
		if (b[i] == null || Special(b[i]))
			return 0;
		// Counts the run of cell i's type left and right, and separately up and down. For example,
		// two equal tiles to the left and one to the right give h = 4.
		int r = i / 6, c = i % 6, h = 1, v = 1;
		for (int x = c - 1; x >= 0 && b[r * 6 + x] == b[i]; x--) h++;
		for (int x = c + 1; x < 6 && b[r * 6 + x] == b[i]; x++) h++;
		for (int y = r - 1; y >= 0 && b[y * 6 + c] == b[i]; y--) v++;
		for (int y = r + 1; y < 6 && b[y * 6 + c] == b[i]; y++) v++;
		return Math.Max(h, v);
	}

	/// Drags the first pair of neighbours whose swap which takes (by the line made and its colour).
	static bool Swap(Game g, Func<int, T?, bool> which)
	{
		T?[] b = Board(g);
		for (int i = 0; i < 36; i++)
			foreach (int j in new[] { i % 6 < 5 ? i + 1 : 99, i + 6 })
			{
				// Swapping two equal tiles changes nothing, so such a pair is skipped.
				if (j > 35 || b[i] == b[j])
					continue;
				(b[i], b[j]) = (b[j], b[i]);
				int a = Line(b, i), z = Line(b, j);
				(b[i], b[j]) = (b[j], b[i]);
				// After the swap, cell i holds b[j]. When i's line is at least as long, the colour
				// reported is b[j], otherwise b[i].
				if (which(Math.Max(a, z), a >= z ? b[j] : b[i]))
				{
					g.host.Swap(i / 6, i % 6, j == i + 1 ? "right" : "down");
					return true;
				}
			}
		return false;
	}

	/// Plays good swaps (colours still ordered first) until done says so.
	static void Play(Game g, Func<bool> done, int maxMoves = 40)
	{
		for (int i = 0; i < maxMoves && !done(); i++)
		{
			// A locked board has no move to find, so it is stirred first.
			if (g.scene.match3.curState == Match3.Match3State.Locked)
				g.host.Stir();
			var wanted = g.scene.customers.Where(c => c.selected != null && c.collectedTiles < c.tilesToCollect).Select(c => (T?)c.selected.type).ToList();
			// A swap that feeds an unfinished order comes first. Only if none exists is any match
			// taken. A move that finds neither still counts toward maxMoves.
			if (!Swap(g, (line, colour) => line >= 3 && wanted.Contains(colour)))
				Swap(g, (line, colour) => line >= 3);
			Settle(g);
		}
	}

	static void Tap(Game g, T type)
	{
		int i = Find(g, t => t == type);
		True(i >= 0, type + " is not on the board");
		g.host.TapCell(i / 6, i % 6);
		Settle(g);
	}

	/// A board with no move: each row holds every potion once, a colour comes back every third row.
	internal static int[] NoMoveBoard() => Enumerable.Range(0, 36).Select(i => (int)Potions[(i % 6 + 2 * (i / 6)) % 6]).ToArray();

	/// Swapping (2,2) down lines up 5 reds in row 3 and 3 in column 2 (a combo); the bottles that
	/// fall then line up 4 purples in column 0 (a chain).
	static int[] ComboBoard()
	{
		// Swapping (2,2) down exchanges cells 14 and 20. Row 3 (cells 18-22) then holds five reds,
		// and column 2 holds reds in cells 20, 26 and 32.
		int[] b = NoMoveBoard();
		foreach (int i in new[] { 14, 18, 19, 21, 22, 26, 32 })
			b[i] = (int)T.BottleRed;
		b[12] = b[20] = b[30] = (int)T.BottlePurple;
		return b;
	}
	/// <summary>
	/// The seven cells the combo clears: row 3 and the two reds below cell 20.
	/// </summary>
	static readonly int[] ComboCells = { 18, 19, 20, 21, 22, 26, 32 };

	static int[] With(int[] board, params (int cell, T type)[] tiles)
	{
		// Changes the given array in place and returns that same array.
		foreach (var (cell, type) in tiles)
			board[cell] = (int)type;
		return board;
	}

	/// A second run continuing a game saved with this board, orders for blue, green, purple.
	internal static void Continue(Game g, int[] board, float[] patience = null, Action<PrefHelper> more = null)
	{
		PrefHelper p = g.scene.prefHelper;
		p.saveExists = true;
		p.saveBoardTiles = board;
		p.saveBoardMarks = new bool[36];
		p.saveCustTypes = new[] { 1, 3, 5 };
		p.saveCustCollectedTiles = new int[3];
		p.saveCustTilesToCollect = new[] { 6, 6, 6 };
		p.saveCustPatience = patience ?? new[] { 1f, 1f, 1f };
		p.saveCustServed = new bool[3];
		// Runs before WritePrefs, so whatever it sets is part of the saved game that the second
		// run continues.
		more?.Invoke(p);
		p.WritePrefs();
		g.Start();
		g.host.Execute("press ContinueButton");
		Settle(g);
	}

	/// The player owns one of each of these tiles, in play.
	static void Owns(PrefHelper p, params T[] types)
	{
		foreach (T t in types)
		{
			// Indexed by the tile type's enum value.
			p.storePurchasedTiles[(int)t] = 1;
			p.storeActiveTiles[(int)t] = true;
		}
	}

	/// Records what Match3 and the customers report while it lives.
	class Events : IDisposable
	{
		List<EventArgs> all = new List<EventArgs>();
		/// <summary>
		/// The events are static, so they outlive any game. Each Events must be disposed, or it
		/// keeps recording into later tests.
		/// </summary>
		public Events() { Match3.MatchMade += On; Match3.ComboMade += On; Match3.TileDestroyed += On; M3Customer.ItemDelivered += On; M3Customer.WaveEnded += On; }
		public void Dispose() { Match3.MatchMade -= On; Match3.ComboMade -= On; Match3.TileDestroyed -= On; M3Customer.ItemDelivered -= On; M3Customer.WaveEnded -= On; }
		void On(object o, EventArgs e) { all.Add(e); }
		public IEnumerable<E> Of<E>() => all.OfType<E>();
		public IEnumerable<(int, int)> Destroyed(Kind kind) => Of<TileDestroyedArgs>().Where(d => d.destroyType == kind).Select(d => (d.row, d.col));

		/// What a keeper's values give for the matches and combos seen (unit: Score, Gold, Crystals).
		public int Earned(object keeper, string unit)
		{
			// Reads an int field by name through reflection. A missing field or one of another
			// type throws here.
			int F(string name) => (int)keeper.GetType().GetField(name).GetValue(keeper);
			// Chain 0 reads chain1Scale, and chain 3 or more reads chain4Scale.
			int Chain(int c) => F("chain" + Math.Min(c + 1, 4) + "Scale");
			// Match sizes above 7 use the match7 values, and combo sizes above 4 use combo4. For
			// example, a 5-match at chain 0 earns match5Score * chain1Scale.
			return Of<MatchMadeArgs>().Sum(m => F("match" + Math.Min(m.size, 7) + unit) * Chain(m.chain))
				+ Of<ComboMadeArgs>().Sum(m => F("combo" + Math.Min(m.size, 4) + unit) * Chain(m.chain));
		}
	}

	static List<string> Sounds => AudioSource.Played;
	static int Popups() => UnityEngine.Object.FindObjectsOfType(typeof(M3Popups)).Length - 1;
	/// <summary>
	/// Invariant grouping, so 12345 gives "12,345" on any machine.
	/// </summary>
	static string N(int n) => n.ToString("N0", CultureInfo.InvariantCulture);
	/// <summary>
	/// NumberStyles.Number accepts the thousands separators that N writes.
	/// </summary>
	static int Counter(string label) => int.Parse(GameObject.Find(label).GetComponent<UILabel>().text, NumberStyles.Number, CultureInfo.InvariantCulture);
	/// <summary>
	/// A prefix match, so a call with extra parameters still counts.
	/// </summary>
	static bool Flurry(string call) => FlurryAgent.Calls.Any(c => c.StartsWith(call));

	// ---- play ----

	[Fact]
	public void ChallengeBoardSwapsMatchesScoresAndRefills()
	{
		using Game g = new Game();
		NewChallenge(g);
		Scene s = g.scene;
		T?[] start = Board(g);
		All(start, t => Contains(t.Value, Potions));
		Equal(0, Count(i => Line(start, i) >= 3));

		// a swap that makes no match goes back
		Sounds.Clear();
		// A swap that makes no line, expected to be undone.
		True(Swap(g, (line, colour) => line < 3));
		Settle(g);
		Equal(start, Board(g));
		Contains("badMove @1", Sounds);
		Equal(0, s.scoreKeeper.score);

		// a match scores and pays what the keepers count, pops up, sounds; the board refills
		using (var seen = new Events())
		{
			True(Swap(g, (line, colour) => line >= 3));
			g.host.Wait(0.2f);
			True(Popups() > 0);
			Settle(g);
			True(s.scoreKeeper.score > 0);
			Equal(seen.Earned(s.scoreKeeper, "Score"), s.scoreKeeper.score);
			Equal(seen.Earned(s.goldKeeper, "Gold"), s.goldKeeper.gold);
		}
		Contains("goodMove @1", Sounds);
		Contains("match3 @1", Sounds);
		Contains("ready @1", Sounds);
		DoesNotContain(null, Board(g));
		NotEqual(start, Board(g));

		// a hint after hintDelay (hints are on); the popups are gone
		Sounds.Clear();
		g.host.Wait(s.match3.hintDelay + 0.2f);
		True(s.match3.h_hint.renderer.enabled || s.match3.v_hint.renderer.enabled || s.match3.s_hint.renderer.enabled);
		Contains("hint @1", Sounds);
		Equal(0, Popups());
	}

	[Fact]
	public void CombosAndChainsPayWhatTheKeepersCountTimesTheShopMultiplier()
	{
		using Game g = new Game();
		PlayerPrefsX.SetBool("hintsEnabled", false);
		// Hints are switched off before the save is written. The X2 goes in cell 5, outside the
		// combo.
		Continue(g, With(ComboBoard(), (5, T.X2)), null, p => Owns(p, T.X2));
		Scene s = g.scene;
		Tap(g, T.X2);
		Equal(2, s.shop.pointScale);
		int score = s.scoreKeeper.score, gold = s.goldKeeper.gold, crystals = s.crystalKeeper.crystals;
		Sounds.Clear();
		using (var seen = new Events())
		{
			g.host.Swap(2, 2, "down");
			g.host.Wait(0.3f);
			True(Popups() >= 3);     // the two lines and the combo
			Settle(g);
			// The first five-line is horizontal and the three-line vertical, both at chain 0. The
			// purples that then fall make a vertical four at chain 1.
			Equal(new[] { (5, true, 0), (3, false, 0), (4, false, 1) }, seen.Of<MatchMadeArgs>().Select(a => (a.size, a.horizontal, a.chain)).Take(3));
			Equal((2, 0), seen.Of<ComboMadeArgs>().Select(a => (a.size, a.chain)).First());
			// Everything the keepers count is doubled by the pointScale of 2.
			Equal(2 * seen.Earned(s.scoreKeeper, "Score"), s.scoreKeeper.score - score);
			Equal(2 * seen.Earned(s.goldKeeper, "Gold"), s.goldKeeper.gold - gold);
			Equal(2 * seen.Earned(s.crystalKeeper, "Crystals"), s.crystalKeeper.crystals - crystals);
			True(s.crystalKeeper.crystals - crystals >= 2);
		}
		Contains("match5 @1", Sounds);
		Contains("match4 @1", Sounds);

		// with hints off no hint shows
		g.host.Wait(s.match3.hintDelay + 1f);
		DoesNotContain("hint @1", Sounds);
	}

	// ---- customers ----

	/// Delivers an order: hearts by patience, pays score and gold or crystals.
	static void Deliver(Game g, M3Customer customer)
	{
		// For example, patience 0.95 gives 1 + 3 = 4 hearts, 0.2 gives 1, and full patience gives
		// 5, which is capped to 4. At least one heart is always given, so entry 0 of the tables
		// below is never read.
		int hearts = Math.Min(4, 1 + (int)(customer.patience * 4));
		int score = g.scene.scoreKeeper.score, gold = g.scene.goldKeeper.gold, crystals = g.scene.crystalKeeper.crystals;
		True(customer.ready);
		using (var seen = new Events())
		{
			g.host.Deliver(Array.IndexOf(g.scene.customers, customer) + 1);
			True(customer.served);
			Equal(hearts, seen.Of<ItemDeliveredArgs>().Single().numHearts);
		}
		Equal(new[] { 0, 50, 100, 150, 250 }[hearts], g.scene.scoreKeeper.score - score);
		Equal(customer.paysWithCrystals ? 0 : new[] { 0, 5, 10, 15, 25 }[hearts], g.scene.goldKeeper.gold - gold);
		Equal(customer.paysWithCrystals ? new[] { 0, 1, 1, 2, 3 }[hearts] : 0, g.scene.crystalKeeper.crystals - crystals);
	}

	[Fact]
	public void CustomersOrderCollectTheirTilesAndPayForTheDeliveredItem()
	{
		using Game g = new Game();
		NewChallenge(g);
		M3Customer[] customers = g.scene.customers;
		Equal(3, customers.Select(c => c.selected.type).Distinct().Count());
		All(customers, c => Equal(6, c.tilesToCollect));
		g.host.Wait(1.5f);
		All(customers, c => True(c.selected.customer.renderer.enabled && c.hearts.All(h => h.renderer.enabled)));

		// the matched tiles of an ordered colour fly up to the customer and count there
		M3Customer first = customers.First(c => Swap(g, (line, colour) => line >= 3 && colour == c.selected.type));
		g.host.Wait(0.2f);
		// The flying tile is the one taken out of the board's hierarchy, so it has no parent.
		TileData fly = UnityEngine.Object.FindObjectsOfType(typeof(TileData)).Cast<TileData>().First(t => t.transform.parent == null);
		float y = fly.transform.position.y;
		g.host.Wait(0.1f);
		True(fly.transform.position.y > y);
		g.host.Wait(1f);
		// The flying tile is destroyed by now, so the Unity object tests false.
		True(first.collectedTiles >= 3 && !fly);

		// an unfinished order's item takes no touch: dragging at it pays nothing
		int score = g.scene.scoreKeeper.score;
		Equal("nothing there to drag\n", g.host.Execute("deliver " + (Array.IndexOf(customers, first) + 1)));
		False(first.served);
		Equal(score, g.scene.scoreKeeper.score);

		// patience drains; a full order shows its item, dragged up it is delivered
		True(first.patience < 1f);
		Play(g, () => customers.Any(c => c.ready));
		M3Customer ready = customers.First(c => c.ready);
		True(ready.fullEffect.renderer.enabled && ready.fullEffect.collider.enabled);
		Deliver(g, ready);
		False(ready.fullEffect.renderer.enabled);
		True(Popups() > 0);
	}

	[Fact]
	public void HeartsByPatienceWaveBonusHarderWavesAndAWaveWithoutHeartsEndsTheGame()
	{
		using Game g = new Game();
		T[] gold = { T.GoldBottleBlue, T.GoldBottleGreen, T.GoldBottlePurple };
		// Gold bottles are put in cells 0, 2 and 4 of a board with no move, so only the taps
		// change it.
		Continue(g, With(NoMoveBoard(), (0, gold[0]), (2, gold[1]), (4, gold[2])), new[] { 0.95f, 0.7f, 0.2f }, p => Owns(p, gold));
		M3Customer[] customers = g.scene.customers;
		// a gold bottle fills the order of its colour at once
		foreach (T t in gold)
			Tap(g, t);
		g.host.Wait(1f);
		All(customers, c => True(c.ready));
		int score = g.scene.scoreKeeper.score;
		using (var seen = new Events())
		{
			foreach (M3Customer c in customers)
				Deliver(g, c);
			// Patience 0.95, 0.7 and 0.2 give 4, 3 and 1 hearts.
			Equal(new[] { 4, 3, 1 }, seen.Of<ItemDeliveredArgs>().Select(d => d.numHearts));
			g.host.Wait(2f);
			// the bonus is by the fewest hearts (one); the next wave wants more, sooner
			WaveEndedArgs wave = seen.Of<WaveEndedArgs>().Single();
			Equal((3, 1), (wave.numServed, wave.minHearts));
			// 250, 150 and 50 for the deliveries, plus 1000 for the wave.
			Equal(250 + 150 + 50 + 1000, g.scene.scoreKeeper.score - score);
			Equal((1, 1.0f), (M3Customer.levelsComplete, g.scene.match3.patienceModifier));
			All(customers, c => Equal((7, false), (c.tilesToCollect, c.ready || c.served)));
		}

		// nobody served: every customer fails, the game is over
		g.host.frameTime = 0.25f;
		g.host.Wait(30f);
		All(customers, c => InRange(c.patience, 0.01f, 0.5f));
		True(g.scene.match3.gameObject.active);
		g.host.Wait(20f);
		False(g.scene.match3.gameObject.active);
		True(g.scene.menu.goGameOver.active);
	}

	// ---- special tiles ----

	[Fact]
	public void OwnedSpecialTilesDropAreTappedAndRunOut()
	{
		using Game g = new Game();
		Owns(g.scene.prefHelper, Tapped);
		NewChallenge(g);
		int taps = 0;
		// At most 15 moves. The test stops once three special tiles have been tapped.
		for (int move = 0; move < 15 && taps < 3; move++)
		{
			Play(g, () => Find(g, Special) >= 0, 1);
			// Taps every special tile now on the board before the next move.
			for (int i = Find(g, Special); i >= 0; i = Find(g, Special), taps++)
			{
				T type = Board(g)[i].Value;
				using (var seen = new Events())
				{
					g.host.TapCell(i / 6, i % 6);
					Equal((i / 6, i % 6), seen.Destroyed(Kind.Activated).Single());
				}
				// One of each was owned, so a single tap uses the tile up.
				Equal(0, g.scene.tileTemplates[(int)type].limit);
				Settle(g);
			}
		}
		True(taps >= 3);

		// a player whose special tiles are all used up gets none
		g.host.Execute("key escape");
		// Clears the purchases from Heart onward, the same range as Tapped. This holds only while
		// those types stay consecutive.
		Array.Clear(g.scene.prefHelper.storePurchasedTiles, (int)T.Heart, Tapped.Length);
		NewChallenge(g);
		for (int move = 0; move < 8; move++)
		{
			Play(g, () => false, 1);
			Equal(-1, Find(g, Special));
		}
	}

	[Fact]
	public void EachSpecialTileTappedDoesItsPart()
	{
		using Game g = new Game();
		T[] specials = { T.X3, T.X2, T.Snowflake, T.Candy, T.Heart, T.GoldBagSmall, T.LightningBolt, T.FireCrystal, T.Star };
		// The first eight specials go to cells 0-7 and the Star to cell 11. The FireCrystal is
		// then in cell 7, at (1,1), so all eight of its neighbours are on the board.
		Continue(g, With(ComboBoard(), specials.Select((t, i) => (i < 8 ? i : 11, t)).ToArray()), new[] { 0.3f, 1f, 1f }, p => Owns(p, specials));
		Scene s = g.scene;
		Tap(g, T.X3);
		Tap(g, T.X2);
		// The larger multiplier holds: after X3 and X2 the scale is 3, not 6.
		Equal(3, s.shop.pointScale);

		// snow freezes the shop: patience stays while it lasts
		Tap(g, T.Snowflake);
		float patience = s.customers[0].patience;
		g.host.Wait(1f);
		True(s.shop.IsFrozen && s.customers[0].selected.customer.freezeEffect.renderer.enabled);
		Equal(patience, s.customers[0].patience);

		// candy: a heart of patience for every customer; a heart: one for the meter
		Tap(g, T.Candy);
		// Customer 0 started at patience 0.3, which is 1.2 hearts. Candy adds one heart to the
		// whole hearts, giving 0.5. Customer 1 stays at 1, the cap.
		Equal((1f, 1f), (s.customers[0].patience * 4 - (int)(patience * 4), s.customers[1].patience));
		Tap(g, T.Heart);
		Equal(1, s.heartMeter.numHearts);

		int gold = s.goldKeeper.gold, crystals = s.crystalKeeper.crystals;
		Tap(g, T.GoldBagSmall);
		InRange(s.goldKeeper.gold - gold, 20, 50);
		AwardBonusArgs.GiveBonus(s.match3, 0, 0, 2, null);   // a bonus in crystals alone
		Equal(crystals + 2, s.crystalKeeper.crystals);
		Tap(g, T.LightningBolt);
		Equal(1.25f, s.match3.animSpeedModifier);

		// a bomb burns its eight neighbours
		using (var seen = new Events())
		{
			int b = Find(g, t => t == T.FireCrystal), r = b / 6, c = b % 6;
			Tap(g, T.FireCrystal);
			// The neighbours, row by row, with the centre (k = 4) left out. The order must match
			// the order destroyed.
			Equal(Enumerable.Range(0, 9).Where(k => k != 4).Select(k => (r - 1 + k / 3, c - 1 + k % 3)), seen.Destroyed(Kind.OtherDestroyed));
		}

		// a star makes moves by itself
		using (var seen = new Events())
		{
			Tap(g, T.Star);
			g.host.Wait(4f);
			True(seen.Of<MatchMadeArgs>().Count() >= 3);
		}
		All(specials, t => Equal(0, s.tileTemplates[(int)t].limit));
		g.host.Wait(3f);
		False(s.shop.IsFrozen);
	}

	// ---- the dragon ----

	[Fact]
	public void DragonFillsWithMatchesLevelsAndBurnsWhereDropped()
	{
		using Game g = new Game();
		NewChallenge(g);
		M3Pet pet = g.scene.match3.currPet;
		False(pet.collider.enabled);
		Sounds.Clear();
		Play(g, () => pet.Level >= 1);
		True(pet.collider.enabled && pet.levelDisplay.renderer.enabled);
		Contains("dragonLevel @1", Sounds);
		int level = pet.Level;
		using (var seen = new Events())
		{
			g.host.DragPet(2, 3);
			var burnt = seen.Destroyed(Kind.PetDestroyed).ToList();
			Equal((2, 3), burnt[0]);
			// Level 1 burns only the drop cell, and the levels above it burn four.
			Equal(level == 1 ? 1 : 4, burnt.Count);
			NotNull(GameObject.Find("FX_dragonfire(Clone)"));
		}
		Equal(0, pet.Level);
		False(pet.collider.enabled);
		Contains("logEvent(Used pet, {Pet Level=" + level + ", Pet Type=Dragon})", FlurryAgent.Calls);
		Settle(g);
		DoesNotContain(null, Board(g));
	}

	[Fact]
	public void DragonLevelsBurnTheirPatterns()
	{
		using Game g = new Game();
		foreach (int level in new[] { 5, 10 })
		{
			// Three saved points per level, so 15 gives level 5. Each pass continues a fresh save
			// on the same prefs file.
			Continue(g, ComboBoard(), null, p => p.savePetLevel = level * 3);
			Equal(level, g.scene.pet.Level);
			using (var seen = new Events())
			{
				// level 5 burns the row, level 10 the whole board (and fills every order)
				g.host.DragPet(2, 3);
				var burnt = seen.Destroyed(Kind.PetDestroyed).ToList();
				Equal(level == 5 ? 6 : 36, burnt.Distinct().Count());
				True(burnt.All(d => level == 10 || d.Item1 == 2));
			}
			g.host.Wait(1f);
			All(g.scene.customers, c => Equal(level == 10, c.ready));
		}
	}

	// ---- the heart meter ----

	[Fact]
	public void HeartMeterFillsAndDraggedUpGivesEveryCustomerPatience()
	{
		using Game g = new Game();
		T[] hearts = { T.Heart, T.HeartSilver, T.HeartGold };
		Continue(g, With(NoMoveBoard(), (0, hearts[0]), (2, hearts[1]), (4, hearts[2])), new[] { 0.5f, 0.3f, 1f }, p => Owns(p, hearts));
		M3HeartMeter meter = g.scene.heartMeter;
		Tap(g, T.Heart);
		Equal(1, meter.numHearts);
		True(meter.bar.renderer.enabled && !meter.collider.enabled);
		// a meter not full takes no touch: no patience given, the heart stays
		float[] patience = g.scene.customers.Select(c => c.patience).ToArray();
		Equal("nothing there to drag\n", g.host.Execute("heart"));
		Equal(patience, g.scene.customers.Select(c => c.patience));
		Equal(1, meter.numHearts);
		Tap(g, T.HeartSilver);
		// A silver heart adds 4 and a gold one 3. The meter is full at 8.
		Equal(5, meter.numHearts);
		Sounds.Clear();
		Tap(g, T.HeartGold);
		Equal(8, meter.numHearts);
		True(meter.top.renderer.enabled && meter.collider.enabled);
		Contains("heartsFull @1", Sounds);

		g.host.DragHeartMeter();
		All(g.scene.customers, c => InRange(c.patience, 0.98f, 1f));
		Equal(0, meter.numHearts);
		False(meter.collider.enabled);
		Contains("heartsToCustomers @1", Sounds);
		Contains("logEvent(Used full heart bar)", FlurryAgent.Calls);
		// hearts fly to the customers and go
		GameObject fly = GameObject.Find("FX_heart_fill_customers(Clone)");
		True(fly != null && fly.renderer.enabled);
		g.host.Wait(1.5f);
		False(fly);
	}

	// ---- back tiles ----

	/// Continues the combo board with this back tile in use and every space marked but the combo's.
	static void AllButTheComboMarked(Game g, Back type, float patience = 1f)
	{
		Continue(g, ComboBoard(), new[] { patience, patience, patience }, p =>
		{
			// Marks 29 of the 36 spaces. The combo's swap marks the last seven.
			p.saveBoardMarks = Enumerable.Range(0, 36).Select(i => !ComboCells.Contains(i)).ToArray();
			p.storePurchasedBackgroundTiles[(int)type] = true;
			p.storeActiveBackgroundTile = (int)type;
		});
	}

	static bool Marked(Game g, int i) => g.scene.match3.GetGridSpace(i / 6, i % 6).IsMarkedOrMarking;

	[Fact]
	public void MatchesMarkTheBackTilesAndAllMarkedFlipsTheBoard()
	{
		using Game g = new Game();
		NewChallenge(g);
		Equal(0, Count(i => Marked(g, i)));
		using (var seen = new Events())
		{
			Swap(g, (line, colour) => line >= 3);
			Settle(g);
			foreach (MatchMadeArgs m in seen.Of<MatchMadeArgs>())
				for (int i = 0; i < m.size; i++)
					True(Marked(g, (m.row + (m.horizontal ? 0 : i)) * 6 + m.col + (m.horizontal ? i : 0)));
		}

		// the heart tile: when the last spaces are marked the board flips: a heart, full patience
		AllButTheComboMarked(g, Back.Heart, 0.3f);
		Equal(29, Count(i => Marked(g, i)));
		g.host.Swap(2, 2, "down");
		Settle(g);
		Equal(1, g.scene.heartMeter.numHearts);
		All(g.scene.customers, c => InRange(c.patience, 0.98f, 1f));
		// After the flip, the marks start over.
		True(Count(i => Marked(g, i)) < 29);
	}

	[Fact]
	public void BackTilesFlippedRunTheirEffects()
	{
		using Game g = new Game();
		// star: every bottle burns and every order is filled
		AllButTheComboMarked(g, Back.Star);
		using (var seen = new Events())
		{
			g.host.Swap(2, 2, "down");
			Settle(g);
			Equal(36, seen.Destroyed(Kind.OtherDestroyed).Count());
		}
		g.host.Wait(1f);
		All(g.scene.customers, c => True(c.ready));

		// snow: the shop freezes
		AllButTheComboMarked(g, Back.Snowflake);
		g.host.Swap(2, 2, "down");
		Settle(g);
		True(g.scene.shop.IsFrozen);

		// a plain tile: a bonus
		AllButTheComboMarked(g, Back.NormalDarkBrown);
		using (var seen = new Events())
		{
			g.host.Swap(2, 2, "down");
			Settle(g);
			Equal(500 + seen.Earned(g.scene.scoreKeeper, "Score"), g.scene.scoreKeeper.score);
		}
	}

	// ---- a locked board ----

	[Fact]
	public void BoardWithNoMoveLocksAndStirOrShakeUnlocksAndRefillsIt()
	{
		using Game g = new Game();
		foreach (string unlock in new[] { "Stir", "Shake" })
		{
			Sounds.Clear();
			Continue(g, NoMoveBoard());
			Match3 m3 = g.scene.match3;
			Equal(Match3.Match3State.Locked, m3.curState);
			True(m3.crashDisplay.renderer.enabled);
			Contains("lock @1", Sounds);
			// A swap on a locked board must leave it locked.
			g.host.Swap(0, 0, "right");
			Equal(Match3.Match3State.Locked, m3.curState);
			T?[] locked = Board(g);

			g.host.Execute(unlock);
			Contains("unlock @1", Sounds);
			False(m3.crashDisplay.renderer.enabled);
			Contains("logEvent(Cauldron Crash, {Unlock Method=" + unlock + "})", FlurryAgent.Calls);
			Settle(g);
			Equal(Match3.Match3State.Stable, m3.curState);
			DoesNotContain(null, Board(g));
			NotEqual(locked, Board(g));
			True(Swap(g, (line, colour) => line >= 3));
		}
	}

	// ---- game over ----

	[Fact]
	public void GameOverCountsUpPaysWalletAndQuestAndTakesTheHighScoreName()
	{
		using Game g = new Game();
		// saved at 9,900 points with impatient customers; the first quest is 10,000 points
		Continue(g, ComboBoard(), new[] { 0.1f, 0.1f, 0.1f }, p =>
		{
			p.saveScore = 9900;
			p.saveGold = 120;
			p.saveCrystals = 3;
			// Gold held before this game, into which the game's gold is paid at the end.
			p.storeGold = 1000;
		});
		PrefHelper prefs = g.scene.prefHelper;
		Equal(1, prefs.currGoal);
		g.host.Swap(2, 2, "down");
		Settle(g);
		int score = g.scene.scoreKeeper.score, gold = g.scene.goldKeeper.gold, crystals = g.scene.crystalKeeper.crystals;
		// The combo lifts the score past the first quest's 10,000 points.
		True(score >= 10000 && gold > 120 && g.scene.questTracker.currGoalComplete);

		g.host.frameTime = 0.1f;
		// Up to 10 seconds of play for the impatient customers to run out.
		for (int i = 0; i < 100 && !g.scene.menu.goGameOver.active; i++)
			g.host.Wait(0.1f);
		True(g.scene.menu.goGameOver.active);
		False(g.scene.match3.gameObject.active || prefs.saveExists);
		Equal((1000 + gold, crystals), (prefs.storeGold, prefs.storeCrystals));
		g.host.Wait(1f);
		// One second in, the counter is still counting up.
		InRange(Counter("GameScore"), 1, score - 1);
		g.host.Wait(7f);
		Equal((score, gold, crystals), (Counter("GameScore"), Counter("GameGold"), Counter("GameCrystals")));
		// the quest's reward is paid, the next quest comes up
		Equal((1000 + gold + 750, crystals + 1, 2), (prefs.storeGold, prefs.storeCrystals, prefs.currGoal));
		Equal((prefs.storeGold, prefs.storeCrystals), (Counter("TotalGold"), Counter("TotalCrystals")));

		// a high score: the name is asked and entered in the table
		True(TouchScreenKeyboard.Current != null && TouchScreenKeyboard.Current.active);
		g.host.Execute("type Annie");
		Equal(("Annie", N(score)), (g.scene.highScores.names[0].text, g.scene.highScores.scores[0].text));
	}

	// ---- analytics ----

	[Fact]
	public void GamesReportTheirStartLeaveAndEndToFlurry()
	{
		using Game g = new Game();
		NewChallenge(g);
		True(Flurry("logTimedEvent(Start new game)"));
		g.host.Execute("key escape");
		True(Flurry("endTimedEvent(Start new game)"));
		False(Flurry("logEvent(Game Over"));
		g.host.Execute("press ContinueButton");
		True(Flurry("logTimedEvent(Continue existing game)"));
		g.host.frameTime = 0.25f;
		for (int i = 0; i < 80 && !g.scene.menu.goGameOver.active; i++)
			g.host.Wait(1f);
		True(Flurry("logEvent(Game Over, {Level Reached=0, Pet Used=Dragon, Back Tile Used=NormalDarkBrown"));
		foreach (string e in new[] { "Game Over (Special Tiles Used), {Heart Used=False", "EOG Gold Earned, {Gold Earned=0-50}", "EOG Crystals Earned, {Crystals Earned=0}", "EOG Score Earned, {Score Earned=0-10000}" })
			True(Flurry("logEvent(" + e), e);
		True(Flurry("endTimedEvent(Continue existing game)"));
	}

	// ---- a second game ----

	[Fact]
	public void SecondGameAfterOneLeftWithTilesInFlightPlaysAsTheFirst()
	{
		using Game g = new Game();
		NewChallenge(g);
		g.scene.customers.First(c => Swap(g, (line, colour) => line >= 3 && colour == c.selected.type));
		// Leaves the game while the matched tiles are still flying.
		g.host.Wait(0.15f);
		g.host.Execute("key escape");
		NewChallenge(g);
		Match3 m3 = g.scene.match3;
		TileData[] templates = g.scene.tileTemplates;
		Equal(Potions, m3.activeCustomers.Select(t => t.type).OrderBy(t => t));
		All(m3.activeCustomers, t => Same(templates[(int)t.type], t));
		for (int i = 0; i < 36; i++)
			Same(templates[(int)Board(g)[i]], m3.GetGridSpace(i / 6, i % 6).TileType);
		Equal(0, g.scene.scoreKeeper.score);
		All(g.scene.customers, c => Equal(0, c.collectedTiles));
		// the help overlay listens once, not once a game
		Delegate matchMade = (Delegate)typeof(Match3).GetField("MatchMade", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		Single(matchMade.GetInvocationList(), d => d.Target == g.scene.helpOverlay);
		using (var seen = new Events())
		{
			True(Swap(g, (line, colour) => line >= 3));
			Settle(g);
			Equal(seen.Earned(g.scene.scoreKeeper, "Score"), g.scene.scoreKeeper.score);
		}
	}
}
