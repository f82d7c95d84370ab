namespace AnimationOrTween
{
	/// <summary>
	/// Animation direction. If you choose 'Toggle' the animation's current state will determine what direction to play in.
	/// If the animation was played forward, then it will be played in reverse.
	/// </summary>
	
	public enum Direction
	{
		/// <summary>
		/// Signed values, so Reverse and Forward are negatives of each other and Toggle is zero.
		/// </summary>
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	/// <summary>
	/// Enable condition enum. Used by the animation activation script.
	/// </summary>

	public enum EnableCondition
	{
		DoNothing = 0,
		EnableThenPlay = 1,
	}

	/// <summary>
	/// Disable condition enum. Used by the animation activation script.
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// Values match Direction, so -1 goes with a reverse play and 1 with a forward play.
		/// </summary>
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}

	/// <summary>
	/// Trigger condition enum. Used by the animation activation script.
	/// </summary>

	public enum Trigger
	{
		OnClick,
		OnHover,
		OnPress,
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
	}
}
