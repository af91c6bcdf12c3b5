/*
 * Shows the current GameController score in a UI label: Start subscribes to score changes,
 * OnDestroy unsubscribes, and each change rewrites the text.
 */
using UnityEngine;

public class PointLabel : UpdateOnEnableBeahaviour
{
    public UILabel label;

    protected override void Start()
    {
        base.Start();

        GameController.Instance.onScoreChanged += OnScoreChanged;
    }

    private void OnDestroy()
    {
        GameController.Instance.onScoreChanged -= OnScoreChanged;
    }

    private void OnScoreChanged()
    {
        ProcessUpdate();
    }

    public override void ProcessUpdate()
    {
        // A missing label is skipped without error.
        if (label != null)
        {
            label.text = GameController.Instance.Score.ToString();
        }
    }
}
