/*
 * Gives the base ad component the zone id for the main scene.
 */
using Norveren;
using Norveren.Event;
using UnityEngine;
using AdColonyAdvertising;

public class MainSceneAdColonyComponent : AdColonyComponent 
{
	protected override string GetCurrentZoneId()
	{
		return "ADCOLONY_ZONE_ID_PLACEHOLDER";
	}
}
