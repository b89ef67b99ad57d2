using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Zalnovel.Ide.Plugins.TestManagement
{
	/// <summary>
	/// An observable collection whose change notifications are held back inside BatchUpdate and
	/// replaced by one Reset when the batch is disposed.
	/// </summary>
	public class BatchingObservableCollection<T> : ObservableCollection<T>
	{
		private int FBatchDepth;
		private bool FChanged;

		public IDisposable BatchUpdate()
		{
			FBatchDepth++;
			return new Batch(this);
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (FBatchDepth > 0) FChanged = true;
			else base.OnCollectionChanged(e);
		}

		private void EndBatch()
		{
			if (--FBatchDepth > 0 || !FChanged) return;
			FChanged = false;
			base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		private class Batch : IDisposable
		{
			private BatchingObservableCollection<T> FOwner;

			public Batch(BatchingObservableCollection<T> owner)
			{
				FOwner = owner;
			}

			public void Dispose()
			{
				if (FOwner != null) FOwner.EndBatch();
				FOwner = null;
			}
		}
	}
}
