/// <summary>
/// Base for the states run by FiniteStateAutomaton. Subclasses must call the base hooks to keep
/// previousState and the callbacks working.
/// </summary>
public abstract class BaseState
{
    public object owner;

    public BaseState previousState;
    public BaseState nextState;

    public Callback Finishing;
    public Callback Finished;

    public virtual void InitParams(object stateParams) {}
    /// <summary>
    /// Runs before the automaton switches states, so curState is still the state being left.
    /// </summary>
    public virtual void OnStateStarting(FiniteStateAutomaton fsa)
    {
        if (fsa.curState != null)
        {
            // previousState follows the chain back to its first link, so a run of states all point
            // to the state before the chain began.
            if (fsa.curState.previousState == null)
            {
                previousState = fsa.curState;
            }
            else
            {
                previousState = fsa.curState.previousState;
            }
        }
    }
    public virtual void OnStateStarted(FiniteStateAutomaton fsa) {}

    public virtual void OnStateSuspended(FiniteStateAutomaton fsa) {}
    public virtual void OnStateResumed(FiniteStateAutomaton fsa) {}

    /// <summary>
    /// Finishing fires at most once, then clears itself.
    /// </summary>
    public virtual void OnStateFinishing(FiniteStateAutomaton fsa)
    {
        if (Finishing != null)
        {
            Finishing();
            Finishing = null;
        }
    }

    /// <summary>
    /// Finished fires at most once, then clears itself.
    /// </summary>
    public virtual void OnStateFinished(FiniteStateAutomaton fsa)
    {
        if (Finished != null)
        {
            Finished();
            Finished = null;
        }
    }

    // Animation support (called on the previous state each step)
    public virtual void OnStateAnimationFinishing(FiniteStateAutomaton fsa)
    {
    }

    // Add fixed step support (e.g. for physics)
    public virtual StateResult OnStateFixedStep(FiniteStateAutomaton fsa) { return StateResult.KeepCurrentState; }
    // Step is mandatory and defines the step behavior for the state
    public abstract StateResult OnStateWorking(FiniteStateAutomaton fsa);
    // Add late step support (e.g. for cameras)
    public virtual StateResult OnStateLateStep(FiniteStateAutomaton fsa) { return StateResult.KeepCurrentState; }
}
