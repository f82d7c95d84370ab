// Story mode (the map, a level played to its end, stars, awards, the win screen) and saving a game
// to continue it after a restart, played through the scene's buttons and board.
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenmetor.Localization;

/// <summary>
/// Each test builds its own Game in a using block, drives it only through host commands (Execute,
/// Press, Wait, Swap, TapCell, Stir, Show), and then checks scene objects, recorded animations and
/// sounds, and the values kept in PlayerPrefsX.
/// </summary>
public class StoryTests
{
    // ---- a player at the board ----

    /// The swap that makes the longest match, of a colour a customer waits for if it can.
    static bool FindSwap(Match3 m3, out int row, out int col, out string dir)
    {
        // Copies the board into a plain array of tile types. Tiles that act on a tap
        // (clickTapActivate) and empty spaces become null, so they never join a match.
        TileData[,] t = new TileData[m3.rows, m3.cols];
        for (int i = 0; i < t.Length; i++)
        {
            // Cell index i maps to row i / cols and column i % cols. With 8 columns, i = 19 is row
            // 2, column 3.
            TileData type = m3.GetGridSpace(i / m3.cols, i % m3.cols).TileType;
            t[i / m3.cols, i % m3.cols] = (type != null && !type.clickTapActivate) ? type : null;
        }
        int best = 0;
        row = col = 0;
        dir = null;
        // Each cell is tried twice: an even i swaps it with its right neighbour and an odd i with
        // the cell below, so the loop runs over twice the cell count.
        for (int i = 0; i < t.Length * 2; i++)
        {
            // With 8 columns, i = 21 is cell 10 (row 1, column 2) and, being odd, pairs it with
            // row 2, column 2. i = 20 pairs the same cell with row 1, column 3.
            int r = i / 2 / m3.cols, c = i / 2 % m3.cols, r2 = r + i % 2, c2 = c + 1 - i % 2;
            // A swap past the last row or column has no partner and is skipped.
            if (r2 >= m3.rows || c2 >= m3.cols)
                continue;
            (t[r, c], t[r2, c2]) = (t[r2, c2], t[r, c]);
            // Both swapped cells are scored while the array holds the swap, and the next line
            // swaps them back so later tries see the real board.
            int score = Score(m3, t, r, c) + Score(m3, t, r2, c2);
            (t[r, c], t[r2, c2]) = (t[r2, c2], t[r, c]);
            // Only a strictly higher score replaces the best. On a tie the first swap found wins,
            // scanning row by row, left to right, with right before down.
            if (score > best)
            {
                best = score;
                (row, col, dir) = (r, c, i % 2 == 0 ? "right" : "down");
            }
        }
        // best starts at 0, so false means no swap on the board makes any match.
        return best > 0;
    }

    /// <summary>
    /// Scores a cell by the runs of its type that pass through it, counting the cell itself in both
    /// directions.
    /// </summary>
    static int Score(Match3 m3, TileData[,] t, int r, int c)
    {
        TileData type = t[r, c];
        int h = 1, v = 1;
        // The loops compare types with ==, so a run of empty (null) cells would also be counted;
        // the next line gives such a cell 0.
        for (int i = c - 1; i >= 0 && t[r, i] == type; i--) h++;
        for (int i = c + 1; i < m3.cols && t[r, i] == type; i++) h++;
        for (int i = r - 1; i >= 0 && t[i, c] == type; i--) v++;
        for (int i = r + 1; i < m3.rows && t[i, c] == type; i++) v++;
        // A direction counts only from three tiles up, and both directions add. An L shape with h
        // = 3 and v = 4 scores 7, while h = 2 and v = 2 scores 0.
        int n = type == null ? 0 : (h >= 3 ? h : 0) + (v >= 3 ? v : 0);
        // A match of a colour that some customer still waits for (not ready, not served) gets 10
        // more. A plain three for a customer (13) therefore beats a plain five (5).
        return n == 0 ? 0 : n + (m3.customers.Any(cu => cu.selected == type && !cu.ready && !cu.served) ? 10 : 0);
    }

