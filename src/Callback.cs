/// <summary>
/// Delegates for callbacks with no, one or two arguments (requests, states, Messenger).
/// </summary>
public delegate void Callback();

public delegate void Callback<T>(T arg1);

public delegate void Callback<T, U>(T arg1, U arg2);
