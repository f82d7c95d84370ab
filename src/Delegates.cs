/// <summary>
/// Three parameterless void callback types for level-cleared, paused and timed-out notifications.
/// </summary>
public delegate void LevelClearedDelegate();
public delegate void GamePausedDelegate();
public delegate void TimedOutDelegate();
