// The in-game tutorials, the promo key pad and the small scripts, in the main scene or in the small
// scenes of their own (example/SceneSmall.cs), loaded as the phone loads a level.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenmetor.Localization;
using T = TileData.TileType;

public class SmallScriptTests
{
    /// Loads a small scene on the game's prefs, as the phone loads a level, and lets it start.
    static void Load(Game g, Func<Scene> build, float wait = 0.5f)
    {
        // Replaces the Game's scene and host without Program.StartServers and without clearing the
        // recorded calls, unlike Game.Start. With wait 0 a test can step the engine itself from
        // the very first frame.
        g.scene = build();
        g.host = new Host(g.scene);
        g.host.Wait(wait);
    }

    /// <summary>
    /// An empty grid space gives -1, which InLine never counts as part of a line.
    /// </summary>
    static int Cell(Game g, int r, int c)
    {
        TileData tile = g.scene.match3.GetGridSpace(r, c).TileType;
        return tile != null ? (int)tile.type : -1;
    }

    /// <summary>
    /// Counts equal tiles outward from (r, c), left and right in the row and up and down in the
    /// column; three or more either way is a line. Only types from 0 up to BottleYellow take part,
    /// so special items and empty cells never line up. Example: Blue, Blue, Blue with c = 1 gives h
    /// = 1 + 1 + 1 = 3.
    /// </summary>
    static bool InLine(int[,] b, int r, int c)
    {
        int t = b[r, c], h = 1, v = 1;
        if (t < 0 || t > (int)T.BottleYellow)
            return false;
        for (int x = c - 1; x >= 0 && b[r, x] == t; x--) h++;
        for (int x = c + 1; x < 6 && b[r, x] == t; x++) h++;
        for (int y = r - 1; y >= 0 && b[y, c] == t; y--) v++;
        for (int y = r + 1; y < 6 && b[y, c] == t; y++) v++;
        return h >= 3 || v >= 3;
    }

    /// A swap on the board that lines up three, of a colour a customer ordered when there is one.
    internal static string FindSwap(Game g)
    {
        // The board is copied into a 6x6 array, and each trial swap is made on the copy and undone
        // at once, so the real board is never changed.
        int[,] b = new int[6, 6];
        for (int i = 0; i < 36; i++)
            b[i / 6, i % 6] = Cell(g, i / 6, i % 6);
        // Only customers with a selected order count; the others are skipped.
        int[] ordered = g.scene.match3.customers.Where(x => x.selected != null).Select(x => (int)x.selected.type).ToArray();
        string any = null;
        // i covers the 36 cells in both directions: r = i / 12, c = (i / 2) % 6, and i % 2 picks
        // right (0) or down (1). For example, i = 15 gives r 1, c 1 and a swap down with (2, 1). A
        // swap that would reach past column or row 5 is skipped.
        for (int i = 0; i < 72; i++)
        {
            int r = i / 12, c = i / 2 % 6, r2 = r + i % 2, c2 = c + 1 - i % 2;
            if (r2 > 5 || c2 > 5)
                continue;
            (b[r, c], b[r2, c2]) = (b[r2, c2], b[r, c]);
            bool lined = InLine(b, r, c) || InLine(b, r2, c2);
            bool wanted = (InLine(b, r, c) && ordered.Contains(b[r, c])) || (InLine(b, r2, c2) && ordered.Contains(b[r2, c2]));
            (b[r, c], b[r2, c2]) = (b[r2, c2], b[r, c]);
            string swap = r + " " + c + (i % 2 == 0 ? " right" : " down");
            // A swap that lines up an ordered colour is returned at once. Otherwise the first swap
            // that lines up anything is kept, and null comes back when there is none.
            if (wanted)
                return swap;
            if (lined && any == null)
                any = swap;
        }
        return any;
    }

    // ---- the in-game tutorials ----

