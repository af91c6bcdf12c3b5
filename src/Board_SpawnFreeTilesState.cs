/*
 * Board spawn step that turns every tile FREE and scales its free-cell sprite up from zero in a
 * wave spreading from a randomly chosen corner. Each tile's tween delay grows with its distance
 * from that corner. Every finished tween decrements a counter, and once the counter reaches zero,
 * OnStateWorking, polled by the automaton, hands over to nextState.
 */
using UnityEngine;

public class Board_SpawnFreeTilesState : BaseState
{
    /// <summary>
    /// Base delay, spread of the wave and length of each tile's tween, in seconds. On a 6x6 board
    /// the near corner starts at 0.1 s, the opposite corner at 0.1 + 0.4 = 0.5 s, and the last
    /// tween ends at 0.7 s.
    /// </summary>
    private float delay = 0.1f;
    private float duration = 0.4f;
    private float scaleDuration = 0.2f;
    /// <summary>
    /// Reset in OnStateStarting so the state can be reused for another spawn.
    /// </summary>
    private bool finished;
    private int tweensCount;
    private Board board;

    public Board_SpawnFreeTilesState()
    {
    }

    public override void OnStateStarting(FiniteStateAutomaton fsa)
    {
        base.OnStateStarting(fsa);

        finished = false;
        board = (Board)fsa.Owner;
        tweensCount = 0;

        // Random.Range with ints excludes the upper bound, so corner is 0..3 and exactly one
        // branch runs.
        int corner = Random.Range(0, 4);
        if (corner == 0)
        {
            StartFromTopLeft();
        }
        else if (corner == 1)
        {
            StartFromTopRight();
        }
        else if (corner == 2)
        {
            StartFromBottomLeft();
        }
        else if (corner == 3)
        {
            StartFromBottomRight();
        }
        
    }

    private void StartFromTopLeft()
    {
        // Distance to the far corner, used to scale each delay into 0..duration. Top means y =
        // height-1, the highest row.
        float maxDistance = new Vector2(board.width - 1, board.height - 1).magnitude;

        for (int x = 0; x < board.width; x++)
        {
            for (int y = board.height - 1; y >= 0; y--)
            {
                float tweenDelay = delay + (new Vector2(x, (board.height - 1) - y)).magnitude / maxDistance * duration;
                SpawnTile(x, y, tweenDelay);
            }
        }
    }

    private void StartFromTopRight()
    {
        float maxDistance = new Vector2(board.width - 1, board.height - 1).magnitude;

        for (int x = board.width - 1; x >= 0; x--)
        {
            for (int y = board.height - 1; y >= 0; y--)
            {
                float tweenDelay = delay + (new Vector2((board.width - 1) - x, (board.height - 1) - y)).magnitude / maxDistance * duration;
                SpawnTile(x, y, tweenDelay);
            }
        }
    }

    private void StartFromBottomLeft()
    {
        float maxDistance = new Vector2(board.width - 1, board.height - 1).magnitude;

        for (int x = 0; x < board.width; x++)
        {
            for (int y = 0; y < board.height; y++)
            {
                float tweenDelay = delay + (new Vector2(x, y)).magnitude / maxDistance * duration;
                SpawnTile(x, y, tweenDelay);
            }
        }
    }

    private void StartFromBottomRight()
    {
        float maxDistance = new Vector2(board.width - 1, board.height - 1).magnitude;

        for (int x = board.width - 1; x >= 0; x--)
        {
            for (int y = 0; y < board.height; y++)
            {
                float tweenDelay = delay + (new Vector2((board.width - 1) - x, y)).magnitude / maxDistance * duration;
                SpawnTile(x, y, tweenDelay);
            }
        }
    }

    private void SpawnTile(int x, int y, float tweenDelay)
    {
        // Counted before the tween starts, so OnTweenFinished can tell when every tile is done.
        tweensCount++;

        Tile tile = board.GetTile(x, y);
        tile.State = TileState.FREE;

        tile.freeCellSprite.transform.localScale = Vector3.zero;
        TweenScale scaleTween = TweenScale.Begin(tile.freeCellSprite.gameObject, scaleDuration, Vector3.one);
        scaleTween.delay = tweenDelay;
        scaleTween.SetOnFinished(OnTweenFinished);
    }

    /// <summary>
    /// Polled on each step; the automaton stays in this state until all tweens have finished.
    /// </summary>
    public override StateResult OnStateWorking(FiniteStateAutomaton fsa)
    {
        if (finished)
        {
            return new StateResult(StateResult.Code.RunNewState, this.nextState);
        }

        return StateResult.KeepCurrentState;
    }

    private void OnTweenFinished()
    {
        tweensCount--;
        
        if (tweensCount <= 0)
        {
            finished = true;
        }
    }
}
