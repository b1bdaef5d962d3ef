/*
 * Exposes the DirectX 9 engine as one shared instance that lists a Device for each Direct3D
 * adapter. GetDevices builds that list on its first call and returns the same list afterwards.
 */
using System.Collections;
using Texture = Microsoft.DirectX.Direct3D.Texture;
using DX_D3D = Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.Direct3D;

namespace Purple.Graphics.DirectX
{
	public class GraphicsEngine : Purple.Graphics.Core.IGraphicsEngine
	{
		#region Var #####################################################
		private IList devices;
		#endregion ######################################################
		
		public string Name
		{
			get { return "DirectX9"; }
		}
		
		private GraphicsEngine()
		{
		}
		
		/// <summary>
		/// Created together with the class, so Instance never returns null.
		/// </summary>
		private static GraphicsEngine directXEngine = new GraphicsEngine();
		
		public static GraphicsEngine Instance
		{
			get { return GraphicsEngine.directXEngine; }
		}

		public System.Collections.IList GetDevices()
		{
			if(this.devices == null)
			{
				this.devices = new System.Collections.ArrayList();
				for(int i = 0; i < Manager.Adapters.Count; i++)
				{
					// The index passed with each adapter matches its position in Manager.Adapters.
					this.devices.Add(new Device(Microsoft.DirectX.Direct3D.Manager.Adapters[i], i));
				}
			}
			return devices;
		}

		/// <summary>
		/// Orders shorter strings first and then by character code, so "9" is smaller than "10";
		/// equal strings return false.
		/// </summary>
		private bool IsSmaller(string a, string b)
		{
			if(a.Length != b.Length)
				return a.Length < b.Length;
			for(int i = 0; i < b.Length; i++)
			{
				if(a[i] < b[i])
					return true;
				if(a[i] > b[i])
					return false;
			}
			return false;
		}

	}
}
