/*
 * Converts the declaration's engine elements into the Direct3D vertex-element array, with each
 * element's type, method and usage converted by DirectXUtil.
 */
using DXVertexElement = Microsoft.DirectX.Direct3D.VertexElement;

namespace Purple.Graphics.DirectX
{
	public partial class VertexDeclaration
	{
		/// <summary>
		/// The elements as Direct3D takes them, closed by the end marker.
		/// </summary>
		private DXVertexElement[] DirectXElements {
			get {
				DXVertexElement[] dxElements = new DXVertexElement[elements.Count + 1];
				for (int i = 0; i < elements.Count; i++) {
					VertexElement e = (VertexElement)elements[i];
					dxElements[i] = new DXVertexElement(e.Stream, e.Offset, DirectXUtil.Convert(e.Type),
						DirectXUtil.Convert(e.Method), DirectXUtil.Convert(e.Usage), e.UsageIndex);
				}
				// The extra last slot holds the end marker, so an empty declaration still gives a
				// one-entry array.
				dxElements[elements.Count] = DXVertexElement.VertexDeclarationEnd;
				return dxElements;
			}
		}
	}
}