    /// Plays as a player would: delivers finished orders, taps special tiles, makes the best match,
    /// stirs a locked board, until done() or the time.
    static void Play(Game game, float seconds, Func<bool> done)
    {
        // The loop ends when done() holds or the given seconds of game time have passed. Each pass
        // ends with a 0.1 s Wait before both are checked again.
        Match3 m3 = game.scene.match3;
        for (float end = Time.time + seconds; Time.time < end && !done(); )
        {
            // Customers are numbered from 1 in the deliver command, so customers[0] is "deliver
            // 1".
            for (int i = 0; i < m3.customers.Length; i++)
            {
                if (m3.customers[i].ready)
                    game.host.Execute("deliver " + (i + 1));
            }
            if (game.scene.helpOverlay.textDismiss.active)
                game.host.Press("HelpDismiss");     // the tutorial's text covers the board till tapped away
            // The returned row and column are read only when the first entry is 0 or more.
            int[] special = m3.FindSpecialTile();
            // A special tile is tapped before any swap is tried, and only on a Stable board. A
            // Locked board is stirred. In any other state the pass only waits.
            if (m3.curState == Match3.Match3State.Stable && special[0] >= 0)
                game.host.TapCell(special[0], special[1]);
            else if (m3.curState == Match3.Match3State.Stable && FindSwap(m3, out int r, out int c, out string dir))
                game.host.Swap(r, c, dir);
            else if (m3.curState == Match3.Match3State.Locked)
                game.host.Stir();
            game.host.Wait(0.1f);
        }
    }

    /// <summary>
    /// Game over counts only once its page is up and the board's root is hidden; the page alone is
    /// not enough.
    /// </summary>
    static bool GameOverShown(Game game)
    {
        return game.scene.menu.goGameOver.active && !game.scene.match3Root.active;
    }

    /// <summary>
    /// Yes on the new game question leads to the story map, while the tests that press No reach the
    /// challenge game.
    /// </summary>
    static void OpenStoryMap(Game game)
    {
        game.host.Execute("press NewGameButton");
        game.host.Execute("press YesButton");
        game.host.Execute("wait 1");
    }

    /// Plays the running level to its end, then lets the game over page count up.
    static void PlayToGameOver(Game game, float seconds = 400f)
    {
        // The default limit is 400 s. If the page does not appear by then, the Assert fails the
        // test.
        Play(game, seconds, () => GameOverShown(game));
        Assert.True(GameOverShown(game));
        // The 8 s let the game over page finish counting up before its labels are read.
        game.host.Wait(8f);
    }

    /// <summary>
    /// Used to count the shown star icons.
    /// </summary>
    static int ActiveCount(GameObject[] objects)
    {
        return objects.Count(o => o.active);
    }

    /// A player who reached a story level in an earlier run (the prefs the game keeps).
    static void ReachedStoryLevel(Game game, int level, int[] stars)
    {
        // Written before game.Start so the started game loads them. The level is the 0-based index
        // of the furthest level reached: 1 means level 2. The stars array has one entry per level.
        PlayerPrefsX.SetInt("saveStoryLevel", level);
        PlayerPrefsX.SetIntArray("saveStoryStars", stars);
        game.Start();
    }

