// Stand-in for the AppLovin ad plugin (global class AppLovin), written from what src/ calls: it has no ads, so an interstitial always fails to load.
public static class AppLovin
{
	static string listenerName;

	// Keeps the name of the object whose onAppLovinEventReceived gets the events.
	public static void SetUnityAdListener(string gameObjectName)
	{
		listenerName = gameObjectName;
	}

	// No ad to show: answers the listener with "LOADINTERFAILED".
	public static void ShowInterstitial()
	{
		if (listenerName == null) return;
		UnityEngine.GameObject listener = UnityEngine.GameObject.Find(listenerName);
		if (listener != null) listener.SendMessage("onAppLovinEventReceived", "LOADINTERFAILED");
	}
}
