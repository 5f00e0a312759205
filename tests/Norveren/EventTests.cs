/*
 * Tests for the event dispatcher on a NorverenMonoBehaviour. Listener methods write their names to
 * one shared list, and each test checks the order of that list to see which listeners ran. The
 * constructor and Dispose reset the engine around every test. The tests cover adding, replacing,
 * removing, stopping and dropping listeners, and which SceneController becomes the instance once a
 * scene has loaded.
 */
using System;
using System.Collections.Generic;
using Norveren;
using Norveren.Event;
using UnityEngine;
using Xunit;

/// <summary>The event dispatcher, through NorverenMonoBehaviour as the game's components use it.</summary>
public class EventTests : IDisposable
{
	private class Listener
	{
		/// <summary>
		/// All listeners in a test share this list, so its order is the order of calls.
		/// </summary>
		public readonly List<string> calls;
		private readonly string _name;

		public Listener(string name, List<string> calls) { _name = name; this.calls = calls; }

		public void OnEvent(GameEvent evt) { calls.Add(_name); }

		public void OnOther(GameEvent evt) { calls.Add(_name + " other"); }

		public void Stop(GameEvent evt) { calls.Add(_name + " stops"); evt.StopPropagation(); }

		public void Throw(GameEvent evt) { calls.Add(_name + " throws"); throw new InvalidOperationException(); }
	}

	private readonly List<string> _calls = new List<string>();
	private readonly NorverenMonoBehaviour _dispatcher;

	public EventTests()
	{
		Engine.Reset();
		_dispatcher = new GameObject("Dispatcher").AddComponent<NorverenMonoBehaviour>();
	}

	public void Dispose() { Engine.Reset(); }

	[Fact]
	public void OneListenerPerTargetAndTypeAndRemoval()
	{
		Listener a = new Listener("a", _calls), b = new Listener("b", _calls);
		_dispatcher.AddListener("hit", a.OnEvent);
		// A second method on the same target and event type replaces the first, so only a.OnOther
		// is called.
		_dispatcher.AddListener("hit", a.OnOther);
		_dispatcher.AddListener("hit", b.OnEvent);
		_dispatcher.Dispatch("hit", new GameEvent());
		Assert.Equal(new[] { "a other", "b" }, _calls);
		// Removing a.OnOther leaves only b, so the next dispatch adds just "b". After
		// RemoveAllListener, and for an event type with no listeners, nothing is called and
		// nothing throws.
		_dispatcher.RemoveListener("hit", a.OnOther);
		_dispatcher.Dispatch("hit", new GameEvent());
		_dispatcher.RemoveAllListener("hit");
		_dispatcher.Dispatch("hit", new GameEvent());
		_dispatcher.Dispatch("none", new GameEvent());
		Assert.Equal(new[] { "a other", "b", "b" }, _calls);
	}

	[Fact]
	public void AUniqueListenerReplacesTheOthers()
	{
		_dispatcher.AddListener("hit", new Listener("a", _calls).OnEvent);
		_dispatcher.AddUniqueListener("hit", new Listener("b", _calls).OnEvent);
		_dispatcher.Dispatch("hit", new GameEvent());
		Assert.Equal(new[] { "b" }, _calls);
	}

	[Fact]
	public void StopPropagationEndsTheDispatchAndAThrowingListenerIsDropped()
	{
		_dispatcher.AddListener("hit", new Listener("a", _calls).Throw);
		_dispatcher.AddListener("hit", new Listener("b", _calls).Stop);
		_dispatcher.AddListener("hit", new Listener("c", _calls).OnEvent);
		// a throws, and the dispatch goes on to b, which stops it, so c never runs. On the second
		// dispatch a has been dropped, so only b runs.
		_dispatcher.Dispatch("hit", new GameEvent());
		_dispatcher.Dispatch("hit", new GameEvent());
		Assert.Equal(new[] { "a throws", "b stops", "b stops" }, _calls);
	}

	[Fact]
	public void TheFirstControllerOfTheLoadedSceneIsTheInstance()
	{
		SceneController first = null, next = null;
		Engine.RegisterScene("One", () =>
		{
			first = new GameObject("First").AddComponent<SceneController>();
			new GameObject("Second").AddComponent<SceneController>();
		});
		Engine.RegisterScene("Two", () => next = new GameObject("Next").AddComponent<SceneController>());
		Engine.LoadScene("One");
		Assert.Same(first, SceneController.GetInstance());
		// The new scene's controller becomes the instance only after Engine.Step runs the load.
		Application.LoadLevel("Two");
		Engine.Step();
		Assert.Same(next, SceneController.GetInstance());
	}
}