    [Fact]
    public void TheStoryMapShowsItsPagesLevelsAndTheSelectedLevelsGoals()
    {
        // A fresh game with no progress: only level 1 is open and no stars are earned.
        using (Game game = new Game())
        {
            OpenStoryMap(game);
            MapScreen map = game.scene.map;
            // Flattens the pages into one array indexed by level number minus one. Page 0 holds
            // items 0 to 11, so items[12] is the farm's first level.
            StoryLevelItem[] items = map.pages.SelectMany(p => p.levels).ToArray();
            Assert.Equal(Language.Get("MAP_VILLAGE"), map.mapHeaderText.text);
            Assert.Equal("0/36", map.starCountText.text);
            // One dot per page, with the current page's dot filled.
            Assert.Equal(new[] { "story_pagedots_filled", "story_pagedots_empty", "story_pagedots_empty", "story_pagedots_empty" },
                map.pageDots.Select(d => d.GetComponent<UISprite>().spriteName));
            Assert.False(map.LeftScrollArrow.active);
            Assert.True(map.RightScrollArrow.active);
            // the first level is open, the others locked; the map's last level shows its award
            Assert.False(items[0].goLock.active);
            // The level after the last reached one is locked.
            Assert.True(items[1].goLock.active);
            Assert.Equal(0, ActiveCount(items[0].goStars));
            // items[11] is level 12, the village page's last level, which carries the award alert.
            Assert.True(items[11].goAlert.active);
            Assert.False(items[10].goAlert.active);

            // a locked level cannot be chosen; the open one shows its goals
            game.host.Execute("press Level2");
            // selectedLevel is 0-based and stays on level 1, since pressing a locked level changes
            // nothing.
            Assert.Equal(0, StoryLevelItem.selectedLevel);
            Assert.False(items[1].goSelectHighlight.active);
            game.host.Execute("press Level1");
            Assert.True(items[0].goSelectHighlight.active);
            MapScreen.LevelRequirements goals = map.levels[0];
            // Show returns the screen as text lines of the form "[Name] text".
            string shown = game.host.Show();
            Assert.Contains("[RequiredLevel] 1\n", shown);
            Assert.Contains("[Required1StarGold] " + goals.OneStar.Gold + "\n", shown);
            Assert.Contains("[Required2StarCustomers] " + goals.TwoStar.Customers + "\n", shown);
            Assert.Contains("[Required3StarCrystals] " + goals.ThreeStar.Crystals + "\n", shown);
            string description = MapScreen.GetCurrentLevelDescription();
            Assert.Contains("Customers: " + goals.OneStar.Customers + "\nGold: " + goals.OneStar.Gold + "\n\n", description);
            // A goal of zero crystals is left out of the description, not shown as 0.
            Assert.DoesNotContain("Crystals: 0", description);
            Assert.EndsWith("Gold: " + goals.ThreeStar.Gold + "\nCrystals: " + goals.ThreeStar.Crystals + "\n", description);

            // the rules and the village's story, each back to the map
            game.host.Execute("press NextLevelButton");
            Assert.Contains("[TextBox] " + Language.Get("STORY_MODE_RULES").Replace("\n", " / "), game.host.Show());
            Assert.False(map.MapContentRoot.active);
            game.host.Execute("press NextLevelButton");
            Assert.True(map.MapContentRoot.active);
            // The Replay button shows the page's story, MAIN_INTRO for the village, and a second
            // press returns to the map.
            game.host.Execute("press ReplayLevelButton");
            Assert.Equal(Language.Get("MAIN_INTRO"), map.TextBox.text);
            game.host.Execute("press ReplayLevelButton");
            Assert.True(map.MapContentRoot.active);

            // the farm's page is locked: its levels and its story
            game.host.Execute("press NextPageButton");
            Assert.Equal(Language.Get("MAP_FARM"), map.mapHeaderText.text);
            Assert.Equal("story_pagedots_filled", map.pageDots[1].GetComponent<UISprite>().spriteName);
            Assert.True(map.LeftScrollArrow.active);
            Assert.True(items[12].goLock.active);
            // A locked page shows its Replay button with the locked sprite, and pressing it opens
            // no text.
            Assert.Equal("button_blank_locked", game.scene.menu.ReplayLevelButton.GetComponent<UIImageButton>().normalSprite);
            game.host.Execute("press ReplayLevelButton");
            Assert.True(map.MapContentRoot.active);
            Assert.False(map.textRoot.active);
            game.host.Execute("press NextPageButton");
            game.host.Execute("press NextPageButton");
            Assert.Equal(Language.Get("MAP_CASTLE"), map.mapHeaderText.text);
            Assert.False(map.RightScrollArrow.active);
            // The castle, the last page, hides the right arrow and uses its own background.
            Assert.Equal("map_bgrd_castle", game.scene.menu.goStaticStoreBackground.GetComponent<UISprite>().spriteName);

            game.host.Execute("press BackButton");
            Assert.False(map.gameObject.active);
            Assert.True(game.scene.menu.goMainButtons.active);
        }
    }

