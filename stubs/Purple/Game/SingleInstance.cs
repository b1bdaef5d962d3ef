// Stand-in for the engine library (Purple), which is not available: allows one running copy per
// name. The first copy holds a lock on a file in the temp folder and listens on a loopback port
// written into that file; a later copy connects to it to bring the first copy's window forward.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Purple.Tools
{
	public class SingleInstance : IDisposable
	{
		static readonly HashSet<string> held = new HashSet<string>();
		const int PortOffset = 16;
		readonly string name;
		FileStream file;
		TcpListener listener;
		bool isFirst;

		public SingleInstance(string name)
		{
			this.name = name;
			lock (held)
			{
				if (held.Contains(name))
					return;
				file = new FileStream(LockFileName(name), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
				try
				{
					file.Lock(0, 1);
				}
				catch (IOException)
				{
					return;
				}
				isFirst = true;
				held.Add(name);
			}
			listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			byte[] port = Encoding.ASCII.GetBytes(((IPEndPoint)listener.LocalEndpoint).Port.ToString().PadRight(8));
			file.Position = PortOffset;
			file.Write(port, 0, port.Length);
			file.Flush();
			Thread thread = new Thread(Listen);
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>True for the first running copy of this name.</summary>
		public bool IsFirst
		{
			get { return isFirst; }
		}

		/// <summary>Asks the first copy to bring its window forward.</summary>
		public void BringFirstToFront()
		{
			byte[] buffer = new byte[8];
			using (FileStream stream = new FileStream(LockFileName(name), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				stream.Position = PortOffset;
				stream.Read(buffer, 0, buffer.Length);
			}
			using (TcpClient client = new TcpClient())
				client.Connect(IPAddress.Loopback, int.Parse(Encoding.ASCII.GetString(buffer).Trim()));
		}

		void Listen()
		{
			try
			{
				while (true)
				{
					listener.AcceptTcpClient().Close();
					if (Application.OpenForms.Count > 0)
					{
						Form form = Application.OpenForms[0];
						form.BeginInvoke(new MethodInvoker(delegate
						{
							if (form.WindowState == FormWindowState.Minimized)
								form.WindowState = FormWindowState.Normal;
							form.Activate();
						}));
					}
				}
			}
			catch (SocketException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			catch (InvalidOperationException)
			{
			}
		}

		static string LockFileName(string name)
		{
			foreach (char c in System.IO.Path.GetInvalidFileNameChars())
				name = name.Replace(c, '_');
			return System.IO.Path.Combine(System.IO.Path.GetTempPath(), name + ".lock");
		}

		public void Dispose()
		{
			if (listener != null)
				listener.Stop();
			if (file != null)
			{
				if (isFirst)
				{
					file.Unlock(0, 1);
					lock (held)
						held.Remove(name);
				}
				file.Close();
			}
			file = null;
			isFirst = false;
		}
	}
}
