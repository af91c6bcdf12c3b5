public struct StateResult
{
    public enum Code
    {
        InternalError,
        KeepCurrentState,
        Terminate,
        RunNewState,
        /// <summary>
        /// Both InternalError and the default(StateResult) have the value 0, so a zeroed result
        /// counts as an error.
        /// </summary>
        InvalidStateId = -1,
    }

    public Code returnCode;
    public BaseState runNewState;

    public object newStateParams;

    /// <summary>
    /// Copies rhs memberwise, so both copies share the same state and params objects.
    /// </summary>
    public StateResult(StateResult rhs)
    {
        this = (StateResult)rhs.MemberwiseClone();
    }

    public StateResult(Code _returnCode)
    {
        returnCode = _returnCode;
        runNewState = null;

        newStateParams = null;
    }

    public StateResult(Code _returnCode, BaseState runNewState)
    {
        returnCode = _returnCode;
        this.runNewState = runNewState;

        newStateParams = null;
    }

    public StateResult(Code _returnCode, BaseState runNewState, object _newStateParams)
    {
        returnCode = _returnCode;
        this.runNewState = runNewState;

        newStateParams = _newStateParams;
    }

    /// <summary>
    /// Shared readonly results. They are structs, so each use gets a copy.
    /// </summary>
    public static readonly StateResult Terminate = new StateResult(Code.Terminate);
    public static readonly StateResult KeepCurrentState = new StateResult(Code.KeepCurrentState);
}