    [Fact]
    public void AStoryLevelRunsOnTheClockAndItsStarsUnlockTheNextLevel()
    {
        using (Game game = new Game())
        {
            Scene scene = game.scene;
            Match3 m3 = scene.match3;
            MapScreen.LevelRequirements goals = scene.map.levels[0];
            OpenStoryMap(game);
            game.host.Execute("press NewGameBigButton");
            game.host.Wait(1f);
            Assert.Equal("Lvl 1", m3.levelDisplay.GetComponent<UILabel>().text);
            // One second has passed since the start, so the clock reads between the level's time
            // minus 1.5 and minus 0.5.
            Assert.InRange(scene.timerBar.TimeLeft, goals.time - 1.5f, goals.time - 0.5f);
            Assert.Equal(goals.OneStar.Gold.ToString(), scene.starRequirementsInGame.goldLevels[0].text);

            // the in-game drop-down lists the same goals, row by row
            MapScreen.SetupInGamePopupRequirements(scene.requirementsPopup);
            Assert.True(scene.requirementsPopup.rootStoryInfo.active);
            Assert.Equal(new[] { goals.OneStar.Gold, goals.OneStar.Crystals, goals.OneStar.Customers,
                                 goals.TwoStar.Gold, goals.TwoStar.Crystals, goals.TwoStar.Customers,
                                 goals.ThreeStar.Gold, goals.ThreeStar.Crystals, goals.ThreeStar.Customers }.Select(n => n.ToString()),
                scene.requirementsPopup.requirements.Select(l => l.text));

            // each star is announced once gold, crystals and customers all pass it
            Animation.Played.Clear();
            AudioSource.Played.Clear();
            // Plays until the first star's animation, which comes with a trumpet sound.
            Play(game, goals.time, () => Animation.Played.Contains("requirements_ingame_1Star"));
            Assert.True(m3.goldKeeper.gold >= goals.OneStar.Gold && M3Customer.customersServedLastGame >= goals.OneStar.Customers);
            Assert.Contains(AudioSource.Played, p => p.StartsWith("trumpets"));
            Assert.DoesNotContain("requirements_ingame_3Stars", Animation.Played);

            // the shop closes when the time is up; the customers still there are served, then the level ends
            Play(game, goals.time, () => m3.storyModeEndGame);
            Assert.True(scene.timerBar.TimeLeft <= 0f);
            Assert.Equal("opensign_out", Animation.Played.Last(n => n.StartsWith("opensign")));
            Assert.False(GameOverShown(game));
            Assert.Contains(m3.customers, c => c.selected != null);
            PlayToGameOver(game);
            // Each star is announced once and in order, with no repeats over the whole level.
            Assert.Equal(new[] { "requirements_ingame_1Star", "requirements_ingame_2Stars", "requirements_ingame_3Stars" },
                Animation.Played.Where(n => n.StartsWith("requirements_ingame_")).ToArray());

            // the stars, saved, and the story's game over page with the goals
            PrefHelper prefs = scene.prefHelper;
            // Recomputes the stars of level index 0 from the saved gold, the saved crystals and
            // the served count.
            int stars = MapScreen.GetLevelStars(0, prefs.saveGold, prefs.saveCrystals, M3Customer.customersServedLastGame);
            Assert.Equal(3, stars);
            // The reached level advances to index 1, the next level.
            Assert.Equal(1, PlayerPrefsX.GetInt("saveStoryLevel"));
            Assert.Equal(3, PlayerPrefsX.GetIntArray("saveStoryStars")[0]);
            MainMenuManager menu = scene.menu;
            Assert.Equal(Language.Get("GAMEOVER_STORY_END3"), menu.gameOverTopLabel.text);
            Assert.Equal("Level 1", menu.gameOverLevelNum.text);
            Assert.Equal(3, ActiveCount(menu.gameOverStars));
            Assert.True(menu.gameOverStoryModeRoot.active);
            Assert.False(menu.gameOverChallengeModeRoot.active);
            StoryModeGameOverPage page = menu.gameOverStoryInfo;
            Assert.Equal(prefs.saveGold.ToString(), page.gold.text);
            Assert.Equal(M3Customer.customersServedLastGame.ToString(), page.customers.text);
            Assert.Equal(goals.ThreeStar.Gold.ToString(), page.goldRequired.text);
            // With three stars there is no higher goal to show, and level 1 gives no award.
            Assert.False(page.nextGoalsGroup.active);
            Assert.False(menu.gameStoryModeAward.active);
            Assert.True(menu.NextLevelButton.active);

            // Next: the map with the next level chosen, the first one done with its stars
            game.host.Execute("press NextLevelButton");
            // Next returns to the map with the next level (index 1) selected and open.
            StoryLevelItem[] items = scene.map.pages[0].levels;
            Assert.Equal(1, StoryLevelItem.selectedLevel);
            Assert.True(items[0].goComplete.active);
            Assert.Equal(3, ActiveCount(items[0].goStars));
            Assert.False(items[1].goLock.active);
            Assert.True(items[1].goSelectHighlight.active);
            Assert.Equal("3/36", scene.map.starCountText.text);
            game.host.Execute("press NewGameBigButton");
            game.host.Wait(1f);
            Assert.Equal("Lvl 2", m3.levelDisplay.GetComponent<UILabel>().text);
            Assert.InRange(scene.timerBar.TimeLeft, scene.map.levels[1].time - 1.5f, scene.map.levels[1].time - 0.5f);
            // Escape leaves the level.
            game.host.Execute("key escape");    // left, so that its clock stops with this scene
        }
    }

