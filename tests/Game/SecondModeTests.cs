/*
 * Tests for the mode played at the third level, which start Main with the saved level index set to
 * 2 and then press Play. The tutorial test walks its two steps: a tap clears the first, and only a
 * swipe clears the second. The other two tests find the lane of the first package and either swipe
 * away from it or steer into it, then check the score, the speed, the stopped van and the continue
 * window.
 */
using System;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

/// <summary>Every third level: packages on the lanes, swipes between lanes, and its tutorial.</summary>
public class SecondModeTests
{
	private static Play _Level3(bool tutorialSeen)
	{
		Play play = new Play("Main", () =>
		{
			Play.NotFirstStart();
			// The saved level index is zero based: 2 shows as "Level 3".
			PlayerPrefs.SetInt("Level", 2);
			if (tutorialSeen)
			{
				// Only the key's presence is checked later (HasKey), so the value stored here is
				// empty.
				PlayerPrefs.SetString("NonFirstStartSecondMode", string.Empty);
			}
		});
		play.Do("click PlayButton");
		return play;
	}

	private static float _NearestLane(float z)
	{
		// OrderBy is a stable sort, so on a tie the lane listed first wins: left, then centre,
		// then right.
		return new[] { Scenes.LANE_LEFT, Scenes.LANE_CENTER, Scenes.LANE_RIGHT }.OrderBy(l => Math.Abs(l - z)).First();
	}

	[Fact]
	public void TheTutorialStopsForAClickThenForASwipe()
	{
		using (Play play = _Level3(false))
		{
			Assert.Equal("Level 3", play.Text("LevelLabel"));
			play.Until(() => play.Shown("StepOneLabel"));
			// The first step freezes time until the tap.
			Assert.Equal(0f, Time.timeScale);
			play.Do("tap");
			Assert.Equal(1f, Time.timeScale);
			Assert.True(play.Shown("ScoreLabel") && play.Shown("PauseButton"));
			play.Until(() => play.Shown("StepTwoLabel"));
			play.Do("tap");
			// A tap does not clear the second step; only the swipe that follows does, and that
			// swipe also saves the tutorial key.
			Assert.True(play.Shown("StepTwoLabel"));
			play.Do("swipe left");
			Assert.Equal(1f, Time.timeScale);
			Assert.True(PlayerPrefs.HasKey("NonFirstStartSecondMode"));
			// Twenty frames let the lane change finish before the van's z is read.
			play.Do("frames 20");
			Assert.Equal("left", Commands.Lane(play.Van.transform.localPosition.z));
			// A second swipe left leaves the van in the left lane, so there is no lane beyond it.
			play.Do("swipe left");
			play.Do("frames 20");
			Assert.Equal("left", Commands.Lane(play.Van.transform.localPosition.z));
			// A swipe while paused leaves the round frozen.
			play.Do("click PauseButton");
			float x = play.Van.transform.position.x;
			play.Do("swipe right");
			play.Do("frames 20");
			Assert.Equal(0f, Time.timeScale);
			Assert.Equal(x, play.Van.transform.position.x);
		}
	}

	[Fact]
	public void ADodgedPackageScoresAndSpeedsUp()
	{
		using (Play play = _Level3(true))
		{
			// Every item in this mode is a package.
			Assert.All(Engine.Objects.Where(o => o.GetComponent<GameItem>() != null), o => Assert.NotNull(o.GetComponent<Package>()));
			GameItem package = play.NextItem();
			float lane = _NearestLane(package.transform.position.z);
			// Swipes away from the package's lane: from the right lane the van moves left, from
			// any other lane it moves right.
			play.Do(lane == Scenes.LANE_RIGHT ? "swipe left" : "swipe right");
			play.Do("frames 20");
			Assert.Equal(lane == Scenes.LANE_RIGHT ? "left" : "right", Commands.Lane(play.Van.transform.localPosition.z));
			play.Until(() => play.Text("ScoreLabel") == "1");
			// Passing the first package raises the van's speed to 15.5.
			Assert.Equal(15.5f, play.Van.GetVelocity());
			Assert.False(play.Shown("ContinueWindow"));
		}
	}

	[Fact]
	public void HittingAPackageStopsTheVanAndOpensTheContinueWindowLater()
	{
		using (Play play = _Level3(true))
		{
			GameItem package = play.NextItem();
			float lane = _NearestLane(package.transform.position.z);
			// Steers into the package's lane; nothing is needed when it is already in the centre.
			if (lane != Scenes.LANE_CENTER)
			{
				play.Do(lane == Scenes.LANE_LEFT ? "swipe left" : "swipe right");
			}
			play.Until(() => !play.Find("Controller").GetComponent<MainController>().IsGameProceed());
			// These strings come from the console output captured by Play.
			Assert.Contains("[Mesh] animation", play.Output);
			Assert.Contains("[SoundSource] plays LoseSecondMode", play.Output);
			Assert.True(play.Shown("SmokeParticle(Clone)"));
			float x = play.Van.transform.position.x;
			play.Do("frames 100");
			Assert.Equal(x, play.Van.transform.position.x);
			Assert.False(play.Shown("ContinueWindow"));
			// The window opens between 100 and 125 frames after the van stops.
			play.Do("frames 25");
			Assert.True(play.Shown("ContinueWindow"));
			play.Do("click WatchVideoButton");
			// Watching the video turns swiping back on, and the van then moves forward again.
			Assert.True(play.Find("Controller").GetComponent<SwiperComponent>().enabled);
			play.Do("frames 10");
			Assert.True(play.Van.transform.position.x > x);
		}
	}
}
