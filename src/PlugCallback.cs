/// <summary>
/// A callback with no arguments and no result, passed to callers.
/// </summary>
public delegate void PlugCallback();