    [Fact]
    public void InAGameWithHelpOnTheTutorialsShowAndAreDismissed()
    {
        using (Game game = new Game())
        {
            // Six special types are bought and made active so that the special items tutorial can
            // show. They are written before Start so that the new run loads them.
            PrefHelper p = game.scene.prefHelper;
            foreach (T t in new[] { T.Heart, T.GoldBagSmall, T.Candy, T.Star, T.Snowflake, T.HeartGold })
            {
                p.storePurchasedTiles[(int)t] = 5;
                p.storeActiveTiles[(int)t] = true;
            }
            p.WritePrefs();
            game.Start();
            MenuTests.NewChallenge(game);
            HelpOverlayManager help = game.scene.helpOverlay;
            Match3 match3 = game.scene.match3;
            Assert.True(match3.onlyStandardTiles);   // no special items before the first match

            // the hint's tutorial, after the hint's delay, dismissed by a tap
            MenuTests.Until(game, () => help.textRoot.active, 10);
            Assert.True(MenuTests.Shows(game, "HelpText", Language.Get("HELP_HOWTOPLAY")));
            Assert.True(help.helpMaskHowToPlay.active);
            game.host.Execute("press HelpDismiss");
            Assert.False(help.textRoot.active || help.helpMaskHowToPlay.active);

            // playing on: each tutorial once, dismissed by doing what it shows
            string[] seen = new string[0];
            // Up to 200 half-second steps, stopping once three tutorials have been seen. Each
            // tutorial is answered by the action it teaches; otherwise every third step with a
            // stable board makes a match through FindSwap.
            for (int i = 0; i < 200 && seen.Length < 3; i++)
            {
                // The text is empty while no tutorial is showing.
                string text = help.textRoot.active ? help.textBody.text : "";
                if (text == Language.Get("HELP_FILLINGORDERS"))
                {
                    Assert.True(help.helpMaskCustomers.active);
                    // FindIndex is 0-based and deliver is 1-based, hence the + 1.
                    game.host.Execute("deliver " + (Array.FindIndex(match3.customers, x => x.ready) + 1));
                }
                else if (text == Language.Get("HELP_DRAGONFIRE"))
                {
                    Assert.True(help.helpMaskDragonfire.active);
                    game.host.Execute("pet 2 2");
                }
                else if (text == Language.Get("HELP_SPECIALITEMS"))
                {
                    Assert.True(help.helpMaskSpecialItems.active);
                    int[] at = match3.FindSpecialTile();
                    // FindSpecialTile gives the row and then the column of a special item to tap.
                    game.host.Execute("tap " + at[0] + " " + at[1]);
                }
                else if (i % 3 == 0 && match3.curState == Match3.Match3State.Stable && FindSwap(game) != null)
                    game.host.Execute("swap " + FindSwap(game));
                // After its action the tutorial must be closed, and its text must not have been
                // seen before, so each tutorial shows only once.
                if (text != "")
                {
                    Assert.False(help.textRoot.active);
                    Assert.DoesNotContain(text, seen);
                    seen = seen.Concat(new[] { text }).ToArray();
                }
                game.host.Wait(0.5f);
            }
            // The order in which the tutorials show is not fixed, so both lists are sorted before
            // they are compared.
            Assert.Equal(new[] { "HELP_DRAGONFIRE", "HELP_FILLINGORDERS", "HELP_SPECIALITEMS" }.Select(Language.Get).OrderBy(x => x), seen.OrderBy(x => x));
        }
    }

    // ---- the promo key pad ----

    [Fact]
    public void TheKeyPadAsksThePromoServerStaysLockedAndItsKeysReset()
    {
        using (Game game = new Game())
        {
            List<string> loads = new List<string>();
            Action<string> load = name => loads.Add(name);
            // LevelLoadRequested is reached through Application and shared by all tests, so the
            // handler is removed in finally.
            Application.LevelLoadRequested += load;
            try
            {
                Load(game, Scene.BuildSmallKeylock, 1f);
                Keylock pad = game.scene.keylock;
                Assert.True(pad.storedCode == null || pad.storedCode.Length == 0);   // the server refused

                // Key1 is pressed twice. The four keys pressed shrink to 40x40, and the fifth,
                // never pressed, stays at 80x80. With no stored code the pad stays open and no
                // level loads.
                foreach (string key in new[] { "Key1", "Key2", "Key3", "Key4", "Key1" })
                    game.host.Execute("press " + key);
                game.host.Wait(0.5f);
                Assert.All(game.scene.keys.Take(4), k => Assert.Equal(new Vector3(40f, 40f, 1f), k.transform.localScale));
                Assert.Equal(new Vector3(80f, 80f, 1f), game.scene.keys[4].transform.localScale);
                Assert.True(pad.gameObject.active);
                Assert.Empty(loads);

                // KeyReset returns every key to 80x80, and a new press shrinks a key again, still
                // without loading a level.
                game.host.Execute("press KeyReset");
                Assert.All(game.scene.keys, k => Assert.Equal(new Vector3(80f, 80f, 1f), k.transform.localScale));
                game.host.Execute("press Key1");
                game.host.Wait(0.5f);
                Assert.Equal(new Vector3(40f, 40f, 1f), game.scene.keys[0].transform.localScale);
                Assert.True(pad.gameObject.active);
                Assert.Empty(loads);
            }
            finally
            {
                Application.LevelLoadRequested -= load;
            }
        }
    }

