/*
 * Lifecycle callbacks for a Windows service; implementers also release resources through Dispose.
 */
using System;

namespace LansaDex.windowsService;

public interface IWindowsService : IDisposable {

	void OnStart (string[] args);
	void OnStop ();
	void OnPause ();
	void OnContinue ();
	void OnShutdown ();
	void OnCustomCommand (int command);
}
