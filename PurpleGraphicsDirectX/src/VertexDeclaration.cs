/*
 * Holds an ordered list of vertex elements and builds the Direct3D declaration lazily on first
 * use. Recreate rebuilds it eagerly after a device reset. Two declarations compare equal when
 * their element lists match in order.
 */
using System;
using System.Collections;
using DXVertexDeclaration = Microsoft.DirectX.Direct3D.VertexDeclaration;
using DXVertexElement = Microsoft.DirectX.Direct3D.VertexElement;
using Purple.Graphics.Core;

namespace Purple.Graphics.DirectX
{
	public partial class VertexDeclaration : IVertexDeclaration, IRecoverAble
	{
		private DXVertexDeclaration dxDeclaration = null;

		private ArrayList elements;

		internal DXVertexDeclaration DxDeclaration {
			get {
				if (dxDeclaration == null) {
					dxDeclaration = new DXVertexDeclaration(Device.DX, DirectXElements);
				}
				return dxDeclaration;
			}
		}

		internal VertexDeclaration(VertexElement[] elements)
		{
			this.elements = new ArrayList(elements);
			Device.Self.AddRecoverable(this);
		}

		internal VertexDeclaration()
		{
			this.elements = new ArrayList();
			Device.Self.AddRecoverable(this);
		}

		/// <summary>
		/// Discards any built declaration, so the next DxDeclaration access includes the new
		/// element.
		/// </summary>
		public void Add(VertexElement element)
		{
			elements.Add(element);
			if(dxDeclaration != null) {
				dxDeclaration.Dispose();
				dxDeclaration = null;
			}
		}

		public override bool Equals(object obj)
		{
			if (obj == null) {
				return false;
			}
			VertexDeclaration other = (VertexDeclaration)obj;
			if (elements.Count != other.elements.Count) {
				return false;
			}
			for (int i = 0; i < elements.Count; ++i) {
				if (!elements[i].Equals(other.elements[i])) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// XOR makes the hash ignore element order, which stays consistent with Equals; an empty
		/// list hashes to 0.
		/// </summary>
		public override int GetHashCode()
		{
			int code = 0;
			for (int i = 0; i < elements.Count; ++i) {
				code ^= elements[i].GetHashCode();
			}
			return code;
		}

		
		#region IDisposable Members

		public void Dispose()
		{
			if(dxDeclaration != null) {
				dxDeclaration.Dispose();
				dxDeclaration = null;
			}
		}

		#endregion
		#region IRecoverAble Members

		public void Recover()
		{
		}

		public void Recreate()
		{
			Dispose();
			dxDeclaration = new DXVertexDeclaration(Device.DX, DirectXElements);
		}

		public void Release()
		{
		}

		#endregion
	}
}
