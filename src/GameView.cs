/*
 * Drives the in-game score display: bouncing score labels, the best-score label, a one-time
 * new-best celebration with a crown, and a stacking time-bonus popup in timed mode. It listens to
 * Messenger events while enabled and to GameController score and line events. OnGameInitialized
 * decides whether the celebration is still due, and tween finish callbacks chain its steps.
 * wasRestart makes the first score change after a restart skip its effects. Becoming visible
 * starts the tutorial or spawns the board; becoming invisible ends the game.
 */
using UnityEngine;

public class GameView : BaseView {
	private int amount;
	private bool playNewBestScoreAnimation = false;

	private bool mSubscribedInStart;

	public  GameObject     skipTutorialBtn;
	public  GameObject     timeBonus;
	public  UILabel        timeBonusLbl;
	public  AnimationCurve animCurve;

	public  GameObject     crown;
	public  AnimationCurve crownCurve;

	public  UILabel        lblScore1;
	public  UILabel        lblScore2;
	public  UILabel        bestScoreLbl;

	public  float          animDuration = 2.5f;
	public  AudioSource    bestScoreEffect;

	/// <summary>
	/// Set by the restart message. The next score change clears it and skips its effects, and line
	/// burns skip their effects while it is set.
	/// </summary>
	private bool wasRestart = false;

	protected override void OnEnable() {
		base.OnEnable();

		Messenger.AddListener<int>( "TimeBonusOnLineBurn", TimeBonusAnimation );
		Messenger.AddListener( "TimeBonusStopShow", TimeBonusStopShow );
		Messenger.AddListener( "NewBestScore", NewBestScoreAnimation );
		Messenger.AddListener( "OnRestartGame", UpdateBestScore );
		Messenger.AddListener( "OnRestartGame", OnRestartGame );

		// Unity runs OnEnable before Start, so the first enable leaves the GameController
		// subscriptions to Start, and only later enables add them here.
		if ( mSubscribedInStart ) {
			GameController.Instance.onScoreChanged += OnScoreChanged;
			GameController.Instance.onLinesBurnedChanged += OnLinesBurnedChanged;
		}

		skipTutorialBtn.SetActive( false );

		if ( GameController.Instance != null )
		{
			if ( GameController.Instance.GetGameMode() == GameController.GameMode.Timed ) {
				timeBonus.SetActive( true );
				timeBonusLbl.text = "+" + GameSettings.Instance.timeModeLineBurnBonus;
				bestScoreLbl.text = GameController.Instance.BestTimedScore.ToString();
			} else if ( GameController.Instance.GetGameMode() == GameController.GameMode.Endless ) {
				timeBonus.SetActive( false );
				bestScoreLbl.text = GameController.Instance.BestEndlessScore.ToString();
			} else if ( GameController.Instance.GetGameMode() == GameController.GameMode.Tutorial ) {
				timeBonus.SetActive( false );
			}
		}
	}

	protected override void OnDisable() {
		base.OnDisable();

		Messenger.RemoveListener<int>( "TimeBonusOnLineBurn", TimeBonusAnimation );
		Messenger.RemoveListener( "TimeBonusStopShow", TimeBonusStopShow );
		Messenger.RemoveListener( "NewBestScore", NewBestScoreAnimation );
		Messenger.RemoveListener( "OnRestartGame", UpdateBestScore );
		Messenger.RemoveListener( "OnRestartGame", OnRestartGame );
		GameController.Instance.onScoreChanged -= OnScoreChanged;
		GameController.Instance.onLinesBurnedChanged -= OnLinesBurnedChanged;
	}

	protected override void Start() {
		base.Start();

		GameController.Instance.onGameInitialized += OnGameInitialized;
		// The first game is initialized before this view first starts, so its flags are taken here.
		OnGameInitialized();

		if ( !mSubscribedInStart ) {
			mSubscribedInStart = true;

			GameController.Instance.onScoreChanged += OnScoreChanged;
			GameController.Instance.onLinesBurnedChanged += OnLinesBurnedChanged;
		}

		wasRestart = false;
	}

