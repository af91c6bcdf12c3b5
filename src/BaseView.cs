/*
 * Base for screens: PrefillView runs at the first Start and again on every later enable, and prev
 * is the back link that BaseViewManager.ShowView sets.
 */
using UnityEngine;

public class BaseView : MonoBehaviour {
	public GameObject prev { get; set; }
	protected bool    mStarted;

	protected virtual void OnEnable() {
		if ( mStarted ) {
			PrefillView();
		}
	}

	protected virtual void OnDisable() {
	}

	protected virtual void Start() {
		mStarted = true;
		PrefillView();
	}

	private void OnDataChanged() {
		PrefillView();
	}

	protected virtual void PrefillView() {
	}

	public virtual void OnBecameVisible() {
	}

	public virtual void OnBecameInvisible() {
	}
}
