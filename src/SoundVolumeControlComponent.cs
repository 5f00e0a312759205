/*
 * Keeps an attached AudioSource's volume in step with SoundManager: Start applies the current
 * volume and subscribes to volume changes, and OnDestroy unsubscribes so the manager holds no
 * handler for a destroyed object.
 */
using UnityEngine;
using Norveren;
using Norveren.Event;

public class SoundVolumeControlComponent : SceneComponent {
		void Awake () {
		}

		void Start () {
				if (_IsAudioSourceComponentExist()) {
						_SetVolume();
				}

				SoundManager.GetInstance().AddListener(SoundManager.ON_CHANGE_SOUND_VOLUME, _OnChangeSound);
		}

		void OnDestroy() 
		{
				SoundManager.GetInstance().RemoveListener(SoundManager.ON_CHANGE_SOUND_VOLUME, _OnChangeSound);
		}

		private void _OnChangeSound(GameEvent evt) {
				// The event target must be a boxed int; any other type makes the cast throw.
				int value = (int)evt.Target;

				if (_IsAudioSourceComponentExist()) {
						GetComponent<AudioSource>().volume = value;
				}
		}

		private void _SetVolume() {
				if (_IsAudioSourceComponentExist()) {
						GetComponent<AudioSource>().volume = SoundManager.GetInstance().soundsVolume;
				}
		}

		private bool _IsAudioSourceComponentExist() {
				try {
						return GetComponent<AudioSource>() != null;
				}
				catch {
						return false;
				}
		}
}
