/*
 * Top-level view manager for the menu, game and tutorial views, reachable through Instance, which
 * is set in Awake. Start shows the default view, then opens the game view in tutorial mode if the
 * tutorial is not passed; passing it shows the tutorial view.
 */
using UnityEngine;

public class MainViewManager : BaseViewManager {
	private static MainViewManager _instance;
	public GameObject mainMenuView;
	public GameObject gameView;
	public GameObject tutorialView;

	public static MainViewManager Instance { get { return _instance; } }

	private void Awake() {
		_instance = this;
		Application.targetFrameRate = 60;
	}

	protected override void Start() {
		base.Start();

		TutorialController.onPassed += OnTutorialPassed;

		if ( !GameController.Instance.TutorialPassed ) {
			GameController.Instance.Initialize( GameController.GameMode.Tutorial );
			ShowView( gameView, false );
		}
	}

	private void OnDestroy() {
		TutorialController.onPassed -= OnTutorialPassed;
	}

	/// <summary>
	/// Hides all three views as well as the current one.
	/// </summary>
	protected override void DisableViews() {
		base.DisableViews();

		HideView( mainMenuView );
		HideView( gameView );
		HideView( tutorialView );
	}

	public void OnMainMenu() {
		ShowView( mainMenuView );
	}

	public void OnGameView() {
		// The game is initialized for the current mode before its view is shown.
		GameController.Instance.Initialize( GameController.Instance.GetGameMode() );
		ShowView( gameView );
		MusicController.Instance.ButtonSoundPlay( true );
	}

	public void OnHowToPlay() {
		GameController.Instance.Initialize( GameController.GameMode.Tutorial );
		ShowView( gameView );
	}

	public void OnBannerClick() {
		Application.OpenURL( "http://www.game-studio.example/" );
	}

	private void OnTutorialPassed() {
		ShowView( tutorialView );
	}

	public GameObject GetCurrentView() {
		return this.currentView;
	}

	public GameObject GetPreviuosView() {
		return this.previousView;
	}
}
