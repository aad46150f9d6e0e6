/*
 * Static bridge to an Android Java plugin. The static constructor reads the Java class's static
 * _instance object, and each method forwards its arguments by name to a Java method on that
 * instance. Enum ids are passed as ints, so the numbers in AdFramework must match what the Java
 * side expects.
 */
using UnityEngine;

public static class UnityAdPlugin
{
	private static AndroidJavaObject unityadplugin;

	static UnityAdPlugin() {
		AndroidJavaClass UnityAdPlugin = new AndroidJavaClass("com.gameforge.mobile.unityadplugin.UnityAdPluginActivity");
		unityadplugin = UnityAdPlugin.GetStatic<AndroidJavaObject>("_instance");
	}

	public static void RegisterCallback(string gameObjectName, string methodName)
	{
		unityadplugin.Call("registerCallback", gameObjectName, methodName);
	}

	public static void InitAdFramework(AdFramework id, params string[] identifiers)
	{
		// The identifiers are passed on as one string array argument after the framework id.
		unityadplugin.Call("initAdFramework", (int)id, identifiers);
	}

	public static void ShowAd(AdFramework id)
	{
		unityadplugin.Call("showAd", (int)id);
	}

	public enum AdFramework : int
	{
		Chartboost = 0,
		Jumptap = 1,
		Burstly = 2,
		Mmedia = 3,
		MobFox = 4,
		Buzzcity = 5,
		Flurry = 6,
		Admob = 7,
		TabJoy = 8,
		Airpush = 9,
		Adfonic = 10,
		Sponsorpay = 11,
		LeadBolt = 12,
		Mobclix = 13,
		InMobi = 14,
		ClickWall = 15,
		Fisku = 16,
		Applifier = 17,
		G6Media = 18,
		RevMob = 19
	}

	public enum Result : int {
		Fail = -1,
		Success = 0,
		SuccessDontRepeat = 1
	}
}
