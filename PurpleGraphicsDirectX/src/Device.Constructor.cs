using System.Collections;
using Microsoft.DirectX.Direct3D;

namespace Purple.Graphics.DirectX {
	public partial class Device {
		/// <summary>
		/// A device for the adapter at adapterIndex; the Direct3D device itself is made by Switch.
		/// </summary>
		internal Device(AdapterInformation ai, int adapterIndex) {
			this.ai = ai;
			this.adapterIndex = adapterIndex;
			recoverables = new ArrayList();
			currentVertexBuffer = new IPhysicalGraphicsBuffer[16];
		}
	}
}
