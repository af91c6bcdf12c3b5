using UnityEngine;

public class FiniteStateAutomaton
{
    public object Owner
    {
        get;
        private set;
    }

    private BaseState _curState;
    private BaseState _prevState;
    public FiniteStateAutomaton(object setOwner)
    {
        // Nothing has run yet, so isFinished stays false until a state was set and has ended.
        IsWasRun = false;

        _curState = null;
        _prevState = null;

        Owner = setOwner;
    }

    private bool _CheckErrorReturned(BaseState state, StateResult result)
    {
        if (result.returnCode != StateResult.Code.InternalError)
        {
            return false;
        }

        Debug.LogError("State internal error");

        if (state != null)
        {
            Debug.LogError(string.Format("State '{0}' internal error", state));
        }

        return true;
    }
    /// <summary>
    /// An internal error or a Terminate clears the state, and so does a RunNewState whose state is
    /// null. KeepCurrentState does nothing.
    /// </summary>
    private void _PassCodeReturned(StateResult result)
    {
        if (_CheckErrorReturned(_curState, result))
        {
            SetState(null);
            return;
        }

        if (result.returnCode == StateResult.Code.Terminate)
        {
            SetState(null);
        }
        else if (result.returnCode == StateResult.Code.RunNewState)
        {
            BaseState state = result.runNewState;
            if (result.newStateParams != null)
            {
                // Parameters reach the new state before OnStateStarting runs.
                state.InitParams(result.newStateParams);
            }
            SetState(state);
        }
    }
    /// <summary>
    /// Order: the old state's Finishing, the new state's Starting while curState is still the old
    /// one, the swap, the old state's Finished, then the new state's Started.
    /// </summary>
    public void SetState(BaseState state)
    {
        IsWasRun = true;

        if (_curState != null)
        {
            _curState.OnStateFinishing(this);
        }

        if (state != null)
        {
            state.owner = Owner;
            // Must run before the swap so BaseState can read the outgoing state from curState.
            state.OnStateStarting(this);
        }

        BaseState stateOld = _curState;
        _prevState = _curState;
        _curState = state;

        if (stateOld != null)
        {
            stateOld.OnStateFinished(this);
            stateOld = null;
        }

        if (_curState != null)
        {
            _curState.OnStateStarted(this);
        }
    }

    public void FixedStep()
    {
        if (_curState != null)
        {
            StateResult result = _curState.OnStateFixedStep(this);
            _PassCodeReturned(result);
        }
    }
    public void Step()
    {
        if (_curState != null)
        {
            StateResult result = _curState.OnStateWorking(this);
            _PassCodeReturned(result);
        }

        // The state that was left keeps getting steps so an exit animation can play out.
        if (_prevState != null)
        {
            _prevState.OnStateAnimationFinishing(this);
        }
    }
    public void LateStep()
    {
        if (_curState != null)
        {
            StateResult result = _curState.OnStateLateStep(this);
            _PassCodeReturned(result);
        }
    }

    /// <summary>
    /// The setter replaces the state without any enter or exit hooks.
    /// </summary>
    public BaseState curState
    {
        get { return _curState; }
        set { _curState = value; }
    }

    public bool isFinished
    {
        get
        {
            return IsWasRun && null == _curState;
        }
    }

    public bool IsWasRun
    {
        get;
        private set;
    }
}
