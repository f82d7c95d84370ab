public class _Globals{
	public static bool isKindleBuild => false;
	public static bool isNookBuild => false;
	public static bool isGoogleBuild => true;  //so I know where to turn this on and off before submitting
	public static bool isRetailBuild => false;
	
	/// <summary>
	/// Nook is left out, so a Nook-only build gives false.
	/// </summary>
	public static bool isIAPBuild => isKindleBuild || isGoogleBuild || isRetailBuild;
}
