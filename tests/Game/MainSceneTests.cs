/*
 * Tests play the Main scene through a Play object that loads the scene, runs an optional setup
 * action first, and takes text commands such as "click X", "tap", "frames N" and "key K". Two
 * helpers build the common starting states. _Playing presses Play with a chosen stored best score,
 * and _Lost builds on it by scoring a number of hits and then letting a mailbox pass. Each test
 * disposes its Play with using. The tests assert on PlayerPrefs, label texts, what is shown, the
 * Output log and GoogleAnalyticsV4.SentHits.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The scene Main in the first mode, played through the Player as a user plays it.</summary>
public class MainSceneTests
{
	/// <summary>
	/// The setup action runs Play.NotFirstStart and stores BestScore before the scene reads its
	/// prefs; the default of 0 means any round with one hit beats it.
	/// </summary>
	private static Play _Playing(int bestScore = 0)
	{
		Play play = new Play("Main", () => { Play.NotFirstStart(); PlayerPrefs.SetInt("BestScore", bestScore); });
		play.Do("click PlayButton");
		return play;
	}

	/// <summary>
	/// The round's score equals hits before the pass. For example, _Lost(2) scores 2 against a
	/// stored 0, which the loss test then finds saved as BestScore.
	/// </summary>
	private static Play _Lost(int hits)
	{
		Play play = _Playing();
		for (int i = 0; i < hits; i++)
		{
			play.ThrowAtNextMailbox();
		}
		play.PassNextMailbox();
		// Two frames after the pass come before callers assert on the ContinueWindow, as the video
		// test also waits after its final pass.
		play.Do("frames 2");
		return play;
	}

	[Fact]
	public void StartShowsTheStoredLevelAndPlaysMusic()
	{
		// The shown level is the stored one plus one: stored 3 shows "Level 4", and unset shows
		// "Level 1" after a replay.
		using (Play play = new Play("Main", () => PlayerPrefs.SetInt("Level", 3)))
		{
			Assert.Equal("Level 4", play.Text("LevelLabel"));
			Assert.True(play.Shown("PlayButton") && play.Shown("SoundButton") && play.Shown("MusicButton") && play.Shown("LeaderboardButton"));
			Assert.True(play.Find("SoundManager").GetComponent<AudioSource>().isPlaying);
		}
	}

	[Fact]
	public void FirstStartTutorialStopsThreeTimesThenPlays()
	{
		// With no setup action the first-start tutorial runs, and by the end the NonFirstStart key
		// exists.
		using (Play play = new Play())
		{
			play.Do("click PlayButton");
			play.Until(() => play.Shown("StepOneLabel"));
			// The van's x at step one is still the same 30 frames later, so the tutorial halts
			// movement until a tap.
			float stopped = play.Van.transform.position.x;
			play.Do("frames 30");
			Assert.Equal(stopped, play.Van.transform.position.x);
			play.Do("tap");
			play.Until(() => play.Shown("StepTwoLabel"));
			play.Do("tap");
			// A "+1" in HUDText confirms the step-two tap scored before step three appears; the
			// score label stays hidden until the last tap.
			play.Until(() => play.Find("HUDText").GetComponent<HUDText>().ShownTexts.Contains("+1"));
			play.Until(() => play.Shown("StepThreeLabel"));
			Assert.False(play.Shown("ScoreLabel"));
			play.Do("tap");
			Assert.True(play.Shown("ScoreLabel") && play.Shown("PauseButton"));
			Assert.Equal("1", play.Text("ScoreLabel"));
			Assert.True(PlayerPrefs.HasKey("NonFirstStart"));
		}
	}

	[Fact]
	public void AHitScoresAndSpeedsUp()
	{
		using (Play play = _Playing())
		{
			play.ThrowAtNextMailbox();
			play.Do("frames 20");
			Assert.Equal("1", play.Text("ScoreLabel"));
			// One hit is expected to set the velocity to exactly 15.25, so any change to the
			// speed-up will fail this float equality.
			Assert.Equal(15.25f, play.Van.GetVelocity());
			Assert.Contains("+1", play.Find("HUDText").GetComponent<HUDText>().ShownTexts);
			Assert.Contains("plays once MailBoxHit", play.Output);
		}
	}

	[Fact]
	public void APassedMailboxEndsTheRoundAndKeepsABeatenBestScore()
	{
		using (Play play = _Lost(2))
		{
			Assert.True(play.Shown("ContinueWindow") && play.Shown("ShareButton"));
			Assert.False(play.Shown("PauseButton"));
			Assert.Equal(2, PlayerPrefs.GetInt("BestScore"));
			Assert.Contains("[SoundSource] plays Lose", play.Output);
			Assert.Contains(GoogleAnalyticsV4.SentHits, h => h.Contains("Level") && h.Contains("Progress"));
			// After a replay, the leaderboard button reports the local player with the best score
			// of 2 kept from the lost round.
			play.Do("click ReplayButton");
			play.Do("click LeaderboardButton");
			Assert.Contains("LocalPlayer 2", play.Output);
		}
	}

	[Fact]
	public void ABestScoreNotBeatenStays()
	{
		using (Play play = _Playing(5))
		{
			// A tap and 30 frames end this round without beating the stored 5, so the stored value
			// stays.
			play.Do("tap");
			play.Do("frames 30");
			Assert.True(play.Shown("ContinueWindow"));
			Assert.Equal(5, PlayerPrefs.GetInt("BestScore"));
		}
	}

	[Fact]
	public void WatchingTheVideoResumesWithSpareMissesForThreeSeconds()
	{
		using (Play play = _Lost(1))
		{
			// After the video the car is hidden, then shown again within 15 frames. A pass right
			// away does not end the round, but after 200 more frames a pass does.
			play.Do("click WatchVideoButton");
			Assert.False(play.Shown("ContinueWindow"));
			MeshRenderer car = play.Find("PostCar").GetComponent<MeshRenderer>();
			Assert.False(car.enabled);
			play.Do("frames 15");
			Assert.True(car.enabled);
			play.PassNextMailbox();
			Assert.False(play.Shown("ContinueWindow"));
			play.Do("frames 200");
			play.PassNextMailbox();
			play.Do("frames 2");
			Assert.True(play.Shown("ContinueWindow"));
		}
	}

	[Fact]
	public void NoVideoAndAFailedVideoShowTheirTexts()
	{
		using (Play play = _Lost(0))
		{
			// Calling the result callback directly with false stands for a failed reward and shows
			// the generic error text.
			AdColony.OnV4VCResult(false, "Continue", 0);
			Assert.Equal("Something went wrong. Please try again", play.Text("ErrorLabel"));
			play.Do("click CloseButton");
			Assert.False(play.Shown("ErrorWindow"));
			// With a different zone configured, the button finds no video, shows the no-video text
			// and leaves the ContinueWindow open.
			AdColony.Configure("version:1.0,store:google", "app", "another zone");
			play.Do("click WatchVideoButton");
			Assert.Equal("Sorry. There is no available videos at the moment", play.Text("ErrorLabel"));
			Assert.True(play.Shown("ContinueWindow"));
		}
	}

	[Fact]
	public void AFacebookShareResumesTheRound()
	{
		using (Play play = _Lost(1))
		{
			play.Do("click ShareFacebookButton");
			Assert.Contains("My best score is 1. Can you beat me?", play.Output);
			Assert.False(play.Shown("ContinueWindow"));
			// The round must resume after the share, so the van's x has to grow over 10 frames.
			float x = play.Van.transform.position.x;
			play.Do("frames 10");
			Assert.True(play.Van.transform.position.x > x);
		}
	}

	[Fact]
	public void ShareSendsTheBestScoreText()
	{
		using (Play play = _Lost(1))
		{
			play.Do("click ShareButton");
			Assert.Equal("1", play.Text("ShareScoreLabel"));
			Assert.Contains("My best score is 1. Can you beat me?", play.Output);
			Assert.Contains(GoogleAnalyticsV4.SentHits, h => h.Contains("Share") && h.Contains("ClickShare"));
		}
	}

	[Fact]
	public void ReplayStartsANewRoundKeepingBestScoreAndLevel()
	{
		using (Play play = _Lost(1))
		{
			play.Do("click ReplayButton");
			Assert.Equal("Level 1", play.Text("LevelLabel"));
			Assert.True(play.Shown("PlayButton"));
			Assert.False(play.Shown("ContinueWindow"));
			Assert.Equal(1, PlayerPrefs.GetInt("BestScore"));
			// A second start skips the tutorial, because the first round already stored
			// NonFirstStart.
			play.Do("click PlayButton");
			play.Do("frames 60");
			Assert.False(play.Shown("StepOneLabel"));
			Assert.True(play.Shown("ScoreLabel"));
			play.Do("click PauseButton");
			play.Do("click SoundButton");
			// Exactly one DisableSound hit must be sent by the single toggle from the pause menu.
			Assert.Single(GoogleAnalyticsV4.SentHits, h => h.Contains("DisableSound"));
		}
	}

	[Fact]
	public void PastTheLevelDistanceTheLevelIsCompletedAndNextStartsAtOnce()
	{
		using (Play play = _Playing())
		{
			// The loop throws only at items nearer than x 200 and otherwise advances one frame.
			// The ContinueWindow check on each pass proves no mailbox was missed on the way to
			// LevelCompletedWindow.
			while (!play.Shown("LevelCompletedWindow"))
			{
				Assert.False(play.Shown("ContinueWindow"));
				if (play.NextItem().transform.position.x < 200f)
				{
					play.ThrowAtNextMailbox();
				}
				else
				{
					play.Do("frames 1");
				}
			}
			// Completing the first level stores Level 1, and Next then shows "Level 2" and moves
			// the van without needing the PlayButton.
			Assert.Equal(1, PlayerPrefs.GetInt("Level"));
			Assert.Equal("1", play.Text("MailManLabel"));
			Assert.False(play.Shown("PauseButton"));
			Assert.False(play.Shown("Paper1"));
			play.Do("click NextButton");
			Assert.Equal("Level 2", play.Text("LevelLabel"));
			Assert.False(play.Shown("PlayButton"));
			float x = play.Van.transform.position.x;
			play.Do("frames 10");
			Assert.True(play.Van.transform.position.x > x);
		}
	}

	[Fact]
	public void PauseFreezesTheRoundAndResumeRestoresIt()
	{
		using (Play play = _Playing())
		{
			play.Do("frames 30");
			play.Do("click PauseButton");
			Assert.True(play.Shown("SoundButton") && play.Shown("ResumeButton"));
			float x = play.Van.transform.position.x;
			// Neither the 120 paused frames nor a tap may move the van or end the round.
			play.Do("frames 120");
			play.Do("tap");
			play.Do("frames 30");
			Assert.Equal(x, play.Van.transform.position.x);
			Assert.False(play.Shown("ContinueWindow"));
			play.Do("click ResumeButton");
			play.Do("frames 10");
			Assert.True(play.Van.transform.position.x > x);
			// Do returns a message instead of clicking when the target is not on screen.
			Assert.Equal("ResumeButton is not on screen", play.Do("click ResumeButton"));
		}
	}

	[Fact]
	public void SoundAndMusicSwitchBetweenOnAndOff()
	{
		using (Play play = new Play())
		{
			play.Do("click SoundButton");
			Assert.Equal("SoundOff", play.Find("SoundButton").GetComponent<UIButton>().normalSprite);
			// The default of 1 makes this fail if the volume key was never written.
			Assert.Equal(0f, PlayerPrefs.GetFloat("soundVolume", 1f));
			play.Do("click MusicButton");
			Assert.Equal("MusicOff", play.Find("MusicButton").GetComponent<UIButton>().normalSprite);
			Assert.Equal(0f, play.Find("SoundManager").GetComponent<AudioSource>().volume);
			Assert.Contains(GoogleAnalyticsV4.SentHits, h => h.Contains("DisableSound"));
			Assert.Contains(GoogleAnalyticsV4.SentHits, h => h.Contains("DisableMusic"));
			play.Do("click SoundButton");
			play.Do("click MusicButton");
			Assert.Equal("SoundOn", play.Find("SoundButton").GetComponent<UIButton>().normalSprite);
			// The music-on sprite is named "Music", not "MusicOn".
			Assert.Equal("Music", play.Find("MusicButton").GetComponent<UIButton>().normalSprite);
			Assert.Equal(1f, play.Find("SoundManager").GetComponent<AudioSource>().volume);
		}
	}

	[Fact]
	public void TheStreetIsEndlessAndPedestriansWalk()
	{
		using (Play play = _Playing())
		{
			GameObject street = play.Find("Street1");
			Transform pedestrian = street.transform.Find("Pedestrian");
			Vector3 start = pedestrian.position;
			play.Do("frames 60");
			Assert.NotEqual(start, pedestrian.position);
			// Hits are thrown until the next item is at x 52 or beyond, then the van passes 50.
			// Street1 is expected to have jumped to x 294, with its pedestrian still ahead of it.
			while (play.NextItem().transform.position.x < 52f)
			{
				play.ThrowAtNextMailbox();
			}
			play.Until(() => play.Van.transform.position.x > 50f);
			play.Do("frames 2");
			Assert.Equal(294f, street.transform.position.x);
			Assert.True(pedestrian.position.x > 294f);
		}
	}

	[Fact]
	public void TheCameraFollowsATargetAheadOfTheVan()
	{
		using (Play play = _Playing())
		{
			play.Do("frames 90");
			// The target must match to 2 decimal places, the camera only to whole units.
			Assert.Equal(play.Van.transform.position.x + 10f, play.Find("CameraTarget").transform.position.x, 2);
			Assert.Equal(play.Van.transform.position.x - 14f, play.Find("Main Camera").transform.position.x, 0);
		}
	}

	[Fact]
	public void FpsLabelAndTutorialArrowsUpdate()
	{
		using (Play play = new Play())
		{
			Transform arrow = play.Find("FirstArrow").transform;
			play.Do("frames 15");
			// After 15 frames the arrow sits at 27.5 to one decimal, and later it keeps moving
			// within 20 to 35.
			Assert.Equal(27.5f, arrow.localPosition.x, 1);
			play.Do("frames 30");
			float x = arrow.localPosition.x;
			play.Do("frames 16");
			// After 61 frames in total the FPS label reads "60".
			Assert.Equal("60", play.Text("FPS"));
			Assert.NotEqual(x, arrow.localPosition.x);
			Assert.InRange(arrow.localPosition.x, 20f, 35f);
		}
	}

	[Fact]
	public void DebugKeysWipeSavedProgress()
	{
		using (Play play = new Play("Main", () => PlayerPrefs.SetInt("Level", 2)))
		{
			play.Do("key 1");
			Assert.False(PlayerPrefs.HasKey("NonFirstStart"));
			// Level is set again so the key O check does not depend on what key 1 removed.
			PlayerPrefs.SetInt("Level", 2);
			play.Do("key O");
			Assert.False(PlayerPrefs.HasKey("Level"));
		}
	}
}
