/*
 * End screen of the tutorial: each button sends its analytics event, then opens the main menu or
 * replays the tutorial.
 */
using UnityEngine;

public class TutorialView : BaseView {
	public AnaliticsEventTrigger tutorialEvent;

	public void OnGameView() {
		SendAnaliticsEvent( "Tutorial:Step7:Play" );
		MainViewManager.Instance.OnMainMenu();
	}
    
    public void OnHowToPlay() {
		SendAnaliticsEvent( "Tutorial:Step7:Replay" );
		MainViewManager.Instance.OnHowToPlay();
	}

	private void SendAnaliticsEvent( string eventName ) {
		// Nothing is sent without a trigger or a name.
		if ( tutorialEvent != null && !string.IsNullOrEmpty( eventName ) ) {
			tutorialEvent.eventName = eventName;
			tutorialEvent.TriggerEvent();
		}
	}
}
