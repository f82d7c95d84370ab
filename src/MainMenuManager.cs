/*
 * Runs the game's front end in a Unity scene: it shows and hides the menu panels, swaps music,
 * hands control to the match-3 game and takes it back, and plays the timed game-over tally. Start
 * hides the big buttons and shows a loading message, and the real menu is built only when
 * PrefHelper.PrefsLoaded fires, because later steps read the loaded save data. Match3Ended returns
 * control from a game and leads either to the game-over page or back to the menu. The bStoryMode
 * field is shared by most handlers and picks the story or challenge path. Several handlers are
 * reached only by name, through UIButtonMessage function names or Invoke strings set in this
 * class, so renaming them silently breaks those buttons.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MainMenuManager : MonoBehaviour
{
    private const String _GameCenterLeaderboard = "globalworkshop";
    public const int MAINMENU_WINDOW = 0, STORE_WINDOW = 1;  // states of the store's StateMachine

    /// <summary>
    /// Scene objects wired in the inspector; most handlers switch whole subtrees on or off with
    /// SetActiveRecursively rather than touching single components.
    /// </summary>
    public GameObject goAnnie;

    public GameObject goStoreBigButton;
    public GameObject goStoreManager;

    public UILabel NewGameSmallButtonLabel;
    public GameObject goNewGameBigButton;
    public GameObject goContinueButton;

    public GameObject goOptions;
    public GameObject goRules;
    public GameObject goRulesText;
    public GameObject goCredits;
    public GameObject goHighScore;

    public GameObject goSubMenuButtons;
    public GameObject goSubMenuButtons2;

    public GameObject NextLevelButton;
    public GameObject ReplayLevelButton;

    public GameObject goPopupWindow;

    public GameObject goMainButtons;

    public GameObject goGameOver;
    public GameObject goQuestRoot;
    public GameObject goSubMenuSign;
    public GameObject goSign;
    public GameObject goChallengeScreen;
    public GameObject goOpenFeintButton;
    public GameObject goMoreGamesButton;
    public GameObject goDropdownDialog;
    public GameObject goStoryMapScreen;
    public GameObject goStaticStoreBackground;    
    public UILabel goChallengeModeText;

    public AudioSource sfxSource;
    public AudioSource musicSource;

    public AudioClip happySound;

    public QuestManager gameOverGoals;
    public GameOptionsManager optionsMgr;

    /// <summary>
    /// Score, gold and crystal counters for the game-over page; the plain and Story variants belong
    /// to the challenge and story layouts, and the Fly variants are copies that animate away from
    /// those counters at the end of the tally.
    /// </summary>
    public UpdateCurrency gameOverGameScore;
    public UpdateCurrency gameOverGameGold;
    public UpdateCurrency gameOverGameGoldStory;
    public UpdateCurrency gameOverGameCrystals;
    public UpdateCurrency gameOverGameCrystalsStory;
    public UpdateCurrency gameOverGameGoldFly;
    public UpdateCurrency gameOverGameGoldFlyStory;
    public UpdateCurrency gameOverGameCrystalsFly;
    public UpdateCurrency gameOverGameCrystalsFlyStory;
    public UpdateCurrency gameOverTotalGold;
    public UpdateCurrency gameOverTotalCrystals;
    public UpdateCurrency gameOverTotalCustomers;
    public GameObject[] gameOverStars;

    public HighScoreTable highScoreTable;

    public GameObject gameOverChallengeModeRoot;
    public GameObject gameOverStoryModeRoot;
    public GameObject gameStoryModeAward;
    public UILabel popupBodyText;

    public UILabel gameOverTopLabel;
    public UILabel gameOverLevelNum;
    public StoryModeGameOverPage gameOverStoryInfo;

    public GameObject winGameBackground;
    public GameObject newGameBackground;

    /// <summary>
    /// Non-null only while the high-score name entry is open; Update polls it each frame and clears
    /// it once the player is done.
    /// </summary>
    private TouchScreenKeyboard keyboard;
    /// <summary>
    /// Static, so the last name typed stays for as long as the app runs and becomes the default
    /// text the next time the keyboard opens.
    /// </summary>
    private static string inputName = "";
    /// <summary>
    /// Score waiting to be written into the high-score table when the keyboard closes; set to zero
    /// when the game did not qualify.
    /// </summary>
    private static int inputScore = 0;

    /// <summary>
    /// Name of the timed analytics event started in GotoGameLevel, so Match3Ended can end the same
    /// event.
    /// </summary>
    private String lastFlurryLevelEvent;

    public GameObject MainMenuSceneRoot;
    public GameObject InGameMenuRoot;
    public GameObject Match3Root;

    public MessagePopup popupMessage;
    public Match3 match3;

    public AudioClip musicMainMenu;
    public AudioClip musicInGame;

    /// <summary>
    /// Set from the saved flag at load, by the mode-choice handlers, by NextLevel and by
    /// ContinueGame; read by the game-over, back-button and start-page logic.
    /// </summary>
    private bool bStoryMode;

    /// <summary>
    /// ProcessAndShowLeaderboard opens the leaderboard only while this is true and then clears it,
    /// so one request opens it at most once.
    /// </summary>
    private bool _bShowLeaderboard = false;

    /// <summary>
    /// Ad pacing: games played since the last full-screen ad, the number of games required between
    /// ads, and the minimum minutes between ads. The two limits start at 0 games and 5 minutes and
    /// are replaced by the values fetched at startup.
    /// </summary>
    int _numGamesSinceAd = 0;
    int _numGameAdFrequency = 0;
    float _numMinuteAdFrequency = 5;
    /// <summary>
    /// Remote endpoints queried once at startup; each response body is parsed as a single integer.
    /// </summary>
    string _urlAdTimeDelay = "http://www.adpartner.example/ww2/adtime.php";
    string _urlAdGameDelay = "http://www.adpartner.example/ww2/adgame.php";

    /// <summary>
    /// Only a loading state is set up here; the menu itself waits for saved preferences, which
    /// MenuBeginOnPrefsLoaded handles.
    /// </summary>
    void Start ()
    {
        // The static helpers Get, PlayMenuSound and UpdateMusicVolume read this reference, so they
        // work only after Start has run.
        _instance = gameObject.GetComponent<MainMenuManager>();


        goStoreBigButton.SetActiveRecursively(false);

        goNewGameBigButton.SetActiveRecursively(false);
                
        // The message stays up for 25 seconds at most; AnimateMainButtons hides it as soon as the
        // preferences finish loading.
        popupMessage.Display(Language.Get("WAIT_LOADING_STARTUP"), 25.0f);
        
        Match3Root.SetActiveRecursively(false);

        // PrefsLoaded is a static event, so OnDestroy removes this handler again to stop it being
        // called on a destroyed component.
        PrefHelper.PrefsLoaded += MenuBeginOnPrefsLoaded;

        goOpenFeintButton.GetComponent<UISprite>().spriteName = "button_openfeint_up";
        goOpenFeintButton.GetComponent<UIImageButton>().normalSprite = "button_openfeint_up";
        goOpenFeintButton.GetComponent<UIImageButton>().hoverSprite = "button_openfeint_up";
        goOpenFeintButton.GetComponent<UIImageButton>().pressedSprite = "button_openfeint_down";

        // Both lookups run in the background; until they finish, the default ad limits apply.
        StartCoroutine(LookupAdTimeDelay());
        StartCoroutine(LookupAdGameDelay());

        // Replaces any inspector value with this object's own AudioSource, which all later music
        // changes use.
        musicSource = GetComponent<AudioSource>();
    }

    void OnDestroy()
    {
        PrefHelper.PrefsLoaded -= MenuBeginOnPrefsLoaded;
    }

    private static MainMenuManager _instance = null;

    /// <summary>
    /// Runs once the save data exists, because SetupMenu and AnimateMainButtons both read
    /// saveExists to decide whether the Continue layout is used.
    /// </summary>
    void MenuBeginOnPrefsLoaded (object sender, System.EventArgs args)
    {
        SetupMenu();
        AnimateMainButtons(true);
        
        // For this build both flags are forced so that the social features stay off and the rating
        // prompt in GameOverInactive never appears.
        if (_Globals.isNookBuild)
        {
            PlayerPrefsX.SetBool("openFeintEnabled", false);    // can't do this for the nook
            PlayerPrefsX.SetBool("ShownRating", true);          // nor can we do this
        }
        else if (PlayerPrefsX.GetBool("openFeintEnabled"))
            OpenFeintController.Init();

        // Restores the mode of the saved game so that Continue and the game-over page follow the
        // right path.
        bStoryMode = PlayerPrefsX.GetBool("saveStoryModeActive");
    }

    /// <summary>
    /// Delayed version of ActivateAndPlay: the object stays inactive for the whole delay, then it
    /// is activated and the clip is played if a name was given.
    /// </summary>
    IEnumerator ActivateAndPlayDelayed(GameObject obj, string anim, float delay)
    {
        yield return new WaitForSeconds(delay);
        obj.SetActiveRecursively(true);        
        if (anim != null)
            ((Animation)obj.GetComponent (typeof(Animation))).Play(anim);
    }

    /// <summary>
    /// A positive delay defers both the activation and the clip, which lets callers stagger panels;
    /// for example OptionsButtonPressed shows the button bar at 0.5 s and the options panel at 0.75
    /// s while the main buttons animate out at once. With no delay and a null clip name the object
    /// is only activated.
    /// </summary>
    void ActivateAndPlay(GameObject obj, string anim, float delay = 0)
    {
        if (delay > 0)
        {
            StartCoroutine(ActivateAndPlayDelayed(obj, anim, delay));
        }
        else
        {
            obj.SetActiveRecursively(true);
            if ((Animation)obj.GetComponent (typeof(Animation)) && anim != null)
                ((Animation)obj.GetComponent (typeof(Animation))).Play(anim);
        }
    }

    /// <summary>
    /// Picks one of four clips from the direction and from whether a save exists, because the
    /// layout with a Continue button has its own in and out clips. It also hides the popup message,
    /// which is how the startup loading message goes away.
    /// </summary>
    public void AnimateMainButtons(bool bIn)
    {
        bool SaveExists = match3.prefHelper.saveExists;

        popupMessage.SetActive(false);

        string AnimName = "";
        if (bIn)
            AnimName = SaveExists ? "main_menu_buttons_in_cont" : "main_menu_buttons_in";
        else
            AnimName = SaveExists ? "main_menu_buttons_out_cont" : "main_menu_buttons_out";

        // With a save present the small button reads as starting over; without one it is the only
        // way to play.
        NewGameSmallButtonLabel.text = Language.Get(SaveExists ? "NEW_GAME" : "PLAY");

        ActivateAndPlay(goMainButtons, AnimName, 0);
    }

    /// <summary>
    /// Returns the menu to its base state: dropdown parked and off, every sub-panel hidden and put
    /// back at the origin, Annie and the sign animated in, the main-menu roots on and the in-game
    /// roots off, and the menu music restarted. Called at load, when a game ends without a score
    /// page, after the game-over page closes and when a new game is cancelled.
    /// </summary>
    void SetupMenu ()
    {
        // The dropdown is moved far off-screen as well as deactivated; the same parking is
        // repeated wherever the dialog is closed.
        Vector3 vOutOfRange = new Vector3(0, 1000, 0);
        goDropdownDialog.transform.position = vOutOfRange;
        goDropdownDialog.SetActiveRecursively(false);
        // Drops a rating-prompt handler that may still be subscribed, so closing some later dialog
        // does not count as declining to rate; removing a handler that is not subscribed does
        // nothing.
        DropDownDialog.PopupClosed -= this.DismissRatingsDialog;

        goAnnie.SetActiveRecursively(true);
        ((Animation)goAnnie.GetComponent (typeof(Animation))).Play("annie_menu_in");

        goStaticStoreBackground.active = true;

        ActivateAndPlay(goSign, "sign_menu_in", 0.1f);

        InGameMenuRoot.SetActiveRecursively(false);

        MainMenuSceneRoot.SetActiveRecursively(true);

        goNewGameBigButton.SetActiveRecursively(false);

        // The Continue button is shown only when a saved game exists.
        goContinueButton.SetActiveRecursively(match3.prefHelper.saveExists);
        goOptions.SetActiveRecursively(false);
        goRules.SetActiveRecursively(false);
        goCredits.SetActiveRecursively(false);
        goHighScore.SetActiveRecursively(false);
        goGameOver.SetActiveRecursively(false);

        goSubMenuButtons.SetActiveRecursively(false);
        goSubMenuButtons2.SetActiveRecursively(false);

        goStoreBigButton.SetActiveRecursively(true);
        goPopupWindow.SetActiveRecursively(false);

        goChallengeScreen.SetActiveRecursively(false);
        goStoryMapScreen.GetComponent<MapScreen>().SetActive(false);

        goQuestRoot.SetActiveRecursively(false);

        goOptions.transform.position = Vector3.zero;
        goRules.transform.position = Vector3.zero;
        goCredits.transform.position = Vector3.zero;
        goHighScore.transform.position = Vector3.zero;
        goGameOver.transform.position = Vector3.zero;
        goSubMenuButtons.transform.position = Vector3.zero;
        goSubMenuButtons2.transform.position = Vector3.zero;
        goStoryMapScreen.transform.position = Vector3.zero;

        musicSource.Stop();
        musicSource.clip = musicMainMenu;
        // Music volume comes from preferences, with full volume when none is saved.
        musicSource.volume = PlayerPrefsX.GetFloat ("musicVolume", 1.0f);
        musicSource.Play();
    }

    /// <summary>
    /// Passing true closes every sub-panel and animates the main buttons out; passing false brings
    /// Annie and the sign back and hides the sub-menu sign. The back handlers call both in turn and
    /// then AnimateMainButtons(true), so the buttons end up animating in. Either way the Next and
    /// Replay buttons are hidden.
    /// </summary>
    public void HideAllSubMenus(bool bHide)
    {
        if (bHide)
        {
            AnimateMainButtons(false);
            goQuestRoot.SetActiveRecursively(false);

            goGameOver.SetActiveRecursively(false);
            goCredits.SetActiveRecursively(false);
            goOptions.SetActiveRecursively(false);
            goRules.SetActiveRecursively(false);
            goHighScore.SetActiveRecursively(false);
            goSubMenuButtons.SetActiveRecursively(false);
            goSubMenuButtons2.SetActiveRecursively(false);
            goPopupWindow.SetActiveRecursively(false);
            goStoryMapScreen.GetComponent<MapScreen>().SetActive(false);
            winGameBackground.active = false;
            goChallengeScreen.SetActiveRecursively(false);
        }
        else
        {
            ActivateAndPlay(goAnnie, "annie_menu_in", 0);
            ActivateAndPlay(goSign, "sign_menu_in", 0);

            goSubMenuSign.SetActiveRecursively(false);
        }

        NextLevelButton.SetActiveRecursively(false);
        ReplayLevelButton.SetActiveRecursively(false);
    }

    /// <summary>
    /// Skipping a quest from the main menu: on success the quest panel is refreshed in place; on
    /// failure the player is sent to the store's crystal page. The result and source screen go into
    /// one analytics event.
    /// </summary>
    void SkipQuestPressed()
    {
        Dictionary<String, String> dict = new Dictionary<String, String>();
        dict.Add("Source Screen", "Main Menu");

        if (match3.GetComponent<M3QuestTracker>().SkipQuest())
        {            
            goQuestRoot.GetComponent<QuestManager>().Refresh();
            dict.Add("Successful", "Yes");
        }
        else
        {
            // This route also closes the game-over page and rebuilds the menu before the store
            // opens.
            GameOverMoreCrystalsPressed();
            dict.Add("Successful", "No");
        }

        FlurryManager.ReportEvent("Skipped quest", dict);
    }

    /// <summary>
    /// The main buttons, Annie and the sign leave at once while the sub-menu bar and panels arrive
    /// half a second to three quarters of a second later, so the two sets do not overlap on screen.
    /// </summary>
    void OptionsButtonPressed ()
    {
        AnimateMainButtons(false);
        ActivateAndPlay(goSubMenuSign, "SubMenu_in", 0.75f);
        ActivateAndPlay(goAnnie, "annie_menu_out");
        ActivateAndPlay(goSign, "sign_menu_out");
        ActivateAndPlay(goSubMenuButtons, "SubMenuButtonsOptions_in", 0.5f);
        goQuestRoot.GetComponent<QuestManager>().Show(false);

        ActivateAndPlay(goOptions, "Options_in", 0.75f);
        // The options manager prepares its controls before the panel appears.
        optionsMgr.PreDisplayOptions();

        FlurryManager.ReportEvent("Viewed options");
    }

    /// <summary>
    /// Opens the high-score panel with the same staggered exit as options, and hides the game-over
    /// Next and Replay buttons in case they are still visible.
    /// </summary>
    void HighScoreButtonPressed ()
    {
        ActivateAndPlay(goAnnie, "annie_menu_out");
        ActivateAndPlay(goSign, "sign_menu_out");
        ActivateAndPlay(goSubMenuSign, "SubMenu_in", 1);
        ActivateAndPlay(goSubMenuButtons2, "SubMenuButtons2_in");

        NextLevelButton.SetActiveRecursively(false);
        ReplayLevelButton.SetActiveRecursively(false);

        popupMessage.SetActive(false);

        AnimateMainButtons(false);
        goQuestRoot.GetComponent<QuestManager>().Show(false);

        ActivateAndPlay(goHighScore, "Highscore_in", 0.75f);

        // The social-network button is shown only when that feature is enabled in preferences.
        goOpenFeintButton.SetActiveRecursively(PlayerPrefsX.GetBool("openFeintEnabled"));

        FlurryManager.ReportEvent("Viewed high scores");
    }

    /// <summary>
    /// Rules, options and credits act as tabs inside the sub-menu: each handler turns on one panel
    /// and turns off the other two, with no animation.
    /// </summary>
    void RulesButtonPressed ()
    {
        goOptions.SetActiveRecursively(false);
        goCredits.SetActiveRecursively(false);
        goRules.SetActiveRecursively(true);
        // The rules panel opens with its text child turned off.
        goRulesText.SetActiveRecursively(false);

        FlurryManager.ReportEvent ("Viewed rules");
    }

    void SubOptionsButtonPressed ()
    {
        goRules.SetActiveRecursively(false);
        goCredits.SetActiveRecursively(false);
        goOptions.SetActiveRecursively(true);
        optionsMgr.PreDisplayOptions();
    }

    void CreditsButtonPressed ()
    {
        goOptions.SetActiveRecursively(false);
        goRules.SetActiveRecursively(false);
        goCredits.SetActiveRecursively(true);

        FlurryManager.ReportEvent("Viewed credits");
    }

    /// <summary>
    /// The cases are checked in order: a visible game-over header leaves the game-over page, then
    /// an open start page or story map is cancelled, and otherwise every sub-panel is closed and
    /// the main buttons return.
    /// </summary>
    void BackButtonPressed ()
    {
        if (gameOverTopLabel.gameObject.active)
            GameOverInactive();
        else if (goNewGameBigButton.active || goStoryMapScreen.active)
            CancelNewGame();
        else
        {
            HideAllSubMenus(true);
            HideAllSubMenus(false);
            AnimateMainButtons(true);
            goCredits.SetActiveRecursively(false);
        }
    }

    /// <summary>
    /// Back handler for the second button bar; it brings the main buttons in and turns off the
    /// credits, high-score and game-over panels and the bar itself.
    /// </summary>
    void BackButton2Pressed ()
    {
        AnimateMainButtons(true);
        goCredits.SetActiveRecursively(false);
        goHighScore.SetActiveRecursively(false);
        goGameOver.SetActiveRecursively(false);
        goSubMenuButtons2.SetActiveRecursively(false);
    }

    /// <summary>
    /// Leaving the game-over page. In story mode after the last level was played the ending screen
    /// is shown instead and nothing else runs. Otherwise the menu is rebuilt, the sub-menu pieces
    /// animate out and the main buttons return.
    /// </summary>
    void GameOverInactive ()
    {
        if (bStoryMode && MapScreen.StoryModeGameLastLevelPlayed())
        {
            GameOverWinScreen();
            return;
        }

        SetupMenu();

        goStoryMapScreen.GetComponent<MapScreen>().SetActive(false);
        goGameOver.SetActiveRecursively(false);

        gameOverChallengeModeRoot.SetActiveRecursively(false);
        gameOverStoryModeRoot.SetActiveRecursively(false);
        goMainButtons.SetActiveRecursively(true);

        goQuestRoot.SetActiveRecursively(false);

        ActivateAndPlay(goAnnie, "annie_menu_in");
        ActivateAndPlay(goSign, "sign_menu_in");

        ActivateAndPlay(goSubMenuSign, "SubMenu_out");
        ActivateAndPlay(goSubMenuButtons2, "SubMenuButtons2_GameOver_out");
        goMoreGamesButton.SetActiveRecursively(false);
        goOpenFeintButton.SetActiveRecursively(false);

        NextLevelButton.SetActiveRecursively(false);
        ReplayLevelButton.SetActiveRecursively(false);
        
        AnimateMainButtons(true);

        // NumPlaySessions grows by one for each new game in GotoGameLevel, so after the third new
        // game the count is 3, which is more than 2, and the prompt appears. It keeps appearing on
        // later game-over exits until ShownRating is set by an answer or a dismissal.
        if (PlayerPrefsX.GetInt("NumPlaySessions") > 2 && PlayerPrefsX.GetBool("ShownRating", false) == false)
        {
            // if we haven't shown it before, but now we have enough play sessions, show it
            SetupRateGamePopup();
            ActivateAndPlay(goDropdownDialog, "MoreGames_in");
        }
    }

    /// <summary>
    /// Called from Match3Ended when a score page is wanted. It switches back to menu music, closes
    /// every menu panel, the map, the challenge screen and the dropdown, shows the game-over panel,
    /// and then starts the tally coroutine, which does the timed part.
    /// </summary>
    void GameOverActive(int score)
    {
        musicSource.Stop();
        musicSource.clip = musicMainMenu;
        musicSource.volume = PlayerPrefsX.GetFloat ("musicVolume", 1.0f);
        musicSource.Play();

        goChallengeScreen.SetActiveRecursively(false);
        goStoryMapScreen.GetComponent<MapScreen>().SetActive(false);

        goDropdownDialog.SetActiveRecursively(false);
        // A rating prompt left open is closed without running DismissRatingsDialog, so it does not
        // record a refusal.
        DropDownDialog.PopupClosed -= this.DismissRatingsDialog;
        popupMessage.SetActive(false);

        goNewGameBigButton.SetActiveRecursively(false);
        goAnnie.SetActiveRecursively(false);
        goSign.active = false;
        goMainButtons.SetActiveRecursively(false);
        goContinueButton.SetActiveRecursively(false);

        goOptions.SetActiveRecursively(false);
        goCredits.SetActiveRecursively(false);
        goRules.SetActiveRecursively(false);
        goSubMenuButtons.SetActiveRecursively(false);
        goHighScore.SetActiveRecursively(false);
        goQuestRoot.SetActiveRecursively(false);
        goPopupWindow.SetActiveRecursively(false);

        ActivateAndPlay(goGameOver, "GameOver_in");

        ActivateAndPlay(goSubMenuSign, "SubMenu_in");

        ActivateAndPlay(goSubMenuButtons2, "SubMenuButtons2_GameOver_out");
        goMoreGamesButton.SetActiveRecursively(false);
        goOpenFeintButton.SetActiveRecursively(false);

        // In story mode the bottom bar uses the story layout. In challenge mode the bar appears
        // only from the second game on, because the very first game only sets PlayedFirstGame.
        if (bStoryMode)
        {
            ActivateAndPlay(goSubMenuButtons2, "StoryModeButtonsBottom");
            PlayerPrefsX.SetBool("PlayedFirstGame", true);
        }
        else
        {
            if (PlayerPrefsX.GetBool("PlayedFirstGame"))
                ActivateAndPlay(goSubMenuButtons2, "SubMenuButtons2_GameOver_in");
            else
                PlayerPrefsX.SetBool("PlayedFirstGame", true);

            gameOverGoals.GetComponent<QuestManager>().Refresh();
        }
        // The score is reported only when the social feature is enabled.
        if (PlayerPrefsX.GetBool ("openFeintEnabled"))
            OpenFeintController.ReportScore(score);

        gameOverGoals.gameObject.active = false;
        StartCoroutine(GameOverUICoroutine(score));
    }

    /// <summary>
    /// Timed tally. Challenge mode: the score counts up over 4 s, gold starts 2 s later and runs
    /// for 2 s, crystals start 1 s after that, the goals clip starts 1 s later, the totals clip 0.5
    /// s after that, and the fly copies 0.5 s later, about 5 s in all. Story mode skips the score
    /// and goals, so the fly copies start about 3 s in.
    /// </summary>
    IEnumerator GameOverUICoroutine(int score)
    {
        bool earnedHighScore = false;

        UpdateCurrency goGoldSource = null;
        UpdateCurrency goCrystalsSource = null;

        UpdateCurrency goGoldFlySource = null;
        UpdateCurrency goCrystalFlySource = null;

        if (!bStoryMode)
        {
            // TestScore returns a value of 0 or more when the score earns a place in the table.
            earnedHighScore = (highScoreTable.TestScore(score) >= 0);
            if (earnedHighScore)
            {
                popupMessage.Display(Language.Get("EARNED_HIGHSCORE"), 5.0f);
                // The store button stays hidden until the name entry is finished; Update shows it
                // again.
                goStoreBigButton.SetActiveRecursively(false);
            }
            else
                inputScore = 0;

            goGoldSource = gameOverGameGold;
            goCrystalsSource = gameOverGameCrystals;

            goGoldFlySource = gameOverGameGoldFly;
            goCrystalFlySource = gameOverGameCrystalsFly;

            gameOverTopLabel.text = Language.Get("GAMEOVER_CHALLENGE");
        }
        else
        {
            goGoldSource = gameOverGameGoldStory;
            goCrystalsSource = gameOverGameCrystalsStory;

            goGoldFlySource = gameOverGameGoldFlyStory;
            goCrystalFlySource = gameOverGameCrystalsFlyStory;

            // lastLevelIndex counts from zero, so an index of 4 is shown as Level 5.
            gameOverLevelNum.text = "Level " + (MapScreen.lastLevelIndex + 1);

            // Star counts 0 to 3 each pick a header; any other value leaves the previous text in
            // place.
            switch (MapScreen.lastGameStars)
            {
                case 0: gameOverTopLabel.text = Language.Get("GAMEOVER_STORY_END0"); break;
                case 1: gameOverTopLabel.text = Language.Get("GAMEOVER_STORY_END1"); break;
                case 2: gameOverTopLabel.text = Language.Get("GAMEOVER_STORY_END2"); break;
                case 3: gameOverTopLabel.text = Language.Get("GAMEOVER_STORY_END3"); break;
            }
        }

        // Next appears only in story mode, with at least one star earned, and when the last level
        // selected is not the final one; Replay appears in every story game.
        NextLevelButton.SetActiveRecursively(bStoryMode && MapScreen.lastGameStars > 0 && !MapScreen.LastLevelSelected());
        ReplayLevelButton.SetActiveRecursively(bStoryMode);

        gameOverChallengeModeRoot.SetActiveRecursively(!bStoryMode);
        gameOverStoryModeRoot.SetActiveRecursively(bStoryMode);

        if (bStoryMode)
        {
            gameOverStoryInfo.DrawStuff(match3.prefHelper.saveGold, match3.prefHelper.saveCrystals, M3Customer.customersServedLastGame);
            gameStoryModeAward.GetComponent<StoryModeAward>().CheckVisibleOnLevelCompleted();

            // Shows one star per star earned: with 2 stars, elements 0 and 1 are on and element 2
            // is off. The array needs at least three elements.
            for (int i = 0; i < 3; ++i)
                gameOverStars[i].active = i < MapScreen.lastGameStars;
        }


        // The totals start at the stored balance minus what this game earned, and jump to the full
        // stored value at the end of the tally. For example, 500 stored gold with 120 earned
        // starts the total at 380.
        gameOverTotalGold.SetImmediate(match3.prefHelper.storeGold - match3.prefHelper.saveGold);
        gameOverTotalCrystals.SetImmediate(match3.prefHelper.storeCrystals - match3.prefHelper.saveCrystals);

        if (!bStoryMode)
            gameOverGameScore.SetImmediate(0);

        goGoldSource.SetImmediate(0);
        goCrystalsSource.SetImmediate(0);


        // The fly copies are hidden and placed on their source counters, so their animation starts
        // from where the earned numbers were shown.
        goGoldFlySource.gameObject.active = false;
        goGoldFlySource.transform.position = goGoldSource.transform.position;

        goCrystalFlySource.gameObject.active = false;
        goCrystalFlySource.transform.position = goCrystalsSource.transform.position;

        if (!bStoryMode)
        {
            gameOverGameScore.SetCountTo(score, 4.0f);
            yield return new WaitForSeconds(2.0f);
        }

        goGoldSource.SetCountTo(match3.prefHelper.saveGold, 2.0f);
        yield return new WaitForSeconds(1.0f);
        goCrystalsSource.SetCountTo(match3.prefHelper.saveCrystals, 1.0f);

        yield return new WaitForSeconds(1.0f);

        // The two clips are looked up by name on the game-over Animation. AddMixingTransform
        // limits each clip to the named subtree, and enabling it with weight 1 plays it on top of
        // the clip already running. The Find paths must match the scene hierarchy.
        AnimationState goalsAnim = goGameOver.animation["GameOver_goals_in"];
        AnimationState totalsAnim = goGameOver.animation["GameOver_totals_in"];

        if (!bStoryMode)
        {
            goalsAnim.AddMixingTransform(goGameOver.transform.Find("ChallengeModeGameOverRoot/GameOver_Goal_root"));
            goalsAnim.weight = 1.0f;
            goalsAnim.enabled = true;
        }

        yield return new WaitForSeconds(0.5f);

        totalsAnim.AddMixingTransform(goGameOver.transform.Find("GameoverRoot_left"));
        totalsAnim.weight = 1.0f;
        totalsAnim.enabled = true;

        yield return new WaitForSeconds(0.5f);

        goGoldFlySource.gameObject.active = true;
        goGoldFlySource.SetImmediate(match3.prefHelper.saveGold);
        goGoldFlySource.animation.Play();

        goCrystalFlySource.gameObject.active = true;
        goCrystalFlySource.SetImmediate(match3.prefHelper.saveCrystals);
        goCrystalFlySource.animation.Play();


        // Only the gold fly clip's length is awaited; the crystal copy is hidden at the same
        // moment.
        yield return new WaitForSeconds(goGoldFlySource.animation.clip.length);

        if (!bStoryMode)
        {
            // Quest rewards are granted only when the current goal is complete, and then the goals
            // panel is refreshed to show the new state.
            if (gameOverGoals.questTracker.currGoalComplete)
                gameOverGoals.questTracker.AwardQuestRewards();

            gameOverGoals.GetComponent<QuestManager>().Refresh();
        }

        goGoldFlySource.gameObject.active = false;
        goCrystalFlySource.gameObject.active = false;

        gameOverTotalGold.SetImmediate(match3.prefHelper.storeGold);
        gameOverTotalCrystals.SetImmediate(match3.prefHelper.storeCrystals);

        // A qualifying score opens the on-screen keyboard, filled with the last name entered;
        // Update writes the entry into the table when the keyboard reports done.
        if (earnedHighScore)
        {
            inputScore = score;
            keyboard = TouchScreenKeyboard.Open(inputName, TouchScreenKeyboardType.ASCIICapable);
        }
        else
            goStoreBigButton.SetActiveRecursively(true);
    }

    /// <summary>
    /// Sends one analytics event per story level, with every value turned into a string; the level
    /// is the zero-based index passed in.
    /// </summary>
    void ReportStoryGameOverInfo(int Level, int Stars, int Gold, int Crystals, int Customers)
    {
        Dictionary<String, String> dict = new Dictionary<String, String>();
        dict.Add("Level", Level.ToString());
        dict.Add("Stars", Stars.ToString());
        dict.Add("Gold Earned", Gold.ToString());
        dict.Add("Crystals Earned", Crystals.ToString());
        dict.Add("Customers Earned", Customers.ToString());

        FlurryManager.ReportEvent("Story Level", dict);
    }

    /// <summary>
    /// The game-over page is closed and the menu rebuilt first, so the store opens on top of a
    /// clean menu and can then jump straight to its gold page.
    /// </summary>
    void GameOverMoreGoldPressed()
    {
        FlurryManager.ReportEvent("More gold pressed from game over");
        GameOverInactive();
        goStoreManager.GetComponent<StoreManager>().StoreButtonPressed();
        goStoreManager.GetComponent<StoreManager>().MoreGoldPressed();
    }

    void GameOverMoreCrystalsPressed()
    {
        FlurryManager.ReportEvent("More crystals pressed from game over");
        GameOverInactive();
        goStoreManager.GetComponent<StoreManager>().StoreButtonPressed();
        goStoreManager.GetComponent<StoreManager>().MoreCrystalsPressed();
    }

    /// <summary>
    /// Same as SkipQuestPressed, except that a successful skip also leaves the game-over page.
    /// </summary>
    void GameOverSkipQuestPressed()
    {
        Dictionary<String, String> dict = new Dictionary<String, String>();
        dict.Add("Source Screen", "Game Over");

        if (match3.GetComponent<M3QuestTracker>().SkipQuest())
        {
            GameOverInactive();            
            dict.Add("Successful", "Yes");
        }
        else
        {
            GameOverMoreCrystalsPressed();
            dict.Add("Successful", "No");
        }

        FlurryManager.ReportEvent("Skipped quest", dict);
    }

    /// <summary>
    /// Selects the following level, forces story mode, clears the game-over page and shows the map
    /// start page, so the player confirms before the level loads.
    /// </summary>
    void NextLevel()
    {
        StoryLevelItem.SetNextLevel(MapScreen.lastLevelIndex + 1);

        bStoryMode = true;

        goGameOver.SetActiveRecursively(false);
        gameOverChallengeModeRoot.SetActiveRecursively(false);
        gameOverStoryModeRoot.SetActiveRecursively(false);
        goQuestRoot.SetActiveRecursively(false);

        ActivateAndPlay(goSubMenuSign, "SubMenu_out");

        NextLevelButton.SetActiveRecursively(false);
        ReplayLevelButton.SetActiveRecursively(false);
        goStoreBigButton.SetActiveRecursively(false);

        GotoStartGamePage();
    }

    /// <summary>
    /// Selects the same level again and starts it at once, with no start page.
    /// </summary>
    void ReplayLevel()
    {
        StoryLevelItem.SetNextLevel(MapScreen.lastLevelIndex);
        CallNewLevel();
    }

    /// <summary>
    /// Hardware back or Escape, checked in order: a game in progress is ended, a visible store is
    /// toggled closed, an open start page or map is cancelled, an open sub-panel returns to the
    /// main menu, and only from the bare main menu does the app quit.
    /// </summary>
    void HandleBackButton()
    {
        if (Match3Root.active && match3.GridExists())
        {
            match3.EndGame(false);  // leaving a game in progress saves it for Continue
            return;
        }

        if (goStoreManager.GetComponent<StoreManager>().IsStoreVisible())
        {
            goStoreManager.GetComponent<StoreManager>().StoreButtonPressed();
            return;
        }

        if (goNewGameBigButton.active || goStoryMapScreen.active)
        {
            CancelNewGame();
            return;
        }

        if (goOptions.active || goGameOver.active || goHighScore.active || goRules.active)
        {
            HideAllSubMenus(true);
            HideAllSubMenus(false);
            AnimateMainButtons(true);
            return;
        }

        Application.Quit();
    }

    public static MainMenuManager Get()
    {
        return _instance;
    }


    /// <summary>
    /// Puts the two shared buttons back into their game-over role, with their labels, handler names
    /// and blank sprites, and hides them. The label must be the button's second child.
    /// </summary>
    public void ResetNextRetryButtons()
    {
        NextLevelButton.transform.GetChild(1).gameObject.GetComponent<UILabel>().text = "Next";
        NextLevelButton.GetComponent<UIButtonMessage>().functionName = "NextLevel";

        ReplayLevelButton.transform.GetChild(1).gameObject.GetComponent<UILabel>().text = "Replay";
        ReplayLevelButton.GetComponent<UIButtonMessage>().functionName = "ReplayLevel";
        ReplayLevelButton.GetComponent<UIImageButton>().normalSprite = "button_blank_up";
        ReplayLevelButton.GetComponent<UIImageButton>().hoverSprite = "button_blank_up";
        ReplayLevelButton.GetComponent<UIImageButton>().pressedSprite = "button_blank_down";

        ReplayLevelButton.GetComponent<UIImageButton>().target.spriteName = "button_blank_up";

        NextLevelButton.SetActiveRecursively(false);
        ReplayLevelButton.SetActiveRecursively(false);
    }

    /// <summary>
    /// Reuses the game-over Next and Replay buttons as the map screen's Rules and Story buttons and
    /// shows them. When the current page's story is locked, the Story button gets the locked sprite
    /// and an empty handler name.
    /// </summary>
    public void RemapNextRetryForMapscreen()
    {
        string FunctionName = "MapStory";
        string SpriteName = "button_blank_up";
        string SpriteSelected = "button_blank_down";

        NextLevelButton.transform.GetChild(1).gameObject.GetComponent<UILabel>().text = "Rules";
        NextLevelButton.GetComponent<UIButtonMessage>().functionName = "MapRules";

        ReplayLevelButton.transform.GetChild(1).gameObject.GetComponent<UILabel>().text = "Story";

        if (!MapScreen.IsStoryPageUnlocked(MapScreen.CurrentPage))
        {
            SpriteName = "button_blank_locked";
            SpriteSelected = "button_blank_locked";
            FunctionName = "";
        }

        ReplayLevelButton.GetComponent<UIButtonMessage>().functionName = FunctionName;
        ReplayLevelButton.GetComponent<UIImageButton>().normalSprite = SpriteName;
        ReplayLevelButton.GetComponent<UIImageButton>().hoverSprite = SpriteName;
        ReplayLevelButton.GetComponent<UIImageButton>().pressedSprite = SpriteSelected;

        ReplayLevelButton.GetComponent<UIImageButton>().target.spriteName = SpriteName;

        NextLevelButton.SetActiveRecursively(true);
        ReplayLevelButton.SetActiveRecursively(true);
    }

    /// <summary>
    /// Returns from a text page to the map: the buttons get their map roles back, the text is
    /// hidden and the map is shown.
    /// </summary>
    void ShowMap()
    {
        MapScreen pMap = goStoryMapScreen.GetComponent<MapScreen>();
        RemapNextRetryForMapscreen();

        pMap.textRoot.SetActiveRecursively(false);
        pMap.SetActive(true);
    }

    /// <summary>
    /// After the usual remapping, the Rules button is turned into a Map button, so the same button
    /// switches between the rules text and the map.
    /// </summary>
    void MapRules()
    {
        RemapNextRetryForMapscreen();
        MapScreen pMap = goStoryMapScreen.GetComponent<MapScreen>();

        pMap.MapContentRoot.SetActiveRecursively(false);
        NextLevelButton.transform.GetChild(1).gameObject.GetComponent<UILabel>().text = "Map";
        NextLevelButton.GetComponent<UIButtonMessage>().functionName = "ShowMap";
        pMap.textRoot.SetActiveRecursively(true);
        pMap.TextBox.text = Language.Get("STORY_MODE_RULES");
    }
    /// <summary>
    /// Shows the story text for the current map page and turns the Story button into a Map button.
    /// Page 0 and any page number other than 1 to 3 show the intro text.
    /// </summary>
    void MapStory()
    {
        RemapNextRetryForMapscreen();
        MapScreen pMap = goStoryMapScreen.GetComponent<MapScreen>();

        pMap.MapContentRoot.SetActiveRecursively(false);
        ReplayLevelButton.transform.GetChild(1).gameObject.GetComponent<UILabel>().text = "Map";
        ReplayLevelButton.GetComponent<UIButtonMessage>().functionName = "ShowMap";

        pMap.textRoot.SetActiveRecursively(true);

        switch (MapScreen.CurrentPage)
        {
            case 0:
            default:
                pMap.TextBox.text = Language.Get("MAIN_INTRO");
                break;
            case 1:
                pMap.TextBox.text = Language.Get("STORY_FARM");
                break;
            case 2:
                pMap.TextBox.text = Language.Get("STORY_FOREST");
                break;
            case 3:
                pMap.TextBox.text = Language.Get("STORY_CASTLE");
                break;
        }
    }

    /// <summary>
    /// Static entry point that plays a one-shot sound at the volume saved in preferences, through
    /// the sound source of the instance set in Start.
    /// </summary>
    public static void PlayMenuSound (AudioClip sound)
    {
        _instance.sfxSource.PlayOneShot(sound, PlayerPrefsX.GetFloat("sfxVolume", 1F));
    }

    /// <summary>
    /// Applies a changed music volume at once, without restarting the track.
    /// </summary>
    public static void UpdateMusicVolume ()
    {
        _instance.musicSource.volume = PlayerPrefsX.GetFloat ("musicVolume", 1.0f);
    }

    // Update is called once per frame
    void Update ()
    {
        // Once the player finishes typing, the name is kept for next time, the score is added, the
        // table is redrawn and the store button comes back. Escape is checked only on frames where
        // this does not happen.
        if (keyboard != null && keyboard.done)
        {
            inputName = keyboard.text;
            highScoreTable.AddScore(inputName, inputScore);
            highScoreTable.SetupDisplay();
            keyboard = null;
            goStoreBigButton.SetActiveRecursively(true);
        }
        else if (Input.GetKeyDown(KeyCode.Escape))
            HandleBackButton();

        // The screen follows the device only into landscape left or landscape right; portrait and
        // face-up or face-down readings are ignored. The cast relies on the two enums sharing
        // values for these landscape members.
        if ((int)Screen.orientation != (int)Input.deviceOrientation )
        {
            if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft || Input.deviceOrientation == DeviceOrientation.LandscapeRight)
                Screen.orientation = (ScreenOrientation)Input.deviceOrientation;
        }

        // In the editor only, pressing P saves a screenshot.
        if (Application.isEditor)
        {
            if (Input.GetKeyDown(KeyCode.P))
                GetScreenshot();
        }

    }

    /// <summary>
    /// Names the file from local time as month-day-year_hour.minute.second with a prefix and a .png
    /// extension, and captures it at twice the screen resolution.
    /// </summary>
    public static void GetScreenshot()
    {
        System.DateTime time = System.DateTime.Now;

        string FileName = time.ToString("M-d-yyyy_hh.mm.ss");

        FileName = "WW2-" + FileName + ".png";
        Application.CaptureScreenshot(FileName, 2);
    }

    /// <summary>
    /// Asks whether to reset the game in progress; PopupOk and PopupClosed are the two answers.
    /// </summary>
    public void PromptResetGame()
    {
        goQuestRoot.GetComponent<QuestManager>().Show(false);
        AnimateMainButtons(false);
        ActivateAndPlay(goPopupWindow, "popup_show");

        popupBodyText.text = Language.Get("GAMERESET_QUESTION");
    }

    /// <summary>
    /// Confirming the reset drops the saved game flag, hides Continue and sends the player to the
    /// store.
    /// </summary>
    void PopupOk()
    {
        match3.prefHelper.saveExists = false;
        goContinueButton.SetActiveRecursively(false);
        FlurryManager.ReportTimedEvent("Reset game in progress");
        goPopupWindow.animation.Play("popup_hide");
        // The popup is deactivated only after the hide clip has played through; Invoke finds the
        // method by its name string.
        Invoke("DeactivatePopup", goPopupWindow.animation.GetClip("popup_hide").length);
        goStoreManager.SendMessage("StoreButtonPressed");
    }

    void PopupClosed ()
    {
        AnimateMainButtons(true);
        goPopupWindow.animation.Play("popup_hide");
        Invoke("DeactivatePopup", goPopupWindow.animation.GetClip("popup_hide").length);
    }

    void DeactivatePopup ()
    {
        goPopupWindow.SetActiveRecursively(false);
    }

    /// <summary>
    /// The bStoryMode parameter hides the field of the same name inside this method. Menu screens
    /// and music are swapped, and the game roots are turned on before the game is started or
    /// resumed.
    /// </summary>
    void GotoGameLevel(bool bStartNewGame, bool bStoryMode)
    {
        goStoryMapScreen.GetComponent<MapScreen>().SetActive(false);
        goChallengeScreen.SetActiveRecursively(false);

        popupMessage.SetActive(false);

        MainMenuSceneRoot.SetActiveRecursively(false);

        musicSource.Stop();
        musicSource.clip = musicInGame;
        musicSource.volume = PlayerPrefsX.GetFloat ("musicVolume", 1.0f);
        musicSource.Play();

        Match3Root.SetActiveRecursively(true);
        InGameMenuRoot.SetActiveRecursively(true);

        if (bStartNewGame)
            lastFlurryLevelEvent = "Start new game";
        else
            lastFlurryLevelEvent = "Continue existing game";
        // This event stays open until Match3Ended ends it.
        FlurryManager.ReportTimedEvent(lastFlurryLevelEvent);

        if (bStartNewGame)
        {
            // Only a new game counts as a play session for the rating prompt; a continued game
            // resumes with the mode taken from the saved flag.
            StartCoroutine(match3.StartNewGame(bStoryMode));

            int NumPlaySessions = PlayerPrefsX.GetInt("NumPlaySessions");
            PlayerPrefsX.SetInt("NumPlaySessions", NumPlaySessions + 1);
        }
        else
            match3.ContinueGame(PlayerPrefsX.GetBool("saveStoryModeActive"));
    }

    /// <summary>
    /// Shown once ever, since the flag is saved right away.
    /// </summary>
    void NotifyPlayerOfContinue()
    {
        if (!PlayerPrefsX.GetBool("informAboutContinue"))
        {
            PlayerPrefsX.SetBool("informAboutContinue", true);
            popupMessage.Display(Language.Get("GAMECONTINUE_INFO"), 10.0f);
        }
    }

    /// <summary>
    /// Entry point when a game finishes. It ends the timed event, updates the store's currency
    /// display and swaps the in-game roots for the menu root. It then shows the score page, with
    /// story analytics in story mode, or rebuilds the menu and tells the player once about
    /// Continue.
    /// </summary>
    public void Match3Ended (bool ShowScorePage, int lastScore)
    {
        popupMessage.SetActive(false);
        musicSource.Stop();
        // An empty event name means no timed event to close.
        if (lastFlurryLevelEvent.Length > 0)
            FlurryManager.EndTimedEvent(lastFlurryLevelEvent);
        UpdateStoreDisplayCurrency();

        InGameMenuRoot.SetActiveRecursively(false);
        Match3Root.SetActiveRecursively(false);
        MainMenuSceneRoot.SetActiveRecursively(true);

        goStoreBigButton.SetActiveRecursively(true);

        if (ShowScorePage)
        {
            GameOverActive(lastScore);
            if (bStoryMode)
                ReportStoryGameOverInfo(MapScreen.lastLevelIndex, MapScreen.lastGameStars, match3.prefHelper.saveGold, match3.prefHelper.saveCrystals, M3Customer.customersServedLastGame);
        }
        else
        {
            SetupMenu();
            AnimateMainButtons(true);
            NotifyPlayerOfContinue();
        }
    }

    /// <summary>
    /// Leaves the start page. The challenge screen's cancel clip is played only when the map was
    /// not the page in use, and the menu is then rebuilt.
    /// </summary>
    void CancelNewGame ()
    {
        goStaticStoreBackground.active = true;
   
        if (!goStoryMapScreen.active)
            goChallengeScreen.GetComponent<Animation>().Play("CancelNewGame");

        goStoryMapScreen.SetActiveRecursively(false);

        goNewGameBigButton.SetActiveRecursively(false);
        goStoreBigButton.SetActiveRecursively(true);

        SetupMenu();
        popupMessage.SetActive(false);
        AnimateMainButtons(true);
        winGameBackground.active = false;
    }

    /// <summary>
    /// Shows the story ending on the challenge screen, using the ending text and the win
    /// background, in place of the usual game-over exit.
    /// </summary>
    void GameOverWinScreen()
    {
        goStoryMapScreen.GetComponent<MapScreen>().SetActive(false);
        goGameOver.SetActiveRecursively(false);

        gameOverChallengeModeRoot.SetActiveRecursively(false);
        gameOverStoryModeRoot.SetActiveRecursively(false);

        AnimateMainButtons(false);
 
        goStoreBigButton.SetActiveRecursively(true);
                
        goChallengeModeText.text = Language.Get("STORY_END");
        ActivateAndPlay (goChallengeScreen, "storyscreen_in");
        winGameBackground.active = true;
        newGameBackground.active = false;
        ResetNextRetryButtons();
        goQuestRoot.SetActiveRecursively(false);
    }

    /// <summary>
    /// Resets to challenge mode and turns the shared dropdown into a mode question: yes starts
    /// story mode and no starts challenge mode. If the dropdown has no DropDownDialog component,
    /// the challenge start page opens directly.
    /// </summary>
    void NewGamePressed ()
    {
        bStoryMode = false;

        DropDownDialog myPopup = goDropdownDialog.GetComponent<DropDownDialog>();
        if (myPopup == null)
        {
            GotoStartGamePage();
            return;
        }

        myPopup.yesButton.GetComponent<UIButtonMessage>().target = gameObject;
        myPopup.noButton.GetComponent<UIButtonMessage>().target = gameObject;
        myPopup.yesButton.GetComponent<UIButtonMessage>().functionName = "StartStoryModeGame";
        myPopup.noButton.GetComponent<UIButtonMessage>().functionName = "StartChallengeModeGame";

        // Removed again in DismissNewGameDialog or CommonStartupStuff, whichever runs first.
        DropDownDialog.PopupClosed += this.DismissNewGameDialog;

        myPopup.yesButton.SetActiveRecursively(true);
        myPopup.noButton.SetActiveRecursively(true);

        myPopup.yesButtonText.text = Language.Get("STARTGAME_OPTION1");
        myPopup.noButtonText.text = Language.Get("STARTGAME_OPTION2");
        myPopup.textLabel.text = Language.Get("STARTGAME_QUESTION");

        // The label's local depth is reset to zero before the dialog is shown; SetupRateGamePopup
        // does the same.
        Vector3 textPosition = myPopup.textLabel.transform.localPosition;
        textPosition.z = 0.0f;
        myPopup.textLabel.transform.localPosition = textPosition;

        ActivateAndPlay(goDropdownDialog, "MoreGames_in");

        NextLevelButton.SetActiveRecursively(false);
        ReplayLevelButton.SetActiveRecursively(false);
    }

    /// <summary>
    /// Runs when the mode question is closed without a choice. The handler removes itself first,
    /// then parks and hides the dialog.
    /// </summary>
    void DismissNewGameDialog (object sender, System.EventArgs e)
    {
        DropDownDialog.PopupClosed -= this.DismissNewGameDialog;

        Vector3 vOutOfRange = new Vector3(0, 1000, 0);
        goDropdownDialog.transform.position = vOutOfRange;
        goDropdownDialog.SetActiveRecursively(false);
    }

    /// <summary>
    /// Shared first step for both mode choices: Annie and the sign animate out and the dropdown is
    /// unhooked and parked, in the same way as a dismissal.
    /// </summary>
    void CommonStartupStuff()
    {
        goSign.GetComponent<Animation>().Play("sign_menu_out");
        goAnnie.GetComponent<Animation>().Play("annie_menu_out");

        DropDownDialog.PopupClosed -= this.DismissNewGameDialog;

        Vector3 vOutOfRange = new Vector3(0, 1000, 0);
        goDropdownDialog.transform.position = vOutOfRange;
        goDropdownDialog.SetActiveRecursively(false);
    }

    void StartStoryModeGame()
    {
        CommonStartupStuff();

        bStoryMode = true;
        GotoStartGamePage();
    }

    void StartChallengeModeGame()
    {
        CommonStartupStuff();

        bStoryMode = false;
        GotoStartGamePage();
    }

    /// <summary>
    /// Story mode opens the map on the page of the selected level, using integer division with
    /// twelve levels per page, so level 25 opens page 2. Challenge mode shows the rules screen, and
    /// shows the quest panel only when the tracker has a goal.
    /// </summary>
    void GotoStartGamePage()
    {
        AnimateMainButtons(false);
        goStoreBigButton.SetActiveRecursively(false);

        goNewGameBigButton.SetActiveRecursively(true);
        goQuestRoot.GetComponent<QuestManager>().Show(false);

        ActivateAndPlay(goSubMenuButtons2, "StoryModeButtonsBottom");

        if (bStoryMode)
        {
            goStoryMapScreen.GetComponent<MapScreen>().SetActive(true);
            RemapNextRetryForMapscreen();
            goStoryMapScreen.GetComponent<MapScreen>().SetPage(StoryLevelItem.selectedLevel / 12);
        }
        else
        {
            goChallengeModeText.text = Language.Get("CHALLENGE_MODE_RULES");
            ActivateAndPlay(goChallengeScreen, "storyscreen_in");
            winGameBackground.active = false;
            newGameBackground.active = true;
            ResetNextRetryButtons();

            if (goQuestRoot.GetComponent<QuestManager>().questTracker.hasGoal)
            {
                goQuestRoot.SetActiveRecursively(true);
                goQuestRoot.GetComponent<QuestManager>().Show(true);
                goQuestRoot.GetComponent<QuestManager>().Refresh();
            }
            else
                goQuestRoot.SetActiveRecursively(false);
        }

        goMoreGamesButton.SetActiveRecursively(false);
        goOpenFeintButton.SetActiveRecursively(false);
    }

    /// <summary>
    /// In story mode this launches the selected level after restoring the buttons and hiding the
    /// map. In challenge mode it hides the quest panel and plays the screen's storyscreen_out clip.
    /// </summary>
    void NewGameBigButtonPressed()
    {
        goSubMenuButtons2.SetActiveRecursively(false);

        if (bStoryMode)
        {
            ResetNextRetryButtons();
            goStoryMapScreen.GetComponent<MapScreen>().SetActive(false);
            CallNewLevel();
        }
        else
        {
            goQuestRoot.GetComponent<QuestManager>().Show(false);
            goChallengeScreen.GetComponent<Animation>().Play("storyscreen_out");
            winGameBackground.active = false;
            newGameBackground.active = true;
        }
    }

    /// <summary>
    /// Always starts a new game in the current mode.
    /// </summary>
    void CallNewLevel()
    {
        GotoGameLevel(true, bStoryMode);
    }

    /// <summary>
    /// The mode comes from the saved flag, not from any earlier menu choice, before the saved game
    /// is resumed.
    /// </summary>
    void ContinueGame ()
    {
        AnimateMainButtons(false);
        goQuestRoot.GetComponent<QuestManager>().Show(false);
        ResetNextRetryButtons();
        bStoryMode = PlayerPrefsX.GetBool("saveStoryModeActive");
        GotoGameLevel(false, bStoryMode);
    }

    /// <summary>
    /// Refreshes the store's currency display before opening the social dashboard.
    /// </summary>
    void ShowSocialDashboard ()
    {
        FlurryManager.ReportEvent("Pressed OpenFeint Button");

        UpdateStoreDisplayCurrency();

        OpenFeintController.ViewDashboard();
    }

    /// <summary>
    /// Takes a success flag and saves it as the Game Center preference. The leaderboard opens only
    /// if sign-in succeeded and a request is pending, and the request is then cleared.
    /// </summary>
    void ProcessAndShowLeaderboard (bool success)
    {
        PlayerPrefsX.SetBool("EnabledGameCenter", success);

        if (success && _bShowLeaderboard)
        {
            Social.ShowLeaderboardUI();
            _bShowLeaderboard = false;
        }
    }

    /// <summary>
    /// Records the visit, grants the credits-screen achievement and refreshes the currency display,
    /// then opens an external web page.
    /// </summary>
    void ShowMoreGames ()
    {
        FlurryManager.ReportEvent("Clicked support button");

        M3QuestTracker.AwardAchievement(M3QuestTracker.achievements.FoundCreditsScreen);

        UpdateStoreDisplayCurrency();

        Application.OpenURL("http://www.gamestudio.example/wwingame.php");
    }

    /// <summary>
    /// Sets up the shared dropdown as the rating question but does not show it; GameOverInactive
    /// plays its entry clip. Yes leads to ShowRatingScreen, no to DisableRatingRequest, and closing
    /// it any other way counts as a no through DismissRatingsDialog.
    /// </summary>
    void SetupRateGamePopup()
    {
        DropDownDialog myPopup = goDropdownDialog.GetComponent<DropDownDialog>();
        if (myPopup == null)
            return;

        myPopup.yesButton.GetComponent<UIButtonMessage>().target = gameObject;
        myPopup.noButton.GetComponent<UIButtonMessage>().target = gameObject;
        myPopup.yesButton.GetComponent<UIButtonMessage>().functionName = "ShowRatingScreen";
        myPopup.noButton.GetComponent<UIButtonMessage>().functionName = "DisableRatingRequest";

        DropDownDialog.PopupClosed += this.DismissRatingsDialog;

        myPopup.yesButton.SetActiveRecursively(true);
        myPopup.noButton.SetActiveRecursively(true);

        myPopup.yesButtonText.text = Language.Get("YES");
        myPopup.noButtonText.text = Language.Get("NO_THANKS");
        myPopup.textLabel.text = Language.Get("RATE_NOW");

        Vector3 textPosition = myPopup.textLabel.transform.localPosition;
        textPosition.z = 0.0f;
        myPopup.textLabel.transform.localPosition = textPosition;
    }

    void DismissRatingsDialog (object sender, System.EventArgs e)
    {
        DisableRatingRequest();
    }

    /// <summary>
    /// Parks and hides the dialog and sets ShownRating, so the prompt never returns, then unhooks
    /// the close handler.
    /// </summary>
    public void DisableRatingRequest()
    {
        Vector3 vOutOfRange = new Vector3(0, 1000, 0);
        goDropdownDialog.transform.position = vOutOfRange;
        goDropdownDialog.SetActiveRecursively(false);
        PlayerPrefsX.SetBool("ShownRating", true);
        FlurryManager.ReportEvent("Did not rate the game");
        DropDownDialog.PopupClosed -= this.DismissRatingsDialog;
    }

    /// <summary>
    /// Closes the dialog the same way; if a rating was already recorded it stops there. Otherwise
    /// it marks the rating as shown and opens a review page picked by the build flags, checked in
    /// the order Google, Kindle, Nook, with the studio site as the default.
    /// </summary>
    public void ShowRatingScreen()
    {
        Vector3 vOutOfRange = new Vector3(0, 1000, 0);
        goDropdownDialog.transform.position = vOutOfRange;
        goDropdownDialog.SetActiveRecursively(false);
        DropDownDialog.PopupClosed -= this.DismissRatingsDialog;

        if (PlayerPrefsX.GetBool("ShownRating", false))
            return;
        UpdateStoreDisplayCurrency();
        PlayerPrefsX.SetBool("ShownRating", true);
        FlurryManager.ReportEvent("Rated the game");

        String url = "http://www.gamestudio.example";

        if (_Globals.isGoogleBuild)
            url = "market://details?id=com.RaldeDex.WitchsWorkshopOB";
        else if (_Globals.isKindleBuild)
            url = "http://www.amazon.com/review/create-review/ref=mas_pm_Witchs-Workshop-Open-for-Business?ie=UTF8&nodeID=&asin=B007QXV6BG";
        else if (_Globals.isNookBuild)
            url = "http://www.barnesandnoble.com/w/books/1109941256?ean=2940043893260";

        Application.OpenURL(url);
    }

    void SecretCreditsButton ()
    {
    }

    /// <summary>
    /// Reloads the store's currency display from preferences; called after games and before opening
    /// external pages.
    /// </summary>
    public void UpdateStoreDisplayCurrency()
    {
        goStoreManager.GetComponent<StoreManager>().UpdateCurrencyFromPrefs();
    }

    /// <summary>
    /// The random query value keeps each request from being served from a cache. The body is read
    /// as minutes; a value below 0 or above 10080 (seven days) leaves the current limit unchanged,
    /// so 30 becomes the new limit but 20000 keeps 5. Text that is not a number makes int.Parse
    /// throw, which ends the coroutine with the limit unchanged.
    /// </summary>
    IEnumerator LookupAdTimeDelay()
    {
        WWW www = new WWW(_urlAdTimeDelay + "?cachebreaker=" + UnityEngine.Random.Range(10000, 90000));
        yield return www;

        if (www.error == null && www.text != null && www.text != String.Empty)
        {
            int timeDelay = int.Parse(www.text);
            if (timeDelay < 0 || timeDelay > 7 * 24 * 60) // 7 days in minutes
                timeDelay = (int)_numMinuteAdFrequency;
            _numMinuteAdFrequency = timeDelay;
        }
    }

    /// <summary>
    /// Same lookup for the number of games between ads, checked against the same seven-day bound
    /// even though it counts games.
    /// </summary>
    IEnumerator LookupAdGameDelay()
    {
        WWW www = new WWW(_urlAdGameDelay + "?cachebreaker=" + UnityEngine.Random.Range(10000, 90000));
        yield return www;

        if (www.error == null && www.text != null && www.text != String.Empty)
        {
            int gameDelay = int.Parse(www.text);
            if (gameDelay < 0 || gameDelay > 7 * 24 * 60)
                gameDelay = _numGameAdFrequency;
            _numGameAdFrequency = gameDelay;
        }
    }

    /// <summary>
    /// Each call counts one game. With a limit of 3 games, calls 1 and 2 return false, and call 3
    /// passes the game check. If the last ad was less than the minute limit ago, it still returns
    /// false; the counter is not reset, so later calls wait only on the time. When both checks
    /// pass, the counter is reset, the time is saved, and a video ad is shown if one is available,
    /// or the other ad otherwise. A limit of 0 games passes the game check on every call.
    /// </summary>
    bool CheckFullScreenAd()
    {
        if (_numGameAdFrequency > ++_numGamesSinceAd)
            return false;
        if (_numMinuteAdFrequency > 0)
        {
            if (AdNetworkManager.GetLastTimeSince("FullScreenAd").TotalMinutes < _numMinuteAdFrequency)
                return false;
        }

        _numGamesSinceAd = 0;
        AdNetworkManager.SaveLastTimeSince("FullScreenAd");

        if (AdNetworkManager.CanShowVideoAd())
            AdNetworkManager.ShowVideoAd();
        else
            FlurryManager.ShowFlurryAd(true);
        return true;
    }
}
