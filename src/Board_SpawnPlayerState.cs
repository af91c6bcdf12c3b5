using UnityEngine;

public class Board_SpawnPlayerState : BaseState
{
    private bool finished;
    public float delay = 0.3f;

    public override void OnStateStarting(FiniteStateAutomaton fsa)
    {
        base.OnStateStarting(fsa);

        finished = false;

        Board board = (Board)fsa.Owner;
        GameController gameController = GameController.Instance;

        // The tutorial is expected to have placed the player already; other modes load it or pick
        // a random one.
        if (gameController.GetGameMode() != GameController.GameMode.Tutorial)
        {
            if (gameController.HasStoredGame)
            {
                gameController.LoadPlayer();
            }

            // A stored game may still lack a player, so a random one is picked as a fallback.
            if (GameController.Instance.GetPlayer() == null)
            {
                board.SetRandomPlayer();
            }
        }

        // Assumes a player exists at this point; in tutorial mode nothing here sets one.
        Tile player = GameController.Instance.GetPlayer();
        player.freeCellSprite.gameObject.SetActive(true);
        player.playerScale.transform.localScale = Vector3.zero;

        TweenScale tweenScale = player.playerScale;
        tweenScale.delay = delay;
        tweenScale.SetOnFinished(OnTweenFinished);
        tweenScale.PlayForward();
    }

    public override StateResult OnStateWorking(FiniteStateAutomaton fsa)
    {
        if (finished)
        {
            return new StateResult(StateResult.Code.RunNewState, nextState);
        }

        return StateResult.KeepCurrentState;
    }

    public override void OnStateFinishing(FiniteStateAutomaton fsa)
    {
        base.OnStateFinishing(fsa);

        Tile player = GameController.Instance.GetPlayer();
        player.freeCellSprite.gameObject.SetActive(false);

        Board board = (Board)fsa.Owner;
        GameController gameController = GameController.Instance;

        // The timer and movable-tile marks start only after the player appears, and never in the
        // tutorial.
        if (gameController.GetGameMode() != GameController.GameMode.Tutorial)
        {
            gameController.StartTimer();
            board.MarkMovableTiles(true);
        }
    }

    /// <summary>
    /// A single tween is played, so its first finish ends the state.
    /// </summary>
    private void OnTweenFinished()
    {
        finished = true;
    }
}
