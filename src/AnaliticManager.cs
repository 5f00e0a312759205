/*
 * Turns game and settings events into counted analytics events, one LogEvent with a count of 1 per
 * dispatch. Initialize must be called to subscribe. OnDestroy removes the same four listeners, so
 * it relies on Initialize having set the fields.
 */
using UnityEngine;
using System;

using Norveren;
using Norveren.Analitic;
using Norveren.Event;

public class AnaliticManager : SceneComponent
{
    private SceneController _controller;
    private Analitic _analitic;
    private SoundManager _soundManager;

    public void Initialize()
    {
        _analitic = Analitic.GetInstance();
        // The cast throws if the scene controller is not a MainController.
        _controller = (MainController)SceneController.GetInstance();
        _soundManager = SoundManager.GetInstance();
        _controller.AddListener(MainController.EVENT_ON_FINISHED_LEVEL, _OnFinishLevel);
        _controller.AddListener(MainController.EVENT_SHARE, _OnShare);
        _soundManager.AddListener(SoundManager.EVENT_ON_MUSIC_SWITCH, _OnMusicSwitch);
        _soundManager.AddListener(SoundManager.EVENT_ON_SOUND_SWITCH, _OnSoundSwitch);
    }

    private void _OnShare(GameEvent evt) {
		_analitic.LogEvent(
            "Share",
            "ClickShare",
            "Count", 1);
    }
    private void _OnFinishLevel(GameEvent evt)
    {
        _analitic.LogEvent(
            "Level", 
            "Progress",
            "Count", 1);
    }

    private void _OnMusicSwitch(GameEvent evt) {
		// Target is the string SoundManager dispatches, such as "EnableMusic" or "DisableMusic",
		// and it becomes the logged action.
		string statement = (string)evt.Target;

		_analitic.LogEvent(
            "App",
            statement,
            "Count", 1);
	}

	private void _OnSoundSwitch(GameEvent evt) {
		string statement = (string)evt.Target;

		_analitic.LogEvent(
			"App",
			statement,
			"Count", 1);
	}

	/// <summary>
	/// The SoundManager listeners are removed too, since the sound instance outlives the scene.
	/// </summary>
	void OnDestroy()
    {
        _controller.RemoveListener(MainController.EVENT_ON_FINISHED_LEVEL, _OnFinishLevel);
        _controller.RemoveListener(MainController.EVENT_SHARE, _OnShare);
        _soundManager.RemoveListener(SoundManager.EVENT_ON_MUSIC_SWITCH, _OnMusicSwitch);
        _soundManager.RemoveListener(SoundManager.EVENT_ON_SOUND_SWITCH, _OnSoundSwitch);
    }
}
