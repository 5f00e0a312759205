/*
 * Runs one play session of the scene by wiring input, the mailman, thrown papers, roadside items,
 * levels and rewarded ads together, and decides when a run is lost, resumed or completed. A click
 * shoots the next paper from a fixed pool, and the paper's hit or miss events feed AddScore or
 * AddGameItem. AddGameItem counts down _missedMailBoxes until a game-over coroutine shows the
 * continue window or the level-completed window. A finished ad, or a share that returns a post id,
 * resumes the run with a short grace period. Level, best score and the first-start and fast-start
 * flags persist in PlayerPrefs, and the game mode is chosen once from the stored level.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using VoxelBusters.NativePlugins;
using VoxelBusters.NativePlugins.Demo;
using Norveren;
using Norveren.Event;
using Norveren.Social;
using AdColonyAdvertising;
using GooglePlayGames;

[RequireComponent(typeof(GameCenterComponent))]
public class MainController : Controller 
{
	/// <summary>
	/// Every level divisible by this uses the second game mode; see GetGameMode.
	/// </summary>
	public const int PERIOD_PACKAGE_LEVEL = 3;
	public const string EVENT_ON_FINISHED_LEVEL = "on_finished_level";
	public const string EVENT_SHARE             = "on_share";

	/// <summary>
	/// Misses allowed before game over in normal play, so one miss ends the run.
	/// </summary>
	private const int MAX_MISSED_MAILBOXES = 1;
	/// <summary>
	/// Miss allowance during the grace period after a resume; it goes back to MAX_MISSED_MAILBOXES
	/// after TIME_TO_RESET_GAME seconds.
	/// </summary>
	private const int MAX_MISSED_MAILBOXES_FOR_GOD_MODE = 100;
	
	/// <summary>
	/// Seconds that the post-resume grace period and the car blink last.
	/// </summary>
	private const int TIME_TO_RESET_GAME = 3;
	public const string EVENT_ON_CLICK_REPLAY = "on_click_replay";
	private const string SOUND_ON_SPRITE = "SoundOn";
	private const string SOUND_OFF_SPRITE = "SoundOff";
	private const string MUSIC_OFF_SPRITE = "MusicOff";
	private const string MUSIC_ON_SPRITE = "Music";
	private const string PAUSE_BUTTON = "PauseButton";
	private const string GAMECENTER_LEADERBOARD_ID = "MailManiaLeaderboard";
	private const float RAYCAST_DISTANCE = 50f;
	/// <summary>
	/// A lost run with at least this score asks for a review.
	/// </summary>
	public const int SCORE_TO_SHOW_RATE_ME_DIALOG = 40;


	/// <summary>
	/// Remaining misses; AddGameItem decrements it and ends the run at zero or below.
	/// </summary>
	private int _missedMailBoxes = MAX_MISSED_MAILBOXES;

	/// <summary>
	/// Every GameItem registered through AddGameItem(GameItem); all of them are hidden when a level
	/// completes.
	/// </summary>
	private List<GameItem> _pullGameItems = new List<GameItem>();
	[SerializeField]
	private GameObject _gameOverWindow;
	[SerializeField]
	private GameObject _newBestScoreWindow;
	[SerializeField]
	private GameObject _levelCompletedWindow;
	[SerializeField]
	private UILabel _currentLevelLabel;

	[SerializeField]
	private UISprite _dynamicSprite;
	[SerializeField]
	private UISprite _leaderBoardSprite;
	[SerializeField]
	private UISprite _musicSprite;
	[SerializeField]
	private Camera _screenShotCamera;
	[SerializeField]
	private RenderTexture _renderTexture;
	[SerializeField]
	private GameObject _errorWindow;
	[SerializeField]
	private GameObject _continueWindow;
	[SerializeField]
	private GameObject _smokeParent;
	public  GameObject _secondGameModeTutorial;

	public MailMan mailMan;
	/// <summary>
	/// Side of the mailbox the mailman last entered, passed to each thrown paper's flight.
	/// </summary>
	bool _isCurrentMailBoxLeft;
	public UILabel scoresLabel;
	public UIButton playButton;
	public UIButton resumeButton;
	public UIButton pauseButton;
	public UIButton shareButton;
	public RandomGameItem randomGameItemComponent;
	private int _currentScore;
	private GameCenterComponent _gameCenter;
	private SoundManager _soundManager;
	public GameObject[] pullPapers;
	/// <summary>
	/// Cursor over pullPapers that GetNextPaper advances; it is created in OnStart.
	/// </summary>
	private IEnumerator _paperEnumerator;
	bool _isGamePaused;

	private SharingDemo _shareComponent;
	private RateMyApp _rateMyApp;

	public GameObject circleOne;
	public GameObject circleTwo;
	public GameObject stepOneLabel;
	public GameObject stepTwoLabel;
	public GameObject stepThreeLabel;
	private TutorialComponent _tutorialComponent;
	public UILabel _scoreLabelForShare;
	private Norveren.Social.SocialComponent _socialComponent;
	private ShareFacebookComponent _shareFacebookComponent;
	private LevelsComponent _levelsComponent;
	private GameMode _gameMode;
	/// <summary>
	/// Speed added to the mailman per point, chosen by game mode in SetDeltaVelocityDueToGameMode.
	/// </summary>
	private float _deltaVelocity;
	private GameObject _smokeParticle;
	private AdColonyComponent _adColonyComponent;

	protected override void OnInit()
	{
		_socialComponent = gameObject.AddComponent<FacebookComponent>();
		_socialComponent.Init();

		// This is the first GetGameMode call, so it fixes _gameMode for the rest of the scene.
		_ControlSwipe();
		_shareFacebookComponent = GetComponent<ShareFacebookComponent>();
		Application.targetFrameRate = 60;
		
		_soundManager = SoundManager.GetInstance();
		_soundManager.StopSound();
		_soundManager.ProceedMusic();
		_gameCenter = GetComponent<GameCenterComponent>();
		_shareComponent = GetComponent<SharingDemo>();
		_rateMyApp = GetComponent<RateMyApp>();
		_InstantiateGoogleAnalitic();

		// The stored level is zero-based, so a stored 0 shows as Level 1.
		int level = PlayerPrefs.GetInt("Level") + 1;
		_currentLevelLabel.text = "Level " + level;

		PlayGamesPlatform.Activate();

		// Only logs the sign-in result; nothing here waits for it.
		Social.localUser.Authenticate((bool success) => {
			string log = string.Format("MainController [Login GamePlay Result = {0}]", success);
			Debug.Log(log);
		});

		// Skips the menu when the scene was reloaded by OnClickNextButton.
		FastGameStart();
		SetDeltaVelocityDueToGameMode();
	}

	/// <summary>
	/// The second mode uses its own speed step; every other mode uses the default one.
	/// </summary>
	private void SetDeltaVelocityDueToGameMode()
	{
		if(GetGameMode() is SecondGameMode)
		{
			_deltaVelocity = MailMan.DELTA_VELOCITY_SECOND_MODE;
			return;
		}

		_deltaVelocity = MailMan.DELTA_VELOCITY;
	}
	
	/// <summary>
	/// Each paper reports hit and miss; a hit adds a point and a miss counts toward game over.
	/// </summary>
	private void _AddPaperListeners()
	{
		foreach(GameObject paper in pullPapers)
		{
			PaperDetectComponent paperComponent = paper.GetComponent<PaperDetectComponent>();
			paperComponent.AddListener(PaperDetectComponent.EVENT_PAPER_HIT_MAILBOX, _OnPaperInMailbox);
			paperComponent.AddListener(PaperDetectComponent.EVENT_PAPER_MISS_MAILBOX, _OnPaperMissMailBox);
		}
	}
	
	/// <summary>
	/// The key is a one-shot flag that is deleted after use, so only the reload right after a Next
	/// click starts play without the menu.
	/// </summary>
	private void FastGameStart()
	{
		if(PlayerPrefs.HasKey("ClickedNextButton"))
		{
			OnClickPlayButton();
			PlayerPrefs.DeleteKey("ClickedNextButton");
		}
	}

	/// <summary>
	/// Registers an item so it can be hidden at level end and recycled through RandomGameItem
	/// whenever it dispatches EVENT_ON_BECAME_INVISIBLE.
	/// </summary>
	public void AddGameItem(GameItem gameItem)
	{
		_pullGameItems.Add(gameItem);
		gameItem.AddListener(GameItem.EVENT_ON_BECAME_INVISIBLE, _OnBecameInvisibleGameItem);
	}
	
	private void _OnBecameInvisibleGameItem(GameEvent evt)
	{
		GameItem gameItem = (GameItem)evt.Target;
		_ResetPassedGameItem(gameItem);
	}

	/// <summary>
	/// The tutorial counts as active for as long as the component added in OnStart exists.
	/// </summary>
	private bool _IsTutorial()
	{
		return _tutorialComponent != null;
	}

	private void _OnPaperMissMailBox(GameEvent evt)
	{
		AddGameItem();
	}

	private void _OnPaperInMailbox(GameEvent evt)
	{
		AddScore();
	}

	/// <summary>
	/// The share label is set before EVENT_SHARE is dispatched so listeners see the best score, and
	/// the share sheet then opens with the same score in its text.
	/// </summary>
	public void OnClickShareButton()
	{
		int bestScore = PlayerPrefs.GetInt("BestScore", 0);
		string shareText = _GetTextShare();
		_scoreLabelForShare.text = bestScore.ToString();
		Dispatch(EVENT_SHARE, new GameEvent());
		_shareComponent.ShareURLUsingShareSheet(shareText);
	}

	/// <summary>
	/// Reloads the scene with a flag that FastGameStart consumes to start play at once.
	/// </summary>
	public void OnClickNextButton()
	{
		PlayerPrefs.SetString("ClickedNextButton", String.Empty);
		Application.LoadLevel(Application.loadedLevel);
	}

	string _GetTextShare()
	{
		int bestScore = PlayerPrefs.GetInt("BestScore", 0);
		return "My best score is " + bestScore + ". Can you beat me?";
	}
	
	public void OnClickShareFacebookButton()
	{
		string shareText = _GetTextShare();
		_shareFacebookComponent.ShareLinkWithText(shareText , _OnFinishedShare);
	}

	/// <summary>
	/// Only a result carrying a postId counts as a completed share and grants the continue; any
	/// other result does nothing here.
	/// </summary>
	private void _OnFinishedShare (Facebook.Unity.IShareResult result)
	{
		Debug.Log("MainController::_OnFinishedShare [result] ="+ MiniJSON.Json.Serialize( result.ResultDictionary ) );

		if( result.ResultDictionary.ContainsKey("postId") )
		{
			_ResumeGameFromLastGameOver();
		} 
	}

	protected override void OnStart()
	{
		_InitializeAdColonyComponent(); 
		// Each shot advances this enumerator, and it wraps at the end of the array.
		_paperEnumerator = pullPapers.GetEnumerator();

		base.OnStart ();
		_UpdateDynamicSprites();
		_UpdateMusicSprites();

		_levelsComponent = GetComponentInChildren<LevelsComponent>();
		_levelsComponent.AddListener(LevelsComponent.EVENT_ON_LEVEL_COMPLETED, _OnLevelCompleted);
		_levelsComponent.AddListener(LevelsComponent.EVENT_ON_NEAR_FINISH, _OnNearFinish);

		// On the first launch only the enter-mailbox listener is attached, so mailbox exits and
		// paper hits and misses are not listened to; InitializeEvents is public so the full set
		// can be attached later.
		if(_IsFirstStart())
		{
			_InitializeEventsForTutorial();
			// Any value marks the key as present, since _IsFirstStart only checks HasKey.
			PlayerPrefs.SetInt("NonFirstStart", 0);
			_tutorialComponent = gameObject.AddComponent<TutorialComponent>();
			_tutorialComponent.Initialize();
			return;
		}

		InitializeEvents();
	}

	/// <summary>
	/// Looks up the scene's ad component; if it is missing, the error is logged and no ad listeners
	/// are attached.
	/// </summary>
	private void _InitializeAdColonyComponent()
	{
		_adColonyComponent = GetComponentInChildren<MainSceneAdColonyComponent>();

		if(!_IsAdColonyComponentExist())
			return; 

		_adColonyComponent.AddListener(AdColonyComponent.EVENT_ON_ADS_FINISHED_SUCCESS, 	_OnAdsFinishedSuccess);
		_adColonyComponent.AddListener(AdColonyComponent.EVENT_ON_ADS_FAILED, 			_OnAdsFailed);
		_adColonyComponent.AddListener(AdColonyComponent.EVENT_ON_ADS_DONT_AVAILABLE, 	_OnVideoDontAvailable);
	}
	
	private bool _IsAdColonyComponentExist()
	{
		if(_adColonyComponent == null)
		{
			Debug.LogError("ShopControllet::_InitializeAdColonyAdvertisingComponent [AdColony Advertising Component is missing on scene]");
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// A completed level shows its window at once, and the mailman slows down smoothly instead of
	/// having its speed reset.
	/// </summary>
	private void _OnLevelCompleted (GameEvent evnt)
	{
		_soundManager.StopMusic();
		StartCoroutine(_HandleGameOver(0f, true));
		mailMan.SmoothDecreaseVelocityToDefault();
	}

	/// <summary>
	/// Hides pause as the level end approaches.
	/// </summary>
	private void _OnNearFinish (GameEvent evnt)
	{
		pauseButton.gameObject.SetActive(false);
	}

	private void _OnFailedShareFacebook()
	{
		string text = "You need to install Facebook App to Share";
		
		UILabel label = _errorWindow.GetComponentInChildren<UILabel>(true);
		label.text = text;
		_errorWindow.SetActive(true);
	}
	
	public void ActivateUIAfterTutorial()
	{
		pauseButton.gameObject.SetActive(true);
		scoresLabel.gameObject.SetActive(true);
	}

	void _InitializeEventsForTutorial ()
	{
		mailMan.AddListener(MailMan.EVENT_ON_COLLISION_ENTER_MAILBOX, _OnMailManEnterMailBox);
	}

	/// <summary>
	/// Full listener set for normal play: mailbox enter and exit, the middle-velocity threshold,
	/// and every paper's hit and miss.
	/// </summary>
	public void InitializeEvents()
	{
		mailMan.AddListener(MailMan.EVENT_ON_COLLISION_EXIT_MAILBOX, _OnMailManExitMailBox);
		mailMan.AddListener(MailMan.EVENT_ON_COLLISION_ENTER_MAILBOX, _OnMailManEnterMailBox);
		mailMan.AddListener(MailMan.EVENT_ON_PASS_MIDDLE_VELOCITY,_OnPassMiddleVelocity);
		_AddPaperListeners();
	}

	/// <summary>
	/// The mailbox's first child is named for its side, and any name other than Left counts as
	/// right. Example: a child named Left makes the next shot pass true as the side.
	/// </summary>
	private void _OnMailManEnterMailBox(GameEvent evt)
	{
		GameObject mailBoxObject=(GameObject)evt.Target;
		GameObject mailPosition = mailBoxObject.transform.GetChild(0).gameObject;
		
		if(mailPosition.name == "Left")
		{
			_isCurrentMailBoxLeft = true;
			return;
		}else
		{
			_isCurrentMailBoxLeft = false;
		}
	}

	/// <summary>
	/// Leaving a mailbox whose item reports no newspaper counts as a miss; a Package always reports
	/// one, so passing it never does.
	/// </summary>
	private void _OnMailManExitMailBox(GameEvent evt)
	{
		GameObject mailBoxObject=(GameObject)evt.Target;
		GameItem gameItem = mailBoxObject.GetComponent<GameItem>();
		if(!gameItem.IsContainsNewsPaper())
		{
			AddGameItem();
		}
	}

	/// <summary>
	/// Once the mailman passes the middle velocity, item spacing drops to
	/// RandomGameItem.MINIMAL_STEP_GAME_ITEM.
	/// </summary>
	private void _OnPassMiddleVelocity(GameEvent evt)
	{
		randomGameItemComponent.SetMinimalStepGameItem(RandomGameItem.MINIMAL_STEP_GAME_ITEM);
	}

	/// <summary>
	/// Returns the papers in array order and starts again from the first after the last, so three
	/// papers come out as A, B, C, A. Reset rewinds the enumerator so that MoveNext can succeed
	/// again.
	/// </summary>
	private GameObject GetNextPaper()
	{
		if(_paperEnumerator.MoveNext())
		{
			return (GameObject)_paperEnumerator.Current;
		}

		_paperEnumerator.Reset();
		return GetNextPaper();
	}
	
	void Update () 
	{
		if(Input.GetKeyDown(KeyCode.Alpha1))
		{
			PlayerPrefs.DeleteAll();
		}

		// Shots are ignored unless a run is going and the game is not paused.
		if(!IsGameProceed())
		{
			return;
		}

		if(_isGamePaused)
		{
			return;
		}

		if(Input.GetKeyDown(KeyCode.Mouse0))
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;

			// A click on the pause button collider within RAYCAST_DISTANCE is not also a shot; any
			// other hit, or no hit, shoots.
			if (Physics.Raycast (ray, out hit, RAYCAST_DISTANCE))
			{
				if(_IsWeHitPauseButton(hit))
					return;
			}

			// The active game mode handles the shot.
			GetGameMode().ShotPaper();
		}
	}

	/// <summary>
	/// Places the next paper at the mailman's position and rotation, then starts a flight with the
	/// side and speed current at that moment. A new FlyPaperComponent is added to the controller
	/// for every shot, and when it reports EVENT_FINISHED_FLY the paper is checked for a mailbox
	/// hit.
	/// </summary>
	public void ShotPaper()
	{
		GameObject paper = GetNextPaper();
		
		if(paper == null)
		{
			return;
		}

		paper.transform.position = mailMan.transform.position;
		paper.transform.rotation = mailMan.transform.rotation;

		FlyPaperComponent fallComponent = gameObject.AddComponent<FlyPaperComponent>();
		fallComponent.AddListener(FlyPaperComponent.EVENT_FINISHED_FLY, _OnPaperFinishedFly);
		fallComponent.Fly(paper.transform, mailMan.transform.position, _isCurrentMailBoxLeft, mailMan.GetVelocity());
	}

	private bool _IsWeHitPauseButton (RaycastHit hit)
	{
		return hit.collider.gameObject.name == PAUSE_BUTTON; 
	}

	/// <summary>
	/// The flight reports the paper's Transform; the detect component then dispatches a miss if no
	/// mailbox trigger was entered during the flight.
	/// </summary>
	private void _OnPaperFinishedFly (GameEvent evt)
	{
		Transform paper = (Transform)evt.Target;
		paper.GetComponent<PaperDetectComponent>().CheckPaperInMailBox();
	}

	/// <summary>
	/// Counts one miss. With the normal allowance of 1, the first miss drops the count to 0 and
	/// ends the run; during the grace period it drops from 100 to 99 and nothing else happens. The
	/// counter is decremented even when no run is going, but then the run is not ended a second
	/// time.
	/// </summary>
	public void AddGameItem()
	{
		Debug.Log("AddGameItem");
		_missedMailBoxes--;
		if(_missedMailBoxes <= 0)
		{
			if(!IsGameProceed())
			{
				return;
			}

			// Example: a run lost at score 40 or more asks for a review before the lose sound
			// plays.
			if(_currentScore >= SCORE_TO_SHOW_RATE_ME_DIALOG)
			{
				_rateMyApp.AskForReview();
			}

			_PlayLoseSound();
			_EnableEffectOnCarAfterGameOver();
		}
	}

	/// <summary>
	/// Waits delayTime, then disables swiping, shows the result windows and switches the HUD to the
	/// share state. A completed level hides all registered game items and leaves the run flag and
	/// speed as they are. A lost run resets the mailman speed and clears isGameProceed, which stops
	/// shooting in Update.
	/// </summary>
	private IEnumerator _HandleGameOver (float delayTime, bool isLevelCompleted = false)
	{
		yield return new WaitForSeconds(delayTime);

		GetComponent<SwiperComponent>().enabled = false;
		_SetGameOverScoresLabels(isLevelCompleted);
		_OnGameOver();
		scoresLabel.gameObject.SetActive(false);
		shareButton.gameObject.SetActive(true);
		pauseButton.gameObject.SetActive(false);

		if(isLevelCompleted)
		{
			DisableGameItems();
			yield break;
		}

		ResetMailManVelocity();
		isGameProceed = false;
	}

	/// <summary>
	/// Stops input and movement at once, ahead of the second mode's delayed game-over windows.
	/// </summary>
	private void _StopGameProcess ()
	{
		GetComponent<SwiperComponent>().enabled = false;
		ResetMailManVelocity();
		isGameProceed = false;
	}

	/// <summary>
	/// In the second mode the car stops at once, smoke spawns at _smokeParent and the windows
	/// appear two seconds later; other modes show them immediately.
	/// </summary>
	private void _EnableEffectOnCarAfterGameOver ()
	{
		if(GetGameMode() is SecondGameMode)
		{
			_StopGameProcess();
			StartCoroutine(_HandleGameOver(2f, false));
			_smokeParticle = (GameObject)Instantiate(Resources.Load("SmokeParticle"), _smokeParent.transform.position,_smokeParent.transform.rotation);
			return;
		}
		
		StartCoroutine(_HandleGameOver(0f, false));
	}

	/// <summary>
	/// Music stops before the mode's lose clip plays.
	/// </summary>
	private void _PlayLoseSound ()
	{
		_soundManager.StopMusic();

		if(GetGameMode() is SecondGameMode)
		{
			_soundManager.PlayOneShotAudio(_soundManager.loseSecondModeClip);
			return;
		}

		_soundManager.PlayOneShotAudio(_soundManager.loseClip);
	}

	/// <summary>
	/// Hides every paper and tells listeners the level ended.
	/// </summary>
	private void _OnGameOver ()
	{
		_ActivatePapers(false);
		Dispatch(EVENT_ON_FINISHED_LEVEL, new GameEvent());
	}

	private void _DestroyPapers()
	{
		foreach(GameObject paper in pullPapers)
		{
			Destroy(paper);
		}
	}

	private void _ActivatePapers(bool value)
	{
		foreach(GameObject paper in pullPapers)
		{
			paper.SetActive(value);
		}
	}
	public void OnClickSoundButton()
	{
		_soundManager.SwitchSoundsPlaying();
		_UpdateDynamicSprites();
	}

	public void OnClickMusicButton()
	{
		_soundManager.SwitchMusicPlaying();
		_UpdateMusicSprites();
	}

	public void OnClickWatchVideoAdButton()
	{
		_adColonyComponent.PlayAdvertisingVideo(false, false);
	}

	/// <summary>
	/// Continues a lost run after a completed ad or share. The UI returns to play, and the miss
	/// allowance is raised to 100 for TIME_TO_RESET_GAME seconds while the car blinks; then
	/// _DisableGodMode restores one allowed miss. The score is not reset, so the run continues from
	/// where it was lost.
	/// </summary>
	private void _ResumeGameFromLastGameOver ()
	{
		if(_smokeParticle != null)
		{
			// Smoke from a second-mode loss is removed two seconds later rather than at once.
			Destroy(_smokeParticle, 2f);
		}

		_continueWindow.SetActive(false);
		_ActivatePapers(true);
		scoresLabel.gameObject.SetActive(true);
		shareButton.gameObject.SetActive(false);
		pauseButton.gameObject.SetActive(true);
		_soundManager.ProceedMusic();
		_missedMailBoxes = MAX_MISSED_MAILBOXES_FOR_GOD_MODE;
		isGameProceed = true;
			
		// Swiping is re-enabled only in the second mode, because _ControlSwipe keeps it off in the
		// first mode.
		if(GetGameMode() is SecondGameMode)
		{
			GetComponent<SwiperComponent>().enabled = true;
		}
		
		// Invoke runs on scaled time, so pausing during the grace period also delays its end.
		Invoke("_DisableGodMode", TIME_TO_RESET_GAME);
		mailMan.EnableBlinkPostCar(TIME_TO_RESET_GAME);
	}

	private void _DisableGodMode()
	{
		_ResetMissedMailBoxes();
	}

	private void ResetMailManVelocity()
	{
		mailMan.SetDefaultVelocity();
	}

	/// <summary>
	/// A completed level destroys the paper pool and hands over to the level window, which does its
	/// own best-score check. A lost run shows the continue window and stores and reports a new best
	/// only when the score beats the saved one.
	/// </summary>
	private void _SetGameOverScoresLabels(bool isLevelCompleted)
	{
		if(isLevelCompleted)
		{
			_DestroyPapers();
			_ShowLevelCompletedWindow();
			return;
		}

		_ShowContinueWindow();

		int bestScore = PlayerPrefs.GetInt("BestScore",0);
		
		if (_currentScore > bestScore)
		{
			PlayerPrefs.SetInt("BestScore", _currentScore);
			_OnBestScoreArchive(_currentScore);
			return;
		}
	}

	/// <summary>
	/// Shows the stored Level as it is, without the +1 that OnInit adds for the level label.
	/// </summary>
	private void _ShowLevelCompletedWindow ()
	{
		int bestScore = PlayerPrefs.GetInt("BestScore",0);
		
		UILabel mailmanLabel = _levelCompletedWindow.transform.FindChild("MailManLabel").GetComponent<UILabel>();
		
		if (_currentScore > bestScore)
		{
			PlayerPrefs.SetInt("BestScore", _currentScore);
			_OnBestScoreArchive(_currentScore);
		}

		mailmanLabel.text = PlayerPrefs.GetInt("Level").ToString();
		_levelCompletedWindow.SetActive(true);
	}

	private void _ShowContinueWindow ()
	{
		_continueWindow.SetActive(true);
	}

	private void _OnBestScoreArchive(int score)
	{
		_ReportScore(score);
	}

	/// <summary>
	/// Reports to the leaderboard and only logs the outcome.
	/// </summary>
	private void _ReportScore (int score)
	{
		Social.ReportScore (score, "LEADERBOARD_ID_PLACEHOLDER", (bool success) => {
			string log = string.Format("MainController::_ReportScore [State = {0}]", success);
			Debug.Log(log);
		});
	}

	public void OnClickLeaderBoard()
	{
		PlayGamesPlatform.Instance.ShowLeaderboardUI("LEADERBOARD_ID_PLACEHOLDER");
	}

	/// <summary>
	/// timeScale 0 freezes scaled time, and _isGamePaused also stops Update from shooting, since
	/// input is still read while time is frozen.
	/// </summary>
	public void OnClickPauseButton()
	{
		_isGamePaused = true;
		_dynamicSprite.gameObject.SetActive(true);
		_musicSprite.gameObject.SetActive(true);
		_leaderBoardSprite.gameObject.SetActive(true);
		pauseButton.gameObject.SetActive(false);
		resumeButton.gameObject.SetActive(true);
		Time.timeScale = 0;
	}

	public void OnClickResumeButton()
	{
		_dynamicSprite.gameObject.SetActive(false);
		_musicSprite.gameObject.SetActive(false);
		_leaderBoardSprite.gameObject.SetActive(false);
		
		pauseButton.gameObject.SetActive(true);
		resumeButton.gameObject.SetActive(false);
		Time.timeScale = 1;
		_isGamePaused = false;
	}

	public bool IsGamePaused()
	{
		return _isGamePaused;
	}

	public void OnClickCloseWindowButton()
	{
		_errorWindow.SetActive(false);
	}
	
	public void SwitchGameProcess(bool state)
	{
		isGameProceed = state;
	}

	private void _ResetMissedMailBoxes ()
	{
		_missedMailBoxes = MAX_MISSED_MAILBOXES;
	}

	/// <summary>
	/// Each point also speeds up the mailman by _deltaVelocity, so the game gets faster as the
	/// score rises.
	/// </summary>
	public void AddScore()
	{
		_currentScore++;
		scoresLabel.text = _currentScore.ToString();
		mailMan.AddVelocity(_deltaVelocity);
	}

	public void ResetScore()
	{
		_currentScore = 0;
		scoresLabel.text = _currentScore.ToString();
	}

	public bool IsGameProceed()
	{
		return isGameProceed;
	}

	/// <summary>
	/// Starts the run and hides the menu buttons; during the tutorial, the score and pause button
	/// stay hidden until ActivateUIAfterTutorial.
	/// </summary>
	public void OnClickPlayButton()
	{
		isGameProceed = true;
		
		_dynamicSprite.gameObject.SetActive(false);
		_musicSprite.gameObject.SetActive(false);
		_leaderBoardSprite.gameObject.SetActive(false);
		playButton.gameObject.SetActive(false);
		
		if(!_IsTutorial())
		{
			scoresLabel.gameObject.SetActive(true);
			pauseButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// True until OnStart stores the NonFirstStart key.
	/// </summary>
	private bool _IsFirstStart()
	{
		return !PlayerPrefs.HasKey("NonFirstStart");
	}

	public void OnClickReplayButton()
	{
		Application.LoadLevel(Application.loadedLevel);
	}

	private void _ResetPassedGameItem(GameItem gameItem)
	{
		randomGameItemComponent.ResetPassedGameItem(gameItem);
	}

	/// <summary>
	/// Any sound volume above zero shows the on sprite; zero or less shows the off sprite.
	/// </summary>
	private void _UpdateDynamicSprites()
	{
		float sounds = _soundManager.GetSoundsVolume();
		
		if(sounds > 0)
		{
			UIButton button = _dynamicSprite.GetComponent<UIButton>();
			button.normalSprite = SOUND_ON_SPRITE;
			return;
		}
		
		_dynamicSprite.GetComponent<UIButton>().normalSprite = SOUND_OFF_SPRITE;
	}

	private void _UpdateMusicSprites()
	{
		float musics = _soundManager.GetMusicVolume();
		
		if(musics > 0)
		{
			_musicSprite.GetComponent<UIButton>().normalSprite = MUSIC_ON_SPRITE;
			return;
		}
		
		_musicSprite.GetComponent<UIButton>().normalSprite = MUSIC_OFF_SPRITE;
	}

	/// <summary>
	/// Creates the analytics object from the GAv4 resource only when no instance exists yet.
	/// AnaliticManager is also added only in that case, so a scene reload does not duplicate either
	/// of them.
	/// </summary>
	private void _InstantiateGoogleAnalitic()
	{
		if(GoogleAnalyticsV4.instance != null)
		{
			return;
		}
		
		var googleAnaliticsObject = ((GameObject)GameObject.Instantiate (Resources.Load ("GAv4"))).GetComponent<GoogleAnalyticsV4>();
		googleAnaliticsObject.androidTrackingCode = "UA-TRACKING-ID-PLACEHOLDER";
		googleAnaliticsObject.IOSTrackingCode = "UA-TRACKING-ID-PLACEHOLDER";
		googleAnaliticsObject.otherTrackingCode = "UA-TRACKING-ID-PLACEHOLDER";
		googleAnaliticsObject.productName = Game.Constants.APP_NAME;
		googleAnaliticsObject.bundleIdentifier = Game.Constants.BUNDLE_IDENTIFIER;
		googleAnaliticsObject.bundleVersion = Game.Constants.BUNDLE_VERSION;
		googleAnaliticsObject.logLevel = GoogleAnalyticsV4.DebugMode.VERBOSE;
		googleAnaliticsObject.gameObject.SetActive(true);
		
		AnaliticManager analiticManager = gameObject.AddComponent<AnaliticManager>();
		analiticManager.Initialize();
	}

	/// <summary>
	/// The stored level is zero-based, so the level being played is stored + 1, and each level
	/// divisible by PERIOD_PACKAGE_LEVEL uses the second mode. Example: stored 2 gives level 3 and
	/// SecondGameMode; stored 3 gives level 4 and FirstGameMode. The first result is cached in
	/// _gameMode and returned from then on, even if the stored level changes before the scene
	/// reloads.
	/// </summary>
	public GameMode GetGameMode ()
	{
		int currentlevel = PlayerPrefs.GetInt("Level", 0) + 1;
		
		if(currentlevel % PERIOD_PACKAGE_LEVEL == 0)
		{
			if(_gameMode == null)
			{
				_gameMode = new SecondGameMode();
			}
			
			return _gameMode;
		}
		
		if(_gameMode == null)
		{
			_gameMode = new FirstGameMode();
		}
		
		return _gameMode;
	}
	
	/// <summary>
	/// The first mode plays without swiping, so the swiper is disabled from the start.
	/// </summary>
	private void _ControlSwipe()
	{
		if(GetGameMode() is FirstGameMode)
		{
			GetComponent<SwiperComponent>().enabled = false;
		}
	}

	private void DisableGameItems()
	{
		foreach(GameItem item in _pullGameItems)
		{
			item.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// A fully watched ad grants the continue.
	/// </summary>
	private void _OnAdsFinishedSuccess(GameEvent evnt)
	{
		_ResumeGameFromLastGameOver();
	}
	
	/// <summary>
	/// Reuses the error window and writes the message into its first UILabel, including an inactive
	/// one.
	/// </summary>
	private void _OnAdsFailed(GameEvent evnt)
	{
		string text = "Something went wrong. Please try again";

		UILabel label = _errorWindow.GetComponentInChildren<UILabel>(true);
		label.text = text;
		_errorWindow.SetActive(true);
	}
	
	private void _OnVideoDontAvailable(GameEvent evnt)
	{
		string text = "Sorry. There is no available videos at the moment";

		UILabel label = _errorWindow.GetComponentInChildren<UILabel>(true);
		label.text = text;
		_errorWindow.SetActive(true);
	}
}
