/*
 * Drives the main menu the way a player would: each test builds a Game, which starts on a new
 * prefs file and waits two seconds, and then presses named buttons, sends keys and waits through
 * its Host. Assertions either read scene fields directly or look in the Host's text rendering
 * through Shows, which matches one whole "[label] text" line. Saved state comes from ContinueSaved
 * and DoneAtStart, which set PrefHelper fields, write them to prefs and call Game.Start again, so
 * the next run loads them. Until and PlayToGameOver poll in quarter-second steps, so their limits
 * are game seconds, not wall time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenmetor.Localization;
using T = TileData.TileType;

public class MenuTests
{
    /// <summary>
    /// The Game constructor has already waited two seconds, so the menu must be up with no further
    /// waiting. With a new prefs file the Continue button stays hidden and no popup is open.
    /// </summary>
    [Fact]
    public void StartShowsTheMainMenuOnceThePrefsAreLoaded()
    {
        using (Game game = new Game())
        {
            Assert.True(game.scene.menu.goMainButtons.active);
            Assert.False(game.scene.menu.goContinueButton.active);
            Assert.False(game.scene.menu.popupMessage.gameObject.active);
            Assert.Equal(Language.Get("PLAY"), game.scene.menu.NewGameSmallButtonLabel.text);
        }
    }

    // ---- helpers: the player's ways through the menu, and a saved game to continue ----

    static readonly T[] Potions = { T.BottleBlue, T.BottleGreen, T.BottlePurple, T.BottleRed, T.BottleWhite, T.BottleYellow };

    /// <summary>
    /// Polls done every 0.25 s of game time until it holds or max seconds have passed, then asserts
    /// it, so a timeout fails the test instead of returning quietly. With max 10 the loop makes at
    /// most 40 waits; done is checked once more after the loop, so a condition first met on the
    /// last step still passes.
    /// </summary>
    internal static void Until(Game g, Func<bool> done, float max = 120f)
    {
        for (float t = 0; t < max && !done(); t += 0.25f)
            g.host.Wait(0.25f);
        Assert.True(done());
    }

    /// <summary>
    /// Matches a whole line of Host.Show's output: the label in brackets, the text with each
    /// newline turned into " / ", and the closing newline. Because of that closing newline, a label
    /// whose text merely starts with the expected text does not match.
    /// </summary>
    internal static bool Shows(Game g, string label, string text)
    {
        return g.host.Show().Contains("[" + label + "] " + text.Replace("\n", " / ") + "\n");
    }

    /// <summary>
    /// Main menu, then the story-or-challenge dialog, then No (Challenge), then Start. It then
    /// waits up to 10 s for the board to reach Stable, so a caller can swap at once. It must be
    /// called from the main menu with no dialog open.
    /// </summary>
    internal static void NewChallenge(Game g)
    {
        g.host.Execute("press NewGameButton");
        g.host.Execute("press NoButton");
        g.host.Execute("press NewGameBigButton");
        Until(g, () => g.scene.match3.curState == Match3.Match3State.Stable, 10);
    }

    /// Idles until the customers give up, then until the game over page has counted everything.
    internal static void PlayToGameOver(Game g)
    {
        // The default 120 s limit has to cover the customers running out of patience in an idle
        // game. The extra 8 s lets the totals on the game over page finish counting before they
        // are read.
        Until(g, () => g.scene.menu.gameOverTopLabel.gameObject.active);
        g.host.Wait(8f);
    }

    /// No three of a colour in a line (rows shift the potions by two), then the cells given.
    static int[] Board(params (int r, int c, T t)[] cells)
    {
        // Cell (r, c) is index r*6+c, and its base colour is Potions[(c + 2r) % 6]. Row 0 runs
        // Blue, Green, Purple, Red, White, Yellow, and row 1 starts two further on, so no colour
        // repeats within a row. Down a column the colours go c, c+2, c+4 and come back only on the
        // fourth row, so no column has three alike either.
        int[] board = new int[36];
        for (int i = 0; i < 36; i++)
            board[i] = (int)Potions[(i % 6 + 2 * (i / 6)) % 6];
        foreach ((int r, int c, T t) in cells)
            board[r * 6 + c] = (int)t;
        return board;
    }

    /// "swap 1 2 up" lines up three blue bottles in row 0 (five with five: cells 0-4); "swap 4 2 down"
    /// three white ones in row 5, so that the board is not locked once row 0 is refilled.
    internal static int[] BoardWithMatch(bool five = false)
    {
        // Row 0 becomes Blue, Blue, Purple, Red, ... and the Blue at (1, 2) moved up replaces the
        // Purple, giving three. With five, (0, 3) and (0, 4) are also Blue, so the swap fills
        // cells 0-4. Row 5 becomes White, White, Blue, ..., and the White at (4, 2) moved down
        // gives three there.
        return five
            ? Board((0, 1, T.BottleBlue), (0, 3, T.BottleBlue), (0, 4, T.BottleBlue), (1, 2, T.BottleBlue), (5, 1, T.BottleWhite))
            : Board((0, 1, T.BottleBlue), (1, 2, T.BottleBlue), (5, 1, T.BottleWhite));
    }

    /// A challenge game left in progress (as the game saves it), continued in a second run.
    internal static void ContinueSaved(Game g, int[] board, Action<PrefHelper> more = null)
    {
        // The saved challenge has three customers ordering red, green and purple. Each needs 6
        // tiles, holds none and has full patience (1), and no board space is marked.
        PrefHelper p = g.scene.prefHelper;
        p.saveExists = true;
        p.saveStoryModeActive = false;
        p.saveBoardTiles = board;
        p.saveBoardMarks = new bool[36];
        p.saveCustTypes = new[] { (int)T.BottleRed, (int)T.BottleGreen, (int)T.BottlePurple };
        p.saveCustCollectedTiles = new int[3];
        p.saveCustTilesToCollect = new[] { 6, 6, 6 };
        p.saveCustPatience = new[] { 1f, 1f, 1f };
        p.saveCustServed = new bool[3];
        // more runs after the defaults and before WritePrefs, so a test can override any field,
        // and whatever it sets ends up in the prefs the next run loads.
        more?.Invoke(p);
        // Writing must come before Start, because Start builds a new scene for the second run on
        // the same prefs file. Pressing Continue and waiting one second lets the saved board load
        // before the caller acts.
        p.WritePrefs();
        g.Start();
        g.host.Execute("press ContinueButton");
        g.host.Wait(1f);
    }

    // ---- start and main menu ----

    [Fact]
    public void StartShowsLoadingThenPlayOrNewGameAndContinueWithMusicAtTheSavedVolume()
    {
        using (Game game = new Game())
        {
            // The volume is written, and the scene and host are built by hand instead of through
            // Game.Start. A single 1/30 s step then catches the loading popup, which one full
            // second of waiting has already closed.
            PlayerPrefs.SetFloat("musicVolume", 0.4f);
            game.scene = Scene.Build();
            game.host = new Host(game.scene);
            Engine.Step(1f / 30f);
            Assert.True(game.scene.messagePopup.gameObject.active);
            Assert.Equal(Language.Get("WAIT_LOADING_STARTUP"), game.scene.messagePopup.displayText.text);

            game.host.Wait(1f);
            MainMenuManager menu = game.scene.menu;
            Assert.False(game.scene.messagePopup.gameObject.active);
            Assert.True(Shows(game, "NewGameButtonLabel", "Play"));
            Assert.False(menu.goContinueButton.active);
            Assert.Equal("music_mainmenu", menu.musicSource.clip.name);
            Assert.True(menu.musicSource.isPlaying);
            Assert.Equal(0.4f, menu.musicSource.volume);

            // the back key leaves a game in progress: it is saved, and the menu offers to continue it
            NewChallenge(game);
            Assert.Equal("music_ingame", menu.musicSource.clip.name);
            game.host.Execute("key escape");
            Assert.True(Shows(game, "NewGameButtonLabel", "New Game"));
            Assert.True(Shows(game, "ContinueButtonLabel", "Continue"));
            Assert.Equal(Language.Get("GAMECONTINUE_INFO"), game.scene.messagePopup.displayText.text);

            // A second run on the same prefs file finds the save that escape left, so Continue
            // shows, Play reads New Game and the menu's music plays again.
            game.Start();
            Assert.True(Shows(game, "NewGameButtonLabel", "New Game"));
            Assert.True(game.scene.menu.goContinueButton.active);
            Assert.True(game.scene.menuObject.GetComponent<AudioSource>().isPlaying);
        }
    }

    // ---- new game ----

    [Fact]
    public void NewGameAsksStoryOrChallengeAndShowsTheChallengeRulesWithTheCurrentQuest()
    {
        using (Game game = new Game())
        {
            // Quest 5 is written before Start so that the challenge screen shows its description
            // and its rewards, 1750 gold and 1 crystal.
            PlayerPrefs.SetInt("currGoal", 5);
            game.Start();
            MainMenuManager menu = game.scene.menu;
            game.host.Execute("press NewGameButton");
            Assert.True(Shows(game, "DropdownDialogText", Language.Get("STARTGAME_QUESTION")));
            Assert.True(Shows(game, "YesButtonLabel", "Story") && Shows(game, "NoButtonLabel", "Challenge"));
            // closed without a choice (DropDownDialog.PopupClosed)
            game.host.Execute("press CloseDialogButton");
            Assert.False(menu.goDropdownDialog.active);
            Assert.True(menu.goMainButtons.active);

            game.host.Execute("press NewGameButton");
            game.host.Execute("press NoButton");
            Assert.False(menu.goDropdownDialog.active);
            Assert.True(Shows(game, "ChallengeModeText", Language.Get("CHALLENGE_MODE_RULES")));
            Assert.True(Shows(game, "QuestDescription", "Fill the heart meter."));
            Assert.True(Shows(game, "QuestGoldReward", "1750") && Shows(game, "QuestCrystalReward", "1"));
            Assert.True(Shows(game, "NewGameBigButtonLabel", "Start"));

            // Back and, further down, the escape key both lead from the challenge screen to the
            // main menu. Escape there must not ask the application to quit.
            game.host.Execute("press BackButton");
            Assert.False(menu.goChallengeScreen.active || menu.goQuestRoot.active || menu.goNewGameBigButton.active);
            Assert.True(Shows(game, "NewGameButtonLabel", "Play"));

            game.host.Execute("press NewGameButton");
            game.host.Execute("press NoButton");
            game.host.Execute("key escape");
            Assert.False(menu.goChallengeScreen.active || menu.goQuestRoot.active);
            Assert.True(Shows(game, "NewGameButtonLabel", "Play"));
            Assert.False(Application.QuitRequested);

            // Story (Yes) opens the story map instead of the challenge screen, and escape from the
            // map goes back to the main menu.
            game.host.Execute("press NewGameButton");
            game.host.Execute("press YesButton");
            Assert.True(menu.goStoryMapScreen.active);
            Assert.False(menu.goChallengeScreen.active);
            game.host.Execute("key escape");
            Assert.False(menu.goStoryMapScreen.active);
            Assert.True(menu.goMainButtons.active);
        }
    }

    // ---- quests ----

    [Fact]
    public void AQuestDoneInAGameIsRewardedAtGameOverAndTheRewardIsKept()
    {
        using (Game game = new Game())
        {
            // Q14 "Play with a background tile active": the plain tiles are active
            PlayerPrefs.SetInt("currGoal", 14);
            // Starting a challenge is enough for quest 14, so one idle game completes it. The game
            // over page then shows 4,000 gold and 2 crystals in all, and the next quest, 35,000
            // points.
            game.Start();
            NewChallenge(game);
            PlayToGameOver(game);
            Assert.True(Shows(game, "TotalGold", "4,000") && Shows(game, "TotalCrystals", "2"));
            Assert.True(Shows(game, "GameOverQuestDescription", "Score 35,000 points in one game."));
            Assert.False(game.scene.menu.goContinueButton.active);   // a game over leaves nothing to continue

            // Quit and Start check that the reward and the quest advance were written to prefs,
            // not only shown: 4000 gold, 2 crystals and goal 15.
            game.Quit();
            game.Start();
            Assert.Equal(4000, game.scene.prefHelper.storeGold);
            Assert.Equal(2, game.scene.prefHelper.storeCrystals);
            Assert.Equal(15, game.scene.prefHelper.currGoal);

            // a game without the quest done: no reward, the quest stays
            NewChallenge(game);
            PlayToGameOver(game);
            // The idle game does not reach 35,000 points, so the gold stays at 4,000 and quest 15
            // is offered again.
            Assert.True(Shows(game, "TotalGold", "4,000"));
            Assert.True(Shows(game, "GameOverQuestDescription", "Score 35,000 points in one game."));
        }
    }

    [Fact]
    public void SkippingAQuestCostsCrystalsOrSendsThePlayerToBuyThem()
    {
        using (Game game = new Game())
        {
            // With 13 crystals, skipping quest 2 costs 10. After a restart 3 crystals remain and
            // the goal is 3, the quest shown right after the skip.
            PlayerPrefs.SetInt("currGoal", 2);
            PlayerPrefs.SetInt("storeCrystals", 13);
            game.Start();
            game.host.Execute("press NewGameButton");
            game.host.Execute("press NoButton");
            game.host.Execute("press SkipQuestButton");
            Assert.True(Shows(game, "QuestDescription", "Serve 6 customers in a row with full hearts."));
            game.Quit();
            game.Start();
            Assert.Equal(3, game.scene.prefHelper.storeCrystals);
            Assert.Equal(3, game.scene.prefHelper.currGoal);

            // With only 3 crystals the same skip opens the store on its Crystals category, and the
            // goal stays at 3.
            game.host.Execute("press NewGameButton");
            game.host.Execute("press NoButton");
            game.host.Execute("press SkipQuestButton");
            game.host.Wait(1f);
            Assert.True(game.scene.store.IsStoreVisible());
            Assert.True(Shows(game, "CategoryLabel", "Crystals"));
            Assert.Equal(3, game.scene.prefHelper.currGoal);

            // from the game over page, with crystals enough
            game.host.Execute("press StoreButton");
            // The crystals are raised to 20 before the next run, so the skip from the game over
            // page costs 10 and leaves 10, with the goal at 4.
            PlayerPrefs.SetInt("storeCrystals", 20);
            game.Start();
            NewChallenge(game);
            PlayToGameOver(game);
            game.host.Execute("press GameOverSkipQuestButton");
            Assert.True(game.scene.menu.goMainButtons.active);
            game.Quit();
            game.Start();
            Assert.Equal(10, game.scene.prefHelper.storeCrystals);
            Assert.Equal(4, game.scene.prefHelper.currGoal);
        }
    }

    /// Whether the quest is done at the start of a new game, with these store items active.
    static bool DoneAtStart(Game g, int quest, Action<PrefHelper> items)
    {
        // The quest and items are set on the current scene's PrefHelper and written, and a new run
        // loads them. The helper then starts a challenge and reads currGoalComplete once the board
        // is stable; escape leaves the game so that the next call starts from the menu. Nothing
        // here resets items set by earlier calls, so they stay written for the checks after them.
        PrefHelper p = g.scene.prefHelper;
        p.currGoal = quest;
        items(p);
        p.WritePrefs();
        g.Start();
        NewChallenge(g);
        bool done = g.scene.questTracker.currGoalComplete;
        g.host.Execute("key escape");
        return done;
    }

    [Fact]
    public void QuestsOfTheItemsInPlayAreDoneAtTheStartOfAGame()
    {
        using (Game game = new Game())
        {
            // Q18 "Play with an upgraded pet": not the dragon every player starts with
            Assert.False(DoneAtStart(game, 18, p => { }));
            // The dragon has to be both bought and made the active pet. Before this, nothing has
            // been set, so the check on the line above runs with no pet bought.
            Assert.True(DoneAtStart(game, 18, p => { p.storePurchasedPets[(int)M3Pet.PetType.BlueDragon] = true; p.storeActivePet = (int)M3Pet.PetType.BlueDragon; }));
            // Q11 "Play with brown potions active"
            Assert.False(DoneAtStart(game, 11, p => { }));
            // One brown potion bought and made active is enough for quest 11.
            Assert.True(DoneAtStart(game, 11, p => { p.storePurchasedTiles[(int)T.BottleBrown] = 1; p.storeActiveTiles[(int)T.BottleBrown] = true; }));
            // Q06 "Play with 2 extra special items active": the first two are not extra
            Action<PrefHelper> specials(params T[] types) => p => { foreach (T t in types) { p.storePurchasedTiles[(int)t] = 5; p.storeActiveTiles[(int)t] = true; } };
            // Five of each special type are bought and made active. With Heart, Star and Candy the
            // quest is not done; adding Snowflake completes it.
            Assert.False(DoneAtStart(game, 6, specials(T.Heart, T.Star, T.Candy)));
            Assert.True(DoneAtStart(game, 6, specials(T.Heart, T.Star, T.Candy, T.Snowflake)));
        }
    }

    [Fact]
    public void QuestsAreTrackedThroughTheGamesEvents()
    {
        using (Game game = new Game())
        {
            // Q01: 10,000 points
            ContinueSaved(game, BoardWithMatch(), p => { p.currGoal = 1; p.saveScore = 9990; });
            // A saved score of 9990 is 10 short of quest 1's 10,000, so the three blues lined up
            // by "swap 1 2 up" must add at least 10 points.
            Assert.False(game.scene.questTracker.currGoalComplete);
            game.host.Execute("swap 1 2 up");
            game.host.Wait(1f);
            Assert.True(game.scene.questTracker.currGoalComplete);

            // Q04: the pet used on the board (a level filled)
            ContinueSaved(game, BoardWithMatch(), p => { p.currGoal = 4; p.savePetLevel = 3; });
            // With the saved pet level the pet can be used at once. Quest 4 completes only after
            // "pet 2 2" uses it on row 2, column 2.
            Assert.False(game.scene.questTracker.currGoalComplete);
            game.host.Execute("pet 2 2");
            game.host.Wait(1f);
            Assert.True(game.scene.questTracker.currGoalComplete);

            // Q02: three yellow potions served to happy customers
            int yellow = (int)T.BottleYellow;
            // All three customers order yellow and already hold 6 of the 6 tiles they need, so
            // each can be delivered right away. Quest 2 needs all three deliveries; two are not
            // enough.
            ContinueSaved(game, BoardWithMatch(), p => { p.currGoal = 2; p.saveCustTypes = new[] { yellow, yellow, yellow }; p.saveCustCollectedTiles = new[] { 6, 6, 6 }; });
            game.host.Execute("deliver 1");
            game.host.Execute("deliver 2");
            Assert.False(game.scene.questTracker.currGoalComplete);
            game.host.Execute("deliver 3");
            Assert.True(game.scene.questTracker.currGoalComplete);
        }
    }

    // ---- achievements ----

    [Fact]
    public void AchievementsAreUnlockedOnOpenFeint()
    {
        using (Game game = new Game())
        {
            // The recorded calls are cleared so that only this game's unlocks are found.
            OpenFeintController.Calls.Clear();
            List<M3AchievementTracker.AchievementID> earned = new List<M3AchievementTracker.AchievementID>();
            EventHandler listen = (s, e) => earned.Add(((AchievementEarnedArgs)e).id);
            // AchievementEarned is reached through the type, so the handler is shared by all
            // tests; removing it in finally keeps a failed assertion from leaving it attached.
            M3AchievementTracker.AchievementEarned += listen;
            try
            {
                // five in a line that marks the last unmarked spaces, past 10,000 points
                bool[] marks = Enumerable.Range(0, 36).Select(i => i >= 5).ToArray();
                // Score 9990 and marks on cells 5-35 only, so the five blues in cells 0-4 pass
                // 10,000 and mark the last spaces in one move. Three seconds let the cascade and
                // refill finish.
                ContinueSaved(game, BoardWithMatch(true), p => { p.saveScore = 9990; p.saveBoardMarks = marks; });
                game.host.Execute("swap 1 2 up");
                game.host.Wait(3f);
            }
            finally
            {
                M3AchievementTracker.AchievementEarned -= listen;
            }
            // Each unlock is recorded as an UnlockAchievement call carrying the enum's integer
            // value.
            foreach (M3QuestTracker.achievements a in new[] { M3QuestTracker.achievements.Match5, M3QuestTracker.achievements.Beat10000, M3QuestTracker.achievements.FlipTheBackground })
                Assert.Contains("UnlockAchievement(" + (int)a + ")", OpenFeintController.Calls);
            Assert.Contains(M3AchievementTracker.AchievementID.TileTurner, earned);   // its own event

            // the support page (high scores) is the credits' secret
            game.host.Execute("key escape");
            // From the main menu, the high score page's support button unlocks its achievement and
            // opens a page in the browser.
            game.host.Execute("press HighScoreButton");
            game.host.Execute("press SupportButton");
            Assert.Contains("UnlockAchievement(" + (int)M3QuestTracker.achievements.FoundCreditsScreen + ")", OpenFeintController.Calls);
            Assert.Contains("http://www.gamestudio.example/wwingame.php", Application.OpenedURLs);
        }
    }

    // ---- high scores ----

    static void EnterHighScore(Game g, int score, string name)
    {
        // Continues a saved game with this score and idles to game over. The score must be high
        // enough for the table, because the high score message and then the keyboard are expected
        // within 15 s.
        ContinueSaved(g, BoardWithMatch(), p => p.saveScore = score);
        Until(g, () => g.scene.menu.gameOverTopLabel.gameObject.active);
        Assert.True(Shows(g, "MessageText", Language.Get("EARNED_HIGHSCORE")));
        // Current may still be null before a keyboard has been opened, so it is checked before
        // active.
        Until(g, () => TouchScreenKeyboard.Current != null && TouchScreenKeyboard.Current.active, 15);
        // The store button appears only after the name is typed, and Back then leaves the game
        // over page.
        Assert.False(g.scene.menu.goStoreBigButton.active);
        g.host.Execute("type " + name);
        Assert.True(g.scene.menu.goStoreBigButton.active);
        g.host.Execute("press BackButton");
    }

    static void OpenHighScores(Game g)
    {
        // The wait of one second lets the page open before Shows reads it.
        g.host.Execute("press HighScoreButton");
        g.host.Wait(1f);
    }

    [Fact]
    public void AHighScoreIsEnteredByNameAndShownInOrderHighlighted()
    {
        using (Game game = new Game())
        {
            EnterHighScore(game, 5000, "Wilhelmina Winterbottom");
            OpenHighScores(game);
            // The typed name is shown cut to its first 16 characters.
            Assert.True(Shows(game, "HighScoreName1", "Wilhelmina Winte") && Shows(game, "HighScore1", "5,000"));
            Assert.True(Shows(game, "LastScore", "5,000"));
            // The rest of the table is made of existing scores. Each new entry pushes the lowest
            // out: when 1,050 later goes in third, the tenth place changes from 300 to 400.
            Assert.True(Shows(game, "HighScore2", "1,100") && Shows(game, "HighScore10", "300"));
            HighScoreTable table = game.scene.highScores;
            // The most recent entry's name uses lastNameColor, the other rows nameColor.
            Assert.Equal((Color)table.lastNameColor, table.names[0].color);
            Assert.Equal((Color)table.nameColor, table.names[1].color);

            // kept for the next run; a lower score goes in its place and takes the highlight
            game.Start();
            OpenHighScores(game);
            Assert.True(Shows(game, "HighScoreName1", "Wilhelmina Winte") && Shows(game, "LastScore", "5,000"));
            game.host.Execute("press BackButton");
            EnterHighScore(game, 1050, "Bo");
            OpenHighScores(game);
            table = game.scene.highScores;
            Assert.True(Shows(game, "HighScore1", "5,000") && Shows(game, "HighScore2", "1,100"));
            Assert.True(Shows(game, "HighScoreName3", "Bo") && Shows(game, "HighScore3", "1,050"));
            Assert.True(Shows(game, "HighScore10", "400") && Shows(game, "LastScore", "1,050"));
            // The highlight has moved to the new third row: the first row is back to nameColor,
            // and the third row's score uses lastScoreColor.
            Assert.Equal((Color)table.nameColor, table.names[0].color);
            Assert.Equal((Color)table.lastScoreColor, table.scores[2].color);

            // a score too low for the table asks no name and clears the highlight
            game.host.Execute("press BackButton");
            NewChallenge(game);
            PlayToGameOver(game);
            // Current is not null here, since a keyboard was opened earlier in this test.
            Assert.False(TouchScreenKeyboard.Current.active);
            game.host.Execute("press BackButton");
            OpenHighScores(game);
            // After a score too low for the table the LastScore line is gone. The table still
            // refers to the scene in which it was opened, so its third row is checked there and is
            // back to nameColor.
            Assert.False(game.host.Show().Contains("[LastScore]"));
            Assert.Equal((Color)table.nameColor, table.names[2].color);
            Assert.True(Shows(game, "HighScore10", "400"));
        }
    }

    // ---- options ----

    [Fact]
    public void OptionsAreSavedAndApplied()
    {
        using (Game game = new Game())
        {
            GameOptionsManager options = game.scene.options;
            MainMenuManager menu = game.scene.menu;
            game.host.Execute("press OptionsButton");
            game.host.Wait(1f);
            Assert.True(options.checkboxHelp.isChecked && options.checkboxHints.isChecked);
            // Both sliders are moved, but only the music volume can be seen at once.
            game.host.Execute("slide SFXSlider 0.5");
            game.host.Execute("slide MusicSlider 0.3");
            Assert.Equal(0.3f, menu.musicSource.volume);   // at once
            game.host.Execute("press BackButton");
            Assert.False(menu.goOptions.active || menu.goSubMenuButtons.active);
            Assert.True(menu.goMainButtons.active && menu.goAnnie.active);

            // sounds at the next sound, hints in the game
            AudioSource.Played.Clear();
            NewChallenge(game);
            // Seven seconds into the game is past the hint's delay, so a hint sound is recorded at
            // the effects volume. Played entries read "clip @volume".
            game.host.Wait(7f);
            Assert.Contains("music_ingame @0.3", AudioSource.Played);
            Assert.Contains("hint @0.5", AudioSource.Played);
            game.host.Execute("key escape");

            game.host.Execute("press OptionsButton");
            game.host.Wait(1f);
            game.host.Execute("press HelpCheckbox");
            game.host.Execute("press HintsCheckbox");
            // Each press toggles a checkbox and saves it at once: both prefs read false even
            // though the default given is true.
            Assert.False(PlayerPrefsX.GetBool("helpEnabled", true) || PlayerPrefsX.GetBool("hintsEnabled", true));
            game.host.Execute("press BackButton");
            AudioSource.Played.Clear();
            NewChallenge(game);
            // Twelve seconds with hints and help off: no hint sound and no help overlay.
            game.host.Wait(12f);
            Assert.DoesNotContain("hint @0.5", AudioSource.Played);
            Assert.False(game.scene.helpOverlay.gameObject.active);

            // A new run restores the checkboxes, both sliders and the music volume from prefs.
            game.Start();
            game.host.Execute("press OptionsButton");
            game.host.Wait(1f);
            options = game.scene.options;
            Assert.False(options.checkboxHelp.isChecked || options.checkboxHints.isChecked);
            Assert.Equal(0.3f, options.sliderMusic.sliderValue);
            Assert.Equal(0.5f, options.sliderSFX.sliderValue);
            Assert.Equal(0.3f, game.scene.menu.musicSource.volume);
        }
    }

    // ---- help ----

    [Fact]
    public void TheHelpPagesCycleWithTheirHeadingsPicturesAndText()
    {
        using (Game game = new Game())
        {
            game.host.Execute("press OptionsButton");
            game.host.Wait(1f);
            game.host.Execute("press HelpButton");
            HelpDialog help = game.scene.helpDialog;
            UISprite heading = help.transform.Find("Heading").GetComponent<UISprite>();
            UISprite picture = help.transform.Find("Screenshot").GetComponent<UISprite>();
            // The loop covers Length + 1 pages, so the last press of Next wraps around, and page %
            // Length checks that it does. With 4 pages, page 4 checks index 0 again.
            for (int page = 0; page <= help.textSequence.Length; page++)
            {
                int i = page % help.textSequence.Length;
                Assert.True(Shows(game, "BodyText", Language.Get(help.textSequence[i])));
                Assert.Equal(help.headerSequence[i], heading.spriteName);
                Assert.Equal(help.imageSequence[i], picture.spriteName);
                game.host.Execute("press HelpNextButton");
            }
            // OK closes the rules and returns to the options page, not to the main menu. Back then
            // leads to the main menu.
            game.host.Execute("press HelpOkButton");
            Assert.True(game.scene.menu.goOptions.active);
            Assert.False(game.scene.menu.goRules.active);
            game.host.Execute("press BackButton");
            Assert.True(game.scene.menu.goMainButtons.active);
            Assert.False(game.scene.menu.goOptions.active);
        }
    }

    // ---- rating, more games ----

    [Fact]
    public void AfterThreeGamesTheGameAsksToBeRatedAndOpensTheRatingPage()
    {
        using (Game game = new Game())
        {
            // With two sessions already counted, this run's game is the third, so the rating
            // question follows game over and Back.
            PlayerPrefs.SetInt("NumPlaySessions", 2);
            game.Start();
            NewChallenge(game);
            PlayToGameOver(game);
            game.host.Execute("press BackButton");
            Assert.True(Shows(game, "DropdownDialogText", Language.Get("RATE_NOW")));
            Assert.True(Shows(game, "YesButtonLabel", "Yes") && Shows(game, "NoButtonLabel", "No Thanks"));
            game.host.Execute("press YesButton");
            // Yes opens only the rating page and closes the dialog.
            Assert.Equal(new[] { "market://details?id=com.RaldeDex.WitchsWorkshopOB" }, Application.OpenedURLs);
            Assert.False(game.scene.menu.goDropdownDialog.active);
            Assert.True(game.scene.menu.goMainButtons.active);

            // asked once only
            NewChallenge(game);
            PlayToGameOver(game);
            game.host.Execute("press BackButton");
            Assert.False(game.scene.menu.goDropdownDialog.active);
        }
    }

    [Fact]
    public void ARatingDeclinedOrClosedIsNotAskedAgain()
    {
        using (Game game = new Game())
        {
            // Both ways of declining are tried on the same prefs. The session count and
            // ShownRating are reset before each Start so that the question comes back for the
            // second answer.
            foreach (string answer in new[] { "NoButton", "CloseDialogButton" })
            {
                PlayerPrefs.SetInt("NumPlaySessions", 5);
                PlayerPrefs.SetInt("ShownRating", 0);
                game.Start();
                NewChallenge(game);
                PlayToGameOver(game);
                game.host.Execute("press BackButton");
                Assert.True(Shows(game, "DropdownDialogText", Language.Get("RATE_NOW")));
                game.host.Execute("press " + answer);
                Assert.False(game.scene.menu.goDropdownDialog.active);
                // Declining opens no page, logs the event and sets ShownRating.
                Assert.Empty(Application.OpenedURLs);
                Assert.Contains("logEvent(Did not rate the game)", FlurryAgent.Calls);
                Assert.True(PlayerPrefsX.GetBool("ShownRating"));
            }
        }
    }

    [Fact]
    public void MoreGamesShowsTheDownloadedEntriesAndOpensTheirPages()
    {
        using (Game game = new Game())
        {
            Assert.False(game.host.Show().Contains("[MoreGame1Info]"));   // not before it is asked for
            game.host.Execute("press OptionsButton");
            game.host.Wait(1f);
            game.host.Execute("press MoreGamesButton");
            for (int i = 1; i <= 3; i++)
            {
                Assert.True(Shows(game, "MoreGame" + i + "Info", "Another game of ours, number " + i));
                // Each entry's material carries a downloaded picture; the test checks that it is
                // 96 pixels wide.
                Texture picture = game.scene.moreGames.gamesInfo[i - 1].webImage.material.mainTexture;
                Assert.Equal(96, picture.width);
            }
            // Pressing the second entry opens its page and nothing else. OK then closes the list.
            game.host.Execute("press MoreGame2");
            Assert.Equal(new[] { "http://www.games.example/game2" }, Application.OpenedURLs);
            game.host.Execute("press MoreGamesOkButton");
            Assert.False(game.host.Show().Contains("[MoreGame1Info]"));
        }
    }
}
