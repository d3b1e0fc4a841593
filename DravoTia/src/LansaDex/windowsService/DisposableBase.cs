/*
 * Base for classes that release resources through Dispose; derived classes override
 * Dispose(bool) to free what they hold.
 */
using System;

namespace LansaDex.windowsService;

public abstract class DisposableBase : IDisposable {

	private bool disposed = false;

	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing) {
		disposed = true;
	}
}
