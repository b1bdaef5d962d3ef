// Stand-in for the game's online hiscore server, which is not available: every call completes at
// once with an error saying that no hiscore server is reachable.
using System;
using System.Threading;

namespace Foolscap.GameService
{
	/// <summary>The server's answer to a connect: the session key and init vector (RSA-encrypted,
	/// base64) and an encrypted packet.</summary>
	public class ConnectPacket
	{
		public string Key;
		public string IV;
		public byte[] Packet;
	}

	/// <summary>The hiscore web service. Begin* calls complete at once; End* throws.</summary>
	public class Service : IDisposable
	{
		const string NoServer = "No hiscore server is reachable.";

		class Result : IAsyncResult
		{
			readonly object state;
			readonly ManualResetEvent done = new ManualResetEvent(true);

			public Result(object state)
			{
				this.state = state;
			}

			public object AsyncState
			{
				get { return state; }
			}

			public WaitHandle AsyncWaitHandle
			{
				get { return done; }
			}

			public bool CompletedSynchronously
			{
				get { return true; }
			}

			public bool IsCompleted
			{
				get { return true; }
			}
		}

		static IAsyncResult Complete(AsyncCallback callback, object state)
		{
			IAsyncResult result = new Result(state);
			if (callback != null)
				callback(result);
			return result;
		}

		public IAsyncResult BeginConnect(string packet, AsyncCallback callback, object state)
		{
			return Complete(callback, state);
		}

		public ConnectPacket EndConnect(IAsyncResult result)
		{
			throw new System.Net.WebException(NoServer, System.Net.WebExceptionStatus.ConnectFailure);
		}

		public IAsyncResult BeginRequestAndUpdateHighscore(Guid guid, byte[] packet, AsyncCallback callback, object state)
		{
			return Complete(callback, state);
		}

		public byte[] EndRequestAndUpdateHighscore(IAsyncResult result)
		{
			throw new System.Net.WebException(NoServer, System.Net.WebExceptionStatus.ConnectFailure);
		}

		public void Abort()
		{
		}

		public void Dispose()
		{
		}
	}
}
