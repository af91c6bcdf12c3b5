/*
 * Shows GameController's best timed score as text on this object's UILabel, fetching the label the
 * first time ProcessUpdate runs.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class BestTimedScoreLabel : UpdateOnEnableBeahaviour {

    private UILabel mLabel;

    public override void ProcessUpdate()
    {
        if(mLabel == null)
            mLabel = GetComponent<UILabel>();

        mLabel.text = GameController.Instance.BestTimedScore.ToString();
    }
}
