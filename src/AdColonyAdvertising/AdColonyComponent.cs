/*
 * Wraps AdColony rewarded video (V4VC) for one zone and reports the outcome to listeners of this
 * component as events. OnStart installs the static callbacks, asks the subclass for the zone id,
 * then configures AdColony with that zone, so the zone must be read before _Configure runs.
 * PlayAdvertisingVideo checks availability first and dispatches EVENT_ON_ADS_DONT_AVAILABLE
 * instead of showing anything.
 */
using AdColonyAdvertising;
using Norveren;
using Norveren.Event;
using UnityEngine;

namespace AdColonyAdvertising {
	public abstract class AdColonyComponent : SceneComponent {
		public const string EVENT_ON_ADS_FINISHED_SUCCESS = "on_ads_finished_success";
		public const string EVENT_ON_ADS_FAILED = "on_ads_failed";
		public const string EVENT_ON_ADS_DONT_AVAILABLE = "on_ads_dont_available";

		private string
			_zoneId;

		protected abstract string GetCurrentZoneId();

		public override void OnStart() {
			_InitListeners();
			_InitZoneId();
			_Configure();
		}

		private void _InitZoneId() {
			_zoneId = GetCurrentZoneId();
			Debug.Log("AdColonyComponent::_InitZoneId [zoneId = " + _zoneId + "]");
		}

		private void _InitListeners() {
			// Plain assignment replaces any handler set earlier, so with several instances only
			// the last one started receives the callbacks.
			AdColony.OnVideoFinished = _OnAdvertisingVideoFinished;
			AdColony.OnV4VCResult = _OnVideoForVirtualCurrencyResult;
		}

		private void _Configure() {
			AdColony.Configure(
				Controller.ADCOLONY_APP_STORE_DECLARATION,
				Controller.ADCOLONY_APP_ID,
				new string[] { _zoneId }
			);
		}

		private void _OnAdvertisingVideoFinished(bool isVideoShown) {
			Debug.Log("AdColonyAdvertisingComponent::OnAdvertisingVideoFinished");
		}

		private void _OnVideoForVirtualCurrencyResult(bool success, string name, int amount) {
			// Only success picks the event; the reward name and amount are dropped.
			if (success) {
				Dispatch(EVENT_ON_ADS_FINISHED_SUCCESS, new GameEvent());
			} else {
				Dispatch(EVENT_ON_ADS_FAILED, new GameEvent());
			}
		}

		public void PlayAdvertisingVideo(bool prePopup, bool postPopup) {
			if (!AdColony.IsV4VCAvailable(_zoneId)) {
				Dispatch(EVENT_ON_ADS_DONT_AVAILABLE, new GameEvent());
				return;
			}

			if (prePopup) {
				AdColony.OfferV4VC(postPopup, _zoneId);
			} else {
				AdColony.ShowV4VC(postPopup, _zoneId);
			}
		}
	}
}
