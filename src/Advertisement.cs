/// <summary>
/// Shows ads through UnityAdPlugin; the ad framework is initialised on the first ad.
/// </summary>
public static class Advertisement
{
	private const UnityAdPlugin.AdFramework framework = UnityAdPlugin.AdFramework.Admob;
	private static bool initialized = false;

	public static void ShowAd()
	{
		if (!initialized)
		{
			UnityAdPlugin.InitAdFramework(framework);
			initialized = true;
		}

		UnityAdPlugin.ShowAd(framework);
	}
}