	private void OnGameInitialized() {
		// True when a new best is still to be celebrated: a fresh game with a best above 0, or a
		// resumed game that has not reached the best yet. Example: a fresh game with best 0 gives
		// false, so the best label simply follows the score.
		playNewBestScoreAnimation = (!GameController.Instance.HasStoredGame && GameController.Instance.BestScore > 0) || (GameController.Instance.HasStoredGame && !GameController.Instance.BestScoreReached);
	}

	private void OnRestartGame() {
		wasRestart = true;
	}

	private void UpdateBestScore() {
		if ( GameController.Instance.GetGameMode() == GameController.GameMode.Timed ) {
			bestScoreLbl.text = GameController.Instance.BestTimedScore.ToString();
		} else if ( GameController.Instance.GetGameMode() == GameController.GameMode.Endless ) {
			bestScoreLbl.text = GameController.Instance.BestEndlessScore.ToString();
		}
	}

	private void OnLinesBurnedChanged() {
		if ( !wasRestart && GameController.Instance.GetGameMode() != GameController.GameMode.Tutorial ) {
			var to = new Vector3( 1.2f, 1.2f, 1f );
			var dur = 0.2f;
			ScaleEffect( lblScore1.gameObject, to, dur );
			ScaleEffect( lblScore2.gameObject, to, dur );
		}
	}

	private void OnScoreChanged() {
		if ( !wasRestart ) {
			var to = new Vector3( 1.1f, 1.1f, 1.1f );
			var dur = 0.2f;
			ScaleEffect( lblScore1.gameObject, to, dur );
			ScaleEffect( lblScore2.gameObject, to, dur );

			if ( !playNewBestScoreAnimation ) {
				// Without a pending celebration, the best label shows the live score.
				bestScoreLbl.text = GameController.Instance.Score.ToString();
			}
		} else {
			wasRestart = false;
		}
	}

	/// <summary>
	/// Grows from normal size to 'to' over dur, then a one-shot finish callback shrinks it back;
	/// for example, 1 to 1.1 and back takes 0.4 s in total.
	/// </summary>
	private void ScaleEffect( GameObject go, Vector3 to, float dur ) {
		var scale1 = TweenScale.Begin( go.gameObject, dur, to );
		scale1.from = Vector3.one;
		scale1.method = UITweener.Method.EaseIn;
		EventDelegate.Add( scale1.onFinished, () => {
			var scale2 = TweenScale.Begin( go.gameObject, dur, Vector3.one );
			scale2.method = UITweener.Method.EaseIn;
		}, true );
	}

	private void NewBestScoreAnimation() {
		// Plays at most once per game, since the flag is cleared here, and only for a best above
		// 1. Shrinks the best label's parent to zero, then starts the crown step.
		if ( playNewBestScoreAnimation && GameController.Instance.BestScore > 1 ) {
			playNewBestScoreAnimation = false;
			bestScoreEffect.PlayEffect( true );
			var ts = TweenScale.Begin( bestScoreLbl.transform.parent.gameObject, 0.15f, Vector3.one );
			ts.to = Vector3.zero;
			ts.method = UITweener.Method.EaseIn;
			EventDelegate.Add( ts.onFinished, StartNewBestScoreAnimation, true );
		}
	}

	/// <summary>
	/// The crown grows from zero along crownCurve over 1.5 s and fades in, the score labels tint to
	/// the highlight colour, and FadeCrown runs when the growth ends.
	/// </summary>
	private void StartNewBestScoreAnimation() {
		var ts = TweenScale.Begin( crown, 1.5f, Vector3.one );
		ts.from = Vector3.zero;
		ts.animationCurve = crownCurve;

		var ta = TweenAlpha.Begin( crown, 0.3f, 1f );
		ta.from = 0f;
		ta.method = UITweener.Method.EaseIn;

		ChangeLblColor( lblScore1, new Color32( 255, 188, 28, 255 ) );
		ChangeLblColor( lblScore2, new Color32( 255, 188, 28, 255 ) );

		EventDelegate.Add( ts.onFinished, () => {
			FadeCrown();
		}, true );
	}

