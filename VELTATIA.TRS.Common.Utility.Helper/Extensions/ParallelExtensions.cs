/*
 * Runs an async body on every item, with at most maxDegreeOfParallelism bodies running at once
 * under a semaphore, and completes when every started body has finished.
 */
using System;

using System.Collections.Generic;



using System.Threading;

using System.Threading.Tasks;



namespace VELTATIA.TRS.Common.Utility.Helper.Extensions

{
	public static class ParallelExtensions
	{
		public static async Task ForEachAsync<T>(
			this IEnumerable<T> source, int maxDegreeOfParallelism, Func<T, CancellationToken, Task> body,
				CancellationToken cancellationToken = new CancellationToken())
		{
			if (source == null)
				throw new ArgumentNullException("source");

			if (body == null)
				throw new ArgumentNullException("body");

			if (maxDegreeOfParallelism <= 0)
				throw new ArgumentOutOfRangeException("maxDegreeOfParallelism");

			using (var semaphore = new SemaphoreSlim(maxDegreeOfParallelism, maxDegreeOfParallelism))
			{
				var tasks = new List<Task>();

				foreach (var item in source)
				{
					cancellationToken.ThrowIfCancellationRequested();
					// Waiting before each task starts is what limits concurrency: with a limit of
					// 2, the third item waits until one of the first two releases its slot.
					await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

					tasks.Add(Task.Run(async () =>
					{
						try
						{
							await body(item, cancellationToken).ConfigureAwait(false);
						}
						finally
						{
							// Releasing in finally lets a faulting body still free its slot, so
							// the loop keeps moving.
							semaphore.Release();
						}
					}, cancellationToken));
				}

				// An exception from a body surfaces only here, after the whole source has been
				// started.
				await Task.WhenAll(tasks).ConfigureAwait(false);
			}
		}
	}


}
