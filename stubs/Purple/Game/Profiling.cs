// Stand-in for the engine library (Purple), which is not available: the profiler. Samples are
// taken and nothing is measured.
using System;

namespace Purple.Profiling
{
	public class Profiler
	{
		public static readonly Profiler Instance = new Profiler();

		class NoSample : IDisposable
		{
			public void Dispose()
			{
			}
		}

		Profiler()
		{
		}

		/// <summary>Starts a named sample that ends when it is disposed.</summary>
		public IDisposable Sample(string name)
		{
			return new NoSample();
		}
	}

	public class ProfilingLogger
	{
	}
}