    // ---- the small scripts ----

    [Fact]
    public void TheSplashScreenLoadsTheGameOnTheFirstTap()
    {
        using (Game game = new Game())
        {
            List<string> loads = new List<string>();
            Action<string> load = name => loads.Add(name);
            Application.LevelLoadRequested += load;
            try
            {
                Load(game, Scene.BuildSmallSplash);
                Assert.Empty(loads);
                // Two clicks make one load request: only the first tap counts.
                game.host.Execute("click");
                game.host.Execute("click");
                Assert.Equal(new[] { Scene.MainScene }, loads);
            }
            finally
            {
                Application.LevelLoadRequested -= load;
            }
            // The host then loads the requested scene, which reaches the main menu.
            game.host.Load(loads[0]);
            Assert.True(game.host.scene.menu.goMainButtons.active);
        }
    }

    [Fact]
    public void StartMatch3StartsTheBoardByItself()
    {
        using (Game game = new Game())
        {
            Load(game, Scene.BuildSmallMatch3);
            // Right after loading there is no board yet. Within two seconds StartMatch3 builds it
            // and deactivates its own object.
            Assert.False(game.scene.match3.GridExists());
            game.host.Wait(2f);
            Assert.True(game.scene.match3.GridExists());
            Assert.False(GameObject.Find("SceneRoot").transform.Find("StartMatch3").gameObject.active);
            MenuTests.Until(game, () => game.scene.match3.curState == Match3.Match3State.Stable, 5);
            // Once the board is stable, every customer has an order.
            Assert.All(game.scene.match3.customers, c => Assert.NotNull(c.selected));
        }
    }

    [Fact]
    public void ButtonsShowAndHideThePanelAndOneIsPressedByItselfLater()
    {
        using (Game game = new Game())
        {
            Load(game, Scene.BuildSmallScripts);
            Assert.False(MenuTests.Shows(game, "PanelText", "The panel is shown"));
            game.host.Wait(2f);   // ExecuteDelayed presses Show
            Assert.True(MenuTests.Shows(game, "PanelText", "The panel is shown"));
            game.host.Execute("press HidePanelButton");
            Assert.False(MenuTests.Shows(game, "PanelText", "The panel is shown"));
            // Show brings the panel back together with its Hide button. Close then hides the close
            // button itself.
            game.host.Execute("press ShowPanelButton");
            Assert.True(MenuTests.Shows(game, "HidePanelButtonLabel", "Hide"));
            game.host.Execute("press CloseButton");
            Assert.False(MenuTests.Shows(game, "CloseButtonLabel", "Close"));
        }
    }

    [Fact]
    public void TheSignSwingsWhenTappedUnlessItIsHeld()
    {
        using (Game game = new Game())
        {
            Load(game, Scene.BuildSmallScripts);
            Rigidbody sign = GameObject.Find("Sign").rigidbody;
            // Each tap adds -1 to the x velocity, so two taps give -1 and then -2.
            game.host.Execute("press Sign");
            Assert.Equal(-1f, sign.velocity.x);
            game.host.Execute("press Sign");
            Assert.Equal(-2f, sign.velocity.x);
            // the sign's animation holds it (an animation event) and lets it go
            sign.gameObject.SendMessage("EnableKinematic", 1);
            game.host.Execute("press Sign");
            // While the sign is held, a tap leaves its velocity at -2. After release the next tap
            // brings it to -3.
            Assert.Equal(-2f, sign.velocity.x);
            sign.gameObject.SendMessage("EnableKinematic", 0);
            game.host.Execute("press Sign");
            Assert.Equal(-3f, sign.velocity.x);
        }
    }

    [Fact]
    public void TheTurnedPictureIsDrawnAtItsPlaceAndAngle()
    {
        using (Game game = new Game())
        {
            Load(game, Scene.BuildSmallScripts);
            // at half the width and a quarter up the 480x800 screen, 64 pixels square, turned 30 degrees
            Assert.Contains("compass at 208,568 turned 30", GUI.Drawn);
            // The angle is back at 0 after drawing, so later GUI drawing is not turned.
            Assert.Equal(0f, GUI.matrix.angle);
        }
    }

    [Fact]
    public void TheKeyboardTestLogsWhatWasTyped()
    {
        using (Game game = new Game())
        {
            Load(game, Scene.BuildSmallScripts);
            NGUIDebug.Lines.Clear();
            game.host.Execute("press KeyboardButton");
            // The keyboard opens with its text already filled in.
            Assert.Equal("hello world", TouchScreenKeyboard.Current.text);
            game.host.Execute("type abracadabra");
            // Typing returns the text to the script, which logs both the opening and the text that
            // came back.
            Assert.Equal(new[] { "ShowKeyboard called", "Keyboard text returned abracadabra" }, NGUIDebug.Lines);
        }
    }

