/*
 * Base that runs ProcessUpdate at the first Start and on every later enable; mStarted is set only
 * after that first run.
 */
using UnityEngine;

public class UpdateOnEnableBeahaviour : MonoBehaviour {
	protected bool mStarted;

	protected virtual void OnEnable() {
		if ( mStarted ) {
			ProcessUpdate();
		}
	}

	protected virtual void OnDisable() {
	}

	protected virtual void Start() {
		ProcessUpdate();
		mStarted = true;
	}

	public virtual void ProcessUpdate() {
	}
}