    [Fact]
    public void AFailedReplayKeepsTheStarsAndTheProgressAndShowsTheFirstStarsGoals()
    {
        using (Game game = new Game())
        {
            // One entry per level: level 1 was won earlier with 2 stars.
            int[] stars = new int[48];
            stars[0] = 2;
            ReachedStoryLevel(game, 1, stars);
            Scene scene = game.scene;
            OpenStoryMap(game);
            Assert.Equal(1, StoryLevelItem.selectedLevel);
            // The map's star count sums the saved stars.
            Assert.Equal("2/36", scene.map.starCountText.text);
            Assert.Equal(2, ActiveCount(scene.map.pages[0].levels[0].goStars));
            game.host.Execute("press Level1");
            game.host.Execute("press NewGameBigButton");
            game.host.Wait(1f);
            Assert.Equal("Lvl 1", scene.match3.levelDisplay.GetComponent<UILabel>().text);

            // no move made: the time runs out, the customers leave unserved
            game.host.Wait(scene.map.levels[0].time + 60f);
            Assert.True(GameOverShown(game));
            game.host.Wait(8f);
            MainMenuManager menu = scene.menu;
            MapScreen.LevelRequirements goals = scene.map.levels[0];
            // A level with no stars hides Next and shows the first star's goals as the next
            // target.
            Assert.Equal(0, MapScreen.lastGameStars);
            Assert.Equal(Language.Get("GAMEOVER_STORY_END0"), menu.gameOverTopLabel.text);
            Assert.Equal(0, ActiveCount(menu.gameOverStars));
            Assert.False(menu.NextLevelButton.active);
            Assert.True(menu.ReplayLevelButton.active);
            StoryModeGameOverPage page = menu.gameOverStoryInfo;
            Assert.True(page.nextGoalsGroup.active);
            Assert.Equal(string.Format(Language.Get("NEXT_STARS_REQUIREMENTS"), 1), page.nextStarHeader.text);
            Assert.Equal(goals.OneStar.Gold.ToString(), page.nextLevelGold.text);
            // A failed replay keeps the reached level and the earlier, higher star count.
            Assert.Equal(1, PlayerPrefsX.GetInt("saveStoryLevel"));
            Assert.Equal(2, PlayerPrefsX.GetIntArray("saveStoryStars")[0]);

            // Replay starts the same level again at once
            game.host.Execute("press ReplayLevelButton");
            game.host.Wait(1f);
            Assert.True(scene.match3.storyMode);
            Assert.Equal("Lvl 1", scene.match3.levelDisplay.GetComponent<UILabel>().text);
            Assert.InRange(scene.timerBar.TimeLeft, goals.time - 1.5f, goals.time - 0.5f);
            game.host.Execute("key escape");
        }
    }