    [Fact]
    public void TheTestAnimationPlaysOnceAfter120Frames()
    {
        using (Game game = new Game())
        {
            // A wait of 0 means no frame runs before the frames are counted.
            Load(game, Scene.BuildSmallScripts, 0f);
            Animation anim = GameObject.Find("AnimatedObject").animation;
            // After 120 frames of 1/30 s the animation is not playing yet; three more frames start
            // it.
            Engine.Run(120f / 30f, 1f / 30f);
            Assert.False(anim.isPlaying);
            Engine.Run(3f / 30f, 1f / 30f);
            Assert.True(anim.IsPlaying(anim.clip.name));
            // Ten seconds later it has stopped and has not started again.
            game.host.Wait(10f);
            Assert.False(anim.isPlaying);
        }
    }

    [Fact]
    public void ASoundPlaysAtMostItsLimitAtOnce()
    {
        using (Game game = new Game())
        {
            Load(game, Scene.BuildSmallScripts);
            GameObject go = GameObject.Find("LimitedSound");
            M3AudioClip sound = go.GetComponent<M3AudioClip>();
            AudioSource source = go.GetComponent<AudioSource>();
            AudioSource.Played.Clear();
            // The limit here is two at once. The first two plays succeed, and the third fails and
            // is not recorded in Played.
            Assert.True(sound.Play(source, 1f));
            Assert.True(sound.Play(source, 0.5f));
            Assert.False(sound.Play(source, 1f));
            game.host.Wait(0.6f);   // the clip is half a second long
            // After 0.6 s both plays of the half-second clip are over, so a new play is allowed.
            Assert.True(sound.Play(source, 1f));
            Assert.Equal(new[] { "chime @1", "chime @0.5", "chime @1" }, AudioSource.Played);
        }
    }

    [Fact]
    public void ASpriteSheetShowsItsFramesInTurnAndStopsOnTheLast()
    {
        using (Game game = new Game())
        {
            Load(game, Scene.BuildSmallScripts);
            GameObject go = GameObject.Find("SpriteSheet");
            M3AnimTexture anim = go.GetComponent<M3AnimTexture>();
            Material sheet = go.renderer.material;
            // A scale of 0.25 by 0.5 makes a sheet of 4 columns and 2 rows. Frame n sits at offset
            // ((n % 4) * 0.25, 0.5 - (n / 4) * 0.5), so frame 4 is at (0, 0) and frame 5 at (0.25,
            // 0).
            Assert.Equal(new Vector2(0.25f, 0.5f), sheet.mainTextureScale);
            Assert.Equal(new Vector2(0f, 0.5f), sheet.mainTextureOffset);   // frame 0: top row, first column
            anim.Play();
            game.host.Wait(0.25f);
            Assert.Equal(new Vector2(0.5f, 0.5f), sheet.mainTextureOffset);   // frame 2
            game.host.Wait(0.2f);
            Assert.Equal(new Vector2(0f, 0f), sheet.mainTextureOffset);   // frame 4: bottom row
            // By 0.75 s all six frames have shown. The sheet stops on frame 5 instead of going
            // back to frame 0.
            game.host.Wait(0.3f);
            Assert.False(anim.IsPlaying);
            Assert.Equal(new Vector2(0.25f, 0f), sheet.mainTextureOffset);   // the last of its six frames
        }
    }

    [Fact]
    public void TheTapjoyBannerShowsInTheMenuAndHidesItselfWithoutTapjoy()
    {
        using (Game game = new Game())
        {
            // the menu's banner, at its place on the 480x800 screen
            Assert.Contains("showDisplayAd(264, 319)", TapjoyAndroid.Calls);
            // In the small scene the banner object ends up inactive.
            Load(game, Scene.BuildSmallScripts);
            Assert.False(GameObject.Find("SceneRoot").transform.Find("TapjoyBanner").gameObject.active);
        }
    }

