/*
 * Tests for the Tutorial scene: at each of its three stops the van waits for a tap, the fourth
 * label appears after a short delay, and a missed mailbox stops the van.
 */
using UnityEngine;
using Xunit;

/// <summary>The scene Tutorial: three stops, a throw at each, then Play loads Main.</summary>
public class TutorialSceneTests
{
	[Fact]
	public void ThreeStopsThenTheStepFourLabelAndPlayLoadsMain()
	{
		using (Play play = new Play("Tutorial"))
		{
			foreach (string step in new[] { "StepOneLabel", "StepTwoLabel", "StepThreeLabel" })
			{
				play.Until(() => play.Shown(step));
				float x = play.Van.transform.position.x;
				play.Do("frames 30");
				// The van stays put at each stop until the tap.
				Assert.Equal(x, play.Van.transform.position.x);
				play.Do("tap");
				Assert.False(play.Shown(step));
			}
			play.Do("frames 20");
			// The fourth label appears between 21 and 32 frames after the last tap.
			Assert.False(play.Shown("StepFourLabel"));
			play.Do("frames 12");
			Assert.True(play.Shown("StepFourLabel"));
			// Split yields one more piece than there are matches, so subtracting 1 counts the
			// three hits.
			Assert.Equal(3, play.Output.Split("plays once MailBoxHit").Length - 1);
			play.Do("click PlayButton");
			Assert.Equal("Main", Application.loadedLevelName);
			Assert.True(play.Shown("LevelLabel"));
		}
	}

	[Fact]
	public void AMailboxPassedWithoutAPaperStopsTheRound()
	{
		using (Play play = new Play("Tutorial"))
		{
			play.Until(() => play.Shown("StepOneLabel"));
			// With this collider off, the paper misses the first box, and the van stops before x
			// 40.
			play.Find("MailBox1").GetComponent<BoxCollider>().enabled = false;
			play.Do("tap");
			play.Do("frames 60");
			float x = play.Van.transform.position.x;
			play.Do("frames 30");
			Assert.Equal(x, play.Van.transform.position.x);
			Assert.True(x < 40f);
		}
	}
}
