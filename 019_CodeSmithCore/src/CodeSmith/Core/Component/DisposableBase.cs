using System;

namespace CodeSmith.Core.Component
{
	/// <summary>
	/// IDisposable done once: the first Dispose calls DisposeManagedResources, later calls do nothing.
	/// </summary>
	[Serializable]
	public abstract class DisposableBase : IDisposable
	{
		private bool _disposed;

		public void Dispose()
		{
			if (_disposed)
				return;

			_disposed = true;
			DisposeManagedResources();
			GC.SuppressFinalize(this);
		}

		protected virtual void DisposeManagedResources()
		{
		}
	}
}
