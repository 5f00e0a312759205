/*
 * Test harness that starts a scene with a fixed random seed and captured console output, then
 * steps it frame by frame through text commands and reads back which named objects are active and
 * what their labels say. The optional callback runs after the reset and before the scene starts,
 * so preferences it writes are already there when the scene loads. Helpers built on Until wait on
 * the van's x position against the nearest item ahead of it, and Dispose puts the console back.
 */
using System;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

/// <summary>
/// Loads a scene through the Player's scene builders and drives it with the Player's typed
/// commands, reading what the game shows.
/// </summary>
public class Play : IDisposable
{
	private readonly TextWriter _console = Console.Out;
	private readonly StringWriter _output = new StringWriter();

	public Play(string scene = "Main", Action saved = null)
	{
		Engine.Reset();
		GoogleAnalyticsV4.SentHits.Clear();
		// A fixed seed makes item placement repeat from run to run, so tests can rely on positions
		// and frame counts.
		UnityEngine.Random.InitState(7);
		// Everything the game writes to the console from here on ends up in Output.
		Console.SetOut(_output);
		if (saved != null)
		{
			saved();
		}
		Commands.Start(scene);
	}

	public void Dispose()
	{
		Console.SetOut(_console);
		Engine.Reset();
	}

	public static void NotFirstStart() { PlayerPrefs.SetInt("NonFirstStart", 0); }

	public string Output { get { return _output.ToString(); } }

	public string Do(string command) { return Commands.Execute(command); }

	/// <summary>
	/// Only active objects match, so an object that exists but is hidden counts as not shown.
	/// </summary>
	public GameObject Find(string name) { return Engine.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy); }

	public bool Shown(string name) { return Find(name) != null; }

	/// <summary>
	/// Throws a NullReferenceException when no active object has that name.
	/// </summary>
	public string Text(string name) { return Find(name).GetComponent<UILabel>().text; }

	public MailMan Van { get { return UnityEngine.Object.FindObjectOfType<MailMan>(); } }

	public void Until(Func<bool> condition, int maxFrames = 3000)
	{
		// The condition is checked before each frame, so if it already holds, no frame runs;
		// otherwise it advances one frame at a time, up to maxFrames.
		for (int i = 0; i < maxFrames && !condition(); i++)
		{
			Do("frames 1");
		}
		Assert.True(condition(), "not reached in " + maxFrames + " frames: " + Commands.Status());
	}

	public GameItem NextItem()
	{
		// Picks the active item with the smallest x that is still ahead of the van; First throws
		// when nothing is ahead.
		return Engine.Objects.Select(o => o.GetComponent<GameItem>()).Where(i => i != null && i.gameObject.activeInHierarchy
			&& i.transform.position.x > Van.transform.position.x).OrderBy(i => i.transform.position.x).First();
	}

	/// <summary>Drives into the next mailbox's shield and taps.</summary>
	public void ThrowAtNextMailbox()
	{
		// The mailbox is captured once, so both waits keep following this box after the van moves.
		GameItem mailBox = NextItem();
		Until(() => Van.transform.position.x >= mailBox.transform.position.x - 0.5f);
		Do("tap");
		Until(() => Van.transform.position.x > mailBox.transform.position.x);
	}

	/// <summary>Lets the next mailbox pass without a paper.</summary>
	public void PassNextMailbox()
	{
		GameItem mailBox = NextItem();
		// Also stops waiting when the continue window opens, because a missed box can end the
		// round before the van is 12 units past it.
		Until(() => Van.transform.position.x >= mailBox.transform.position.x + 12f || Shown("ContinueWindow"));
	}

	public void PlayTutorial()
	{
		Do("click PlayButton");
		foreach (string step in new[] { "StepOneLabel", "StepTwoLabel", "StepThreeLabel" })
		{
			Until(() => Shown(step));
			Do("tap");
		}
	}
}
