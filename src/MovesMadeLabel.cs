/*
 * Shows GameController's moves-made count in the assigned label. The count is refreshed whenever
 * ProcessUpdate runs and whenever the controller raises onMovesMadeChanged.
 */
using UnityEngine;

public class MovesMadeLabel : UpdateOnEnableBeahaviour {

    public UILabel label;

    protected override void Start ()
    {
        base.Start();
        // Subscribed in Start and removed when this object is destroyed.
        GameController.Instance.onMovesMadeChanged += OnMovesMadeChanged;
	}

    void OnDestroy()
    {
        GameController.Instance.onMovesMadeChanged -= OnMovesMadeChanged;
    }

    void OnMovesMadeChanged()
    {
        ProcessUpdate();
    }

    public override void ProcessUpdate()
    {
        // A missing label is skipped, so the event handler also runs without one assigned.
        if(label != null)
            label.text = GameController.Instance.MovesMade.ToString();
    }
}
