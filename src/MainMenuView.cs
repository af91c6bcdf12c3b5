/*
 * Main menu that picks endless or timed mode with two toggles. The choice is saved under
 * LastGameMode in PlayerPrefs and kept in the static selectedGameMode, which GameView reads when
 * returning. On enable the stored mode is read and applied to GameController; Start sets which
 * toggle starts on and the play background colour. Each real selection tweens the background,
 * flips the mode icon and plays the button sound.
 */
using UnityEngine;

public class MainMenuView : BaseView {
	public UISprite playBackground;
	
	public GameObject iconEndless;
	public GameObject iconTimed;

	public UIToggle endlessToggle;
	public UIToggle timedToggle;
	public GameObject initAfterTutorial;

	public static GameController.GameMode selectedGameMode;

	private float tweenTime = 0.3f;

    /// <summary>
    /// Shared by both toggle handlers: the first activation reaching either handler is only
    /// counted, and every later one applies the mode.
    /// </summary>
    private int toggleActivations = 0;

	protected override void OnEnable() {
		base.OnEnable();

		if( initAfterTutorial != null && !initAfterTutorial.activeSelf && GameController.Instance.TutorialPassed ) {
			initAfterTutorial.SetActive(true);
		}

		// A missing key reads as 0, which is cast to a mode as is.
		selectedGameMode = (GameController.GameMode)PlayerPrefs.GetInt("LastGameMode");
		GameController.Instance.SetGameMode( selectedGameMode );
	}

	private void Start()
	{
		if ( selectedGameMode == GameController.GameMode.Endless ) {
			endlessToggle.startsActive = true;
			// Theme 0's first colour marks endless and its second marks timed, as in the toggle
			// handlers.
			playBackground.color = ThemeController.Instance.themes[0].color1;
		} else {
			timedToggle.startsActive = true;
			playBackground.color = ThemeController.Instance.themes[0].color2;
		}
	}

	public void SelectEndless( bool flag ) {
		if ( flag ) {
			if( toggleActivations++ > 0 ) {
				selectedGameMode = GameController.GameMode.Endless;
				PlayerPrefs.SetInt( "LastGameMode", (int)selectedGameMode );
				PlayerPrefs.Save();
				GameController.Instance.SetGameMode( selectedGameMode );
				ColorTween( ThemeController.Instance.themes[0].color1 );
				RotateIcon( iconEndless );
				MusicController.Instance.ButtonSoundPlay( true );
			}
		}
	}

	public void SelectTimed( bool flag ) {
		if ( flag ) {
			if( toggleActivations++ > 0 ) {
				selectedGameMode = GameController.GameMode.Timed;
				PlayerPrefs.SetInt( "LastGameMode", (int)selectedGameMode );
				PlayerPrefs.Save();
				GameController.Instance.SetGameMode( selectedGameMode );
				ColorTween( ThemeController.Instance.themes[0].color2 );
				RotateIcon( iconTimed );
				MusicController.Instance.ButtonSoundPlay( true );
			}
		}
	}

	void RotateIcon( GameObject icon ) {
		var tr = UITweener.Begin<TweenRotation>( icon, tweenTime );
		// Icons flip by half turns: at about 0 or 360 degrees the icon turns from 0 to 180,
		// otherwise from 180 to 360, so two picks bring it back to the start.
		if( Mathf.Round( icon.transform.localRotation.eulerAngles.z ) == 0 || Mathf.Round( icon.transform.localRotation.eulerAngles.z ) == 360 ) {
			tr.from = new Vector3( 0, 0, 0 );
			tr.to = new Vector3( 0, 0, 180 );
		} else {
			tr.from = new Vector3( 0, 0, 180 );
			tr.to = new Vector3( 0, 0, 360 );
		}
		tr.method = UITweener.Method.EaseIn;
	}

	void ColorTween( Color to ) {
		var tc = TweenColor.Begin( playBackground.gameObject, tweenTime, to );
		tc.method = UITweener.Method.EaseIn;
	}

	public void OnPurchaseNoAds() {
		// Purchases need network access; without it, an error popup opens instead.
		if( Application.internetReachability == NetworkReachability.NotReachable ) {
			PopupStack.Instance.OpenErrorPopup( Localization.Get( "const_error_noAccess" ) );
		} else {
			ShopManager.Instance.Purchase( "no_ads" );
		}
	}

	public void OnRestorePurchases() {
		if ( !DeviceUtils.IsNetworkReachable ) {
			PopupStack.Instance.OpenErrorPopup( Localization.Get( "const_error_noAccess" ) );
		} else {
			ShopManager.Instance.RestorePurchase();
		}
	}

	public void OnGameView() {
		MainViewManager.Instance.OnGameView();
	}

	public void OnLiderBoardShow() {
		LeaderBoardsManager.Instance.OnShowLeaderBoard();
	}

	public void OnAchievementsShow() {
		Social.Active.ShowAchievementsUI();
	}
}
