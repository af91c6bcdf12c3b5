/*
 * Shows the remaining game time as minutes and seconds, and can show a message in its place with a
 * bordered pop-in. Updates come from GameController's time event, subscribed in Start; OnEnable
 * refreshes only after Start has run.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimeLeftLabel : MonoBehaviour
{
	public UILabel label;
	public TweenAlpha border;
	public TweenScale labelScale;
	public AudioSource messageEffect;

	private bool _started;
	private static TimeLeftLabel _instance;
	public static TimeLeftLabel Instance {
		get { return _instance; }
	}


	void Awake() {
		_instance = this;
	}

	void OnEnable() {
		if (_started) {
			UpdateLabel ();
		}
	}

	void OnDisable() {
		border.gameObject.SetActive (false);
	}

	void Start ()
	{
		_started = true;
		GameController.Instance.onTimeLeftChanged += OnTimeLeftChanged;
		UpdateLabel();
	}

	void OnTimeLeftChanged () {
		UpdateLabel();
	}
	
	/// <summary>
	/// For example, TimeLeft 125 shows "02:05", and negative values are clamped to "00:00". A
	/// visible border fades out and then deactivates.
	/// </summary>
	private void UpdateLabel ()
	{

		if (label != null)
		{

			label.gameObject.SetActive (true);
			var ts = System.TimeSpan.FromSeconds( Mathf.Max(0, GameController.Instance.TimeLeft));
			label.text = string.Format ("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
			if ( border.gameObject.activeSelf ) {
				border.from = 1;
				border.to = 0;
				border.SetOnFinished ( delegate {
					border.gameObject.SetActive(false);
				});
				border.enabled = true;
			}

		}
	}
	
	/// <summary>
	/// An empty message hides the label and border. Any other message broadcasts
	/// "TimeBonusStopShow" and shows the text. The border and label scale animate in only when the
	/// border isn't already showing.
	/// </summary>
	public void OnMessageShow (string message) {
		if (label == null) {
			PopupStack.Instance.ShowError ("label is null");
			return;
		}
		if (message == string.Empty) {
			label.gameObject.SetActive (false);
			border.gameObject.SetActive (false);
			return;
		}
		else {
			Messenger.Broadcast ("TimeBonusStopShow");
		}
		label.gameObject.SetActive (true);
		if ( messageEffect != null ) {
			messageEffect.PlayEffect(true);
		}
		label.text = message;


		if ( !border.gameObject.activeSelf ) {
			border.gameObject.SetActive (true);
			labelScale.transform.localScale = Vector3.zero;
			labelScale.ResetToBeginning();
			labelScale.enabled = true;
			
			border.from = 0;
			border.to = 1;
			border.enabled = true;
			border.onFinished.Clear();
		}

	}
	
}