    [Fact]
    public void TheGameTurnsWithThePhone()
    {
        using (Game game = new Game())
        {
            try
            {
                Input.deviceOrientation = DeviceOrientation.PortraitUpsideDown;
                // The orientation set before the scene is built is applied when the scene wakes.
                Load(game, Scene.Build);   // AwakeObject, as the scene wakes
                Assert.Equal(ScreenOrientation.PortraitUpsideDown, Screen.orientation);
                Input.deviceOrientation = DeviceOrientation.LandscapeLeft;   // the menu, every frame
                game.host.Wait(0.1f);
                Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
                // FaceUp has no matching screen orientation, so LandscapeLeft is kept.
                Input.deviceOrientation = DeviceOrientation.FaceUp;
                game.host.Wait(0.1f);
                Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
            }
            finally
            {
                // Input and Screen are shared by all tests, so both are put back to portrait in
                // finally.
                Input.deviceOrientation = DeviceOrientation.Portrait;
                Screen.orientation = ScreenOrientation.Portrait;
            }
        }
    }

    [Fact]
    public void TheGameOverCountersCountUpToTheirValues()
    {
        using (Game game = new Game())
        {
            // A saved score of 800 followed by idling to game over. The label is then read every
            // 0.25 s for 5 s, with commas removed before parsing.
            MenuTests.ContinueSaved(game, MenuTests.BoardWithMatch(), p => p.saveScore = 800);
            MenuTests.Until(game, () => game.scene.menu.gameOverTopLabel.gameObject.active);
            UILabel score = game.scene.menu.gameOverGameScore.GetComponent<UILabel>();
            int[] counted = Enumerable.Range(0, 20).Select(i => { game.host.Wait(0.25f); return int.Parse(score.text.Replace(",", "")); }).ToArray();
            // The count starts below half of the final value, takes more than five different
            // values, never goes down, and ends at 800.
            Assert.True(counted[0] < 400 && counted.Distinct().Count() > 5);
            Assert.Equal(counted.OrderBy(x => x), counted);   // up, never down
            Assert.Equal("800", score.text);
        }
    }

    [Fact]
    public void AMessageShowsForItsTimeOrUntilTapped()
    {
        using (Game game = new Game())
        {
            MenuTests.NewChallenge(game);
            game.host.Execute("key escape");   // the game is saved: the player is told once
            Assert.True(MenuTests.Shows(game, "MessageText", Language.Get("GAMECONTINUE_INFO")));
            // The message is still up after 9 s and gone by 10.5 s.
            game.host.Wait(9f);
            Assert.True(game.scene.messagePopup.gameObject.active);
            game.host.Wait(1.5f);
            Assert.False(game.scene.messagePopup.gameObject.active);

            // Setting informAboutContinue back to 0 makes the next escape show the message again;
            // this time a tap closes it.
            PlayerPrefs.SetInt("informAboutContinue", 0);
            game.host.Execute("press ContinueButton");
            game.host.Execute("key escape");
            Assert.True(game.scene.messagePopup.gameObject.active);
            game.host.Execute("press MessagePopup");
            Assert.False(game.scene.messagePopup.gameObject.active);
        }
    }

    [Fact]
    public void TheStoryTimerBarShrinksTurnsRedAndEndsTheLevel()
    {
        using (Game game = new Game())
        {
            // Story mode, level 1, started, with two seconds for the level to begin.
            game.host.Execute("press NewGameButton");
            game.host.Execute("press YesButton");
            game.host.Execute("press Level1");
            game.host.Execute("press NewGameBigButton");
            game.host.Wait(2f);
            TimerBar bar = game.scene.timerBar;
            Transform fill = bar.scaleSprite.transform;
            UISlicedSprite sprite = bar.scaleSprite.GetComponent<UISlicedSprite>();
            float limit = bar.timeLimit;
            Assert.True(bar.activeTimer);
            // Elapsed time is now 2 + (limit / 2 - 2) = limit / 2, so the fill is about half of
            // its full 300 width.
            game.host.Wait(limit / 2f - 2f);
            Assert.InRange(fill.localScale.x, 140f, 160f);   // about half of its 300
            Assert.Equal(bar.startColor, sprite.color);
            // Elapsed time is now limit - timeColor2 + 2, two seconds into the last timeColor2
            // seconds, by which point the red channel equals color2's.
            game.host.Wait(limit / 2f - bar.timeColor2 + 2f);
            Assert.Equal(bar.color2.r, sprite.color.r);
            // Twelve readings taken 0.25 s apart, three seconds in all, must include both alpha 0
            // and alpha 1.
            float[] alphas = Enumerable.Range(0, 12).Select(i => { game.host.Wait(0.25f); return sprite.color.a; }).ToArray();
            Assert.Contains(0f, alphas);
            Assert.Contains(1f, alphas);   // it blinks
            // The fill is hidden within the remaining time, and game over follows within 30 s.
            MenuTests.Until(game, () => !bar.scaleSprite.active, bar.timeColor2);
            MenuTests.Until(game, () => game.scene.menu.gameOverTopLabel.gameObject.active, 30f);
        }
    }
}
