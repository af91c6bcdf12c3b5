/*
 * Shows GameController's best endless score as text on this object's UILabel, fetching the label
 * the first time ProcessUpdate runs.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class BestEndlessScoreLabel : UpdateOnEnableBeahaviour {

    private UILabel mLabel;

    public override void ProcessUpdate()
    {
        if (mLabel == null)
            mLabel = GetComponent<UILabel>();

        mLabel.text = GameController.Instance.BestEndlessScore.ToString();
    }
}