	private void ChangeLblColor( UILabel lbl, Color to ) {
		var tw = TweenColor.Begin( lbl.gameObject, 0.3f, to );
		tw.to = to;
		tw.method = UITweener.Method.EaseIn;
	}

	/// <summary>
	/// Reverses the celebration: the crown fades out and the labels return to white, then the best
	/// label's parent grows back and its text is refreshed.
	/// </summary>
	private void FadeCrown() {
		var tw = TweenAlpha.Begin( crown, 0.3f, 0 );
		tw.to = 0;
		tw.method = UITweener.Method.EaseIn;

		ChangeLblColor( lblScore1, new Color32( 255, 255, 255, 255 ) );
		ChangeLblColor( lblScore2, new Color32( 255, 255, 255, 255 ) );

		EventDelegate.Add( tw.onFinished, () => {
			var ts = TweenScale.Begin( bestScoreLbl.transform.parent.gameObject, 0.15f, Vector3.zero );
			ts.to = Vector3.one;
			ts.method = UITweener.Method.EaseIn;
			UpdateBestScore();
		}, true );
	}

	private void TimeBonusStopShow() {
		timeBonus.SetActive( false );
	}

	/// <summary>
	/// Timed mode only. Bonuses add up while the popup is shown: two bonuses of 5 before the fade
	/// show +10. With animDuration 2.5 the popup fades in over 0.75 s. Each call cancels the
	/// pending fade and reschedules it for 1.75 s, so only one fade is ever queued.
	/// </summary>
	private void TimeBonusAnimation( int add ) {
		if ( GameController.Instance.GetGameMode() == GameController.GameMode.Timed ) {
			timeBonus.SetActive( true );
		} else {
			return;
		}

		this.amount += add;
		timeBonusLbl.text = "+" + amount;
		var ts = TweenScale.Begin( timeBonus, animDuration, Vector3.one );
		ts.from = Vector3.zero;
		ts.animationCurve = animCurve;

		var ta = TweenAlpha.Begin( timeBonus, 0.3f * animDuration, 1f );
		ta.from = 0f;
		ta.method = UITweener.Method.EaseIn;

		CancelInvoke( "TweenFade" );
		Invoke( "TweenFade", 0.7f * animDuration );
	}

	private void TweenFade() {
		var ta = TweenAlpha.Begin( timeBonus, 0.3f * animDuration, 0f );
		ta.to = 0f;
		ta.method = UITweener.Method.EaseIn;
		// Clearing amount when the fade ends starts the next popup from zero.
		ta.SetOnFinished( OnShowFinished );
	}

	private void OnShowFinished() {
		this.amount = 0;
	}

	public void Pause() {
		// No pause once the game has finished.
		if ( GameController.Instance.GameWasFinished ) {
			return;
		}

		MusicController.Instance.ButtonSoundPlay( true );
		GameController.Instance.StopTimer();
		PopupStack.Instance.OpenPausePopup();
	}

	public override void OnBecameVisible() {
		base.OnBecameVisible();

		if ( GameController.Instance.GetGameMode() == GameController.GameMode.Tutorial ) {
			GameController.Instance.StartTutorial();
		} else {
			Board.Instance.Spawn();
		}
	}

	public override void OnBecameInvisible() {
		base.OnBecameInvisible();

		GameController.Instance.OnGameExit();
	}

	public void OnMainMenuView() {
		GameController.Instance.SetGameMode( MainMenuView.selectedGameMode );
		MainViewManager.Instance.OnMainMenu();
	}

	/// <summary>
	/// Leaves the tutorial for the main menu, using the mode last picked there.
	/// </summary>
	public void OnSkipButton() {
		if ( Board.Instance.IsBusy ) {
			return;
		}

		GameController.Instance.GetTutorialController().ClearGame();
		GameController.Instance.SetGameMode( MainMenuView.selectedGameMode );
		MainViewManager.Instance.OnMainMenu();
	}
}