    [Fact]
    public void TheMapsLastLevelGivesItsAwardOnceAndOpensTheNextMapsStory()
    {
        using (Game game = new Game())
        {
            // Index 11 is level 12, the last village level, which has not been won yet.
            ReachedStoryLevel(game, 11, new int[48]);
            Scene scene = game.scene;
            OpenStoryMap(game);
            StoryLevelItem level12 = scene.map.pages[0].levels[11];
            Assert.Equal(11, StoryLevelItem.selectedLevel);
            Assert.True(level12.goAlert.active);
            // The Green Dragon is not owned before the award.
            Assert.False(scene.prefHelper.storePurchasedPets[(int)M3Pet.PetType.GreenDragon]);
            game.host.Execute("press NewGameBigButton");
            game.host.Wait(1f);
            PlayToGameOver(game);

            Assert.True(MapScreen.lastGameStars > 0);
            StoryModeAward award = scene.menu.gameStoryModeAward.GetComponent<StoryModeAward>();
            Assert.True(award.gameObject.active);
            Assert.Equal("Green Dragon", award.awardLabel.text);
            Assert.Equal("pet_greendragon", award.awardSprite.spriteName);
            // The award is added to the owned pets and saved as 1 at that pet type's index.
            Assert.True(scene.prefHelper.storePurchasedPets[(int)M3Pet.PetType.GreenDragon]);
            Assert.Equal(1, PlayerPrefsX.GetIntArray("storePurchasedPets")[(int)M3Pet.PetType.GreenDragon]);

            // Next: the farm's first level, and the farm's story is open now
            game.host.Execute("press NextLevelButton");
            // Next after the page's last level moves to index 12, the farm's first level, and
            // turns to its page.
            Assert.Equal(12, StoryLevelItem.selectedLevel);
            Assert.Equal(Language.Get("MAP_FARM"), scene.map.mapHeaderText.text);
            Assert.False(scene.map.pages[1].levels[0].goLock.active);
            game.host.Execute("press ReplayLevelButton");
            // The farm's story is now readable from its page.
            Assert.Equal(Language.Get("STORY_FARM"), scene.map.TextBox.text);
            game.host.Execute("press ReplayLevelButton");
            game.host.Execute("press PrevPageButton");
            // Once the award is given, level 12 no longer shows its alert.
            Assert.False(level12.goAlert.active);

            // played again, the level gives no second award
            game.host.Execute("press Level12");
            game.host.Execute("press NewGameBigButton");
            game.host.Wait(1f);
            PlayToGameOver(game);
            Assert.True(MapScreen.lastGameStars > 0);
            // A second win of the same level shows no award.
            Assert.False(award.gameObject.active);
        }
    }

    [Fact]
    public void TheLastLevelWonLeadsToTheWinScreen()
    {
        using (Game game = new Game())
        {
            // Index 47 is level 48, the castle page's last level.
            ReachedStoryLevel(game, 47, new int[48]);
            Scene scene = game.scene;
            // The Farmer Potion count before the level, so its award can be checked as one more.
            int farmers = scene.prefHelper.storePurchasedTiles[(int)TileData.TileType.BottleFarmer];
            OpenStoryMap(game);
            Assert.Equal(Language.Get("MAP_CASTLE"), scene.map.mapHeaderText.text);
            game.host.Execute("press NewGameBigButton");
            game.host.Wait(1f);
            Assert.Equal("Lvl 48", scene.match3.levelDisplay.GetComponent<UILabel>().text);
            PlayToGameOver(game);

            Assert.True(MapScreen.lastGameStars > 0);
            // After the last level there is no next one.
            Assert.False(scene.menu.NextLevelButton.active);
            Assert.Equal(farmers + 1, scene.prefHelper.storePurchasedTiles[(int)TileData.TileType.BottleFarmer]);
            Assert.Equal("Farmer Potion", scene.menu.gameStoryModeAward.GetComponent<StoryModeAward>().awardLabel.text);
            // Back from this game over leads to the challenge screen with the story's end text and
            // the win background.
            game.host.Execute("press BackButton");
            Assert.True(scene.menu.goChallengeScreen.active);
            Assert.Equal(Language.Get("STORY_END"), scene.menu.goChallengeModeText.text);
            Assert.True(scene.menu.winGameBackground.active);
            Assert.False(scene.menu.goGameOver.active);
        }
    }

    [Fact]
    public void ALevelWhoseClockEndsBeforeAGoneCustomerIsReplacedEndsAndTheNextLevelPlays()
    {
        using (Game game = new Game())
        {
            // a level left with 8 s on the clock and a board with no move: while it is locked no new
            // customer comes, and the first customer is about to leave
            ChallengeTests.Continue(game, ChallengeTests.NoMoveBoard(), new[] { 0.01f, 0.2f, 0.2f }, p =>
            {
                p.saveStoryModeActive = true;
                p.saveStoryTimerMax = 60f;
                p.saveStoryTimerCur = 8f;
            });
            Match3 m3 = game.scene.match3;
            Assert.Equal(Match3.Match3State.Locked, m3.curState);
            // The first customer's slot is already empty and stays empty while the board is
            // Locked.
            Assert.Null(m3.customers[0].selected);
            Assert.False(m3.storyModeEndGame);
            // The level still ends with its clock, even though the empty slot was never refilled.
            MenuTests.Until(game, () => GameOverShown(game), 30f);
            Assert.Null(m3.customers[0].selected);

            // the level after it (here the same again) starts with three customers
            game.host.Wait(8f);
            // The game over page needs its 8 s before Replay is pressed. The replayed level starts
            // with all three customers.
            game.host.Execute("press ReplayLevelButton");
            game.host.Wait(1f);
            Assert.Equal("Lvl 1", m3.levelDisplay.GetComponent<UILabel>().text);
            Assert.All(m3.customers, c => Assert.NotNull(c.selected));
            game.host.Execute("key escape");
        }
    }

