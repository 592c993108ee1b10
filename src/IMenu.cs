using System;

/// <summary>
/// A menu that builds itself after it is shown. MenuControllerBehaviour shows the loading message,
/// registers for onReady and, once the menu raises it, calls OnMenuReady.
/// </summary>
public interface IMenu {
	void RegisterOnReady(EventHandler onReadyHandler);
	void UnregisterOnReady(EventHandler onReadyHandler);
	string GetLoadingMessage();
	void OnMenuReady();
}
