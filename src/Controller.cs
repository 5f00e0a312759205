/*
 * Base scene controller that holds the AdColony configuration constants and a game-in-progress
 * flag, which subclasses set and IsGameProceed reports.
 */
using Norveren;
using Norveren.Event;

public class Controller : SceneController 
{
	public const string ADCOLONY_APP_STORE_DECLARATION = "version:1.0,store:google";
	public const string ADCOLONY_APP_ID = "YOUR_ADCOLONY_APP_ID";
	public const string ADCOLONY_MAIN_ZONE_ID = "YOUR_ADCOLONY_ZONE_ID";

	protected bool isGameProceed;

    public bool IsGameProceed() {
        return isGameProceed;
    }
}