    /// What Continue must bring back: the board with its marks, the customers, the counters.
    class Snapshot
    {
        /// <summary>
        /// One entry per cell: the tile type, plus "*" when the cell is marked or being marked.
        /// </summary>
        public string board;
        public string customers;
        public float[] patience;
        public int score, gold, crystals, hearts;

        public Snapshot(Match3 m3)
        {
            board = string.Join(",", Enumerable.Range(0, m3.rows * m3.cols).Select(i => m3.GetGridSpace(i / m3.cols, i % m3.cols))
                .Select(g => g.TileType.type + (g.IsMarkedOrMarking ? "*" : "")));
            // Each customer's wanted type and progress, such as collected/required.
            customers = string.Join(",", m3.customers.Select(c => c.selected.type + " " + c.collectedTiles + "/" + c.tilesToCollect));
            patience = m3.customers.Select(c => c.patience).ToArray();
            score = m3.scoreKeeper.score;
            gold = m3.goldKeeper.gold;
            crystals = m3.crystalKeeper.crystals;
            hearts = m3.heartMeter.numHearts;
        }

        public void AssertRestored(Match3 m3)
        {
            Snapshot now = new Snapshot(m3);
            Assert.Equal(board, now.board);
            Assert.Equal(customers, now.customers);
            for (int i = 0; i < patience.Length; i++)
                Assert.InRange(now.patience[i], patience[i] - 0.02f, patience[i] + 0.001f);
            // The four counters are compared as one array, so a failure shows all of them at once.
            Assert.Equal(new[] { score, gold, crystals, hearts }, new[] { now.score, now.gold, now.crystals, now.hearts });
        }
    }

    /// Plays a while, then lets the board and the customers settle (no tile in the air) before leaving.
    static void PlayThenSettle(Game game, float seconds, Func<bool> done)
    {
        Match3 m3 = game.scene.match3;
        Play(game, seconds, done);
        // Waits up to 50 times 0.1 s (5 s) for falling tiles to stop, then 1 s more before
        // asserting a Stable board.
        for (int i = 0; i < 50 && m3.curState != Match3.Match3State.Stable; i++)
            game.host.Wait(0.1f);
        game.host.Wait(1f);
        Assert.Equal(Match3.Match3State.Stable, m3.curState);
    }

    [Fact]
    public void AChallengeGameLeftWithTheBackKeyGoesOnAfterARestart()
    {
        using (Game game = new Game())
        {
            // a player who bought hearts in the store
            game.scene.prefHelper.storePurchasedTiles[(int)TileData.TileType.Heart] = 5;
            game.scene.prefHelper.storeActiveTiles[(int)TileData.TileType.Heart] = true;
            game.scene.prefHelper.WritePrefs();
            game.Start();
            game.host.Execute("press NewGameButton");
            // No on the new game question starts the challenge game, not the story.
            game.host.Execute("press NoButton");
            game.host.Execute("wait 1");
            game.host.Execute("press NewGameBigButton");
            game.host.Wait(2f);
            Match3 m3 = game.scene.match3;
            // Plays until a heart, a pet level and a crystal are on hand, so each has something to
            // restore.
            PlayThenSettle(game, 30f, () => m3.heartMeter.numHearts > 0 && m3.currPet.Level > 0 && m3.crystalKeeper.crystals > 0);
            Snapshot left = new Snapshot(m3);
            int petLevel = m3.currPet.Level, petFill = m3.currPet.Fill;
            Assert.True(left.score > 0 && left.gold > 0 && left.hearts > 0 && petLevel > 0);
            // At least one marked cell exists, so restoring the marks is checked too.
            Assert.Contains("*", left.board);

            // Escape in a game saves it, which sets saveExists.
            game.host.Execute("key escape");
            Assert.True(PlayerPrefsX.GetBool("saveExists"));

            // the phone restarts the game: Continue brings it all back
            game.Start();
            m3 = game.scene.match3;
            Assert.True(game.scene.menu.goContinueButton.active);
            game.host.Execute("press ContinueButton");
            Assert.False(m3.storyMode);
            left.AssertRestored(m3);
            Assert.Equal(new[] { petLevel, petFill }, new[] { m3.currPet.Level, m3.currPet.Fill });

            // and the game goes on
            Play(game, 5f, () => false);
            // The continued game accepts moves: five seconds of play raise the score.
            Assert.True(m3.scoreKeeper.score > left.score);
        }
    }

    [Fact]
    public void AStoryLevelLeftWithoutAPetGoesOnWithItsClockAndCustomersAfterARestartAndALookAtTheMapAndTheChallengeScreen()
    {
        using (Game game = new Game())
        {
            // a player on level 2 who took the dragon off in the store
            PlayerPrefsX.SetInt("storeActivePet", -1);
            int[] stars = new int[48];
            stars[0] = 1;
            // Index 1 with one star on level 1: level 2 is the one played.
            ReachedStoryLevel(game, 1, stars);
            OpenStoryMap(game);
            game.host.Execute("press NewGameBigButton");
            game.host.Wait(1f);
            Match3 m3 = game.scene.match3;
            // Plays until at least two customers are served, so the served count has something to
            // restore.
            PlayThenSettle(game, 60f, () => M3Customer.customersServedLastGame >= 2);
            Snapshot left = new Snapshot(m3);
            int served = M3Customer.customersServedLastGame;
            float timeLeft = game.scene.timerBar.TimeLeft;
            Assert.True(served >= 2 && timeLeft > 0f);

            game.host.Execute("key escape");
            Assert.True(game.scene.menu.goContinueButton.active);
            // The save records that a story level was running.
            Assert.True(PlayerPrefsX.GetBool("saveStoryModeActive"));

            // after a restart the player looks at level 1 on the map and at the challenge screen, goes back and continues
            game.Start();
            m3 = game.scene.match3;
            // Choosing level 1 on the map and visiting the challenge screen must not change the
            // saved level that Continue resumes.
            OpenStoryMap(game);
            game.host.Execute("press Level1");
            game.host.Execute("press BackButton");
            game.host.Execute("press NewGameButton");
            game.host.Execute("press NoButton");
            game.host.Execute("wait 1");
            game.host.Execute("press BackButton");
            game.host.Execute("press ContinueButton");
            Assert.True(m3.storyMode);
            Assert.Null(m3.currPet);
            Assert.Equal("Lvl 2", m3.levelDisplay.GetComponent<UILabel>().text);
            // The clock comes back within 0.1 s below the saved time, and is running again.
            Assert.InRange(game.scene.timerBar.TimeLeft, timeLeft - 0.1f, timeLeft);
            Assert.True(game.scene.timerBar.activeTimer);
            Assert.Equal(served, M3Customer.customersServedLastGame);
            // The in-game goals are level 2's, not level 1's.
            Assert.Equal(game.scene.map.levels[1].OneStar.Gold.ToString(), game.scene.starRequirementsInGame.goldLevels[0].text);
            left.AssertRestored(m3);

            // the level goes on to its end, counting the customers served before
            game.host.Wait(1f);
            // After one second the clock has moved on.
            Assert.True(game.scene.timerBar.TimeLeft < timeLeft - 0.5f);
            PlayToGameOver(game);
            Assert.Equal("Level 2", game.scene.menu.gameOverLevelNum.text);
            // Customers served before the restart still count toward the level's total.
            Assert.True(M3Customer.customersServedLastGame > served);
            // The save is removed once the level ends.
            Assert.False(PlayerPrefsX.GetBool("saveExists"));
            Assert.True(MapScreen.lastGameStars > 0);
            Assert.Equal(2, PlayerPrefsX.GetInt("saveStoryLevel"));
            // Level 1 keeps its one star, and level 2 gets this game's stars.
            Assert.Equal(new[] { 1, MapScreen.lastGameStars }, PlayerPrefsX.GetIntArray("saveStoryStars").Take(2));

            // Next and Replay as after any level: Next opens the map on level 3
            Assert.True(MenuTests.Shows(game, "NextLevelButtonLabel", "Next") && MenuTests.Shows(game, "ReplayLevelButtonLabel", "Replay"));
            // Next selects index 2, level 3, and leaves the game over page.
            game.host.Execute("press NextLevelButton");
            Assert.Equal(2, StoryLevelItem.selectedLevel);
            Assert.False(game.scene.menu.goGameOver.active);
        }
    }
}
