using System;
using System.Collections;

using CsGL.OpenGL;

namespace ICApplication
{
	public class Triangulator
	{
		/// <summary>
		/// GLU enum values for the callback kinds registered below.
		/// </summary>
		private const uint GLU_TESS_BEGIN = 100100;
		private const uint GLU_TESS_VERTEX = 100101;
		private const uint GLU_TESS_END = 100102;
		private const uint GLU_TESS_EDGE_FLAG = 100104;

		private GLUtesselator tesselator;
		// callback delegates
		private GLUtessBeginProc		tessBeginProc;
		private GLUtessEndProc		tessEndProc;
		private GLUtessEdgeFlagProc	tessEdgeFlagProc;
		private GLUtessVertexProc		tessVertexProc;

		// result
		private IList triangles = null;
		/// <summary>
		/// One buffer reused for every vertex sent.
		/// </summary>
		double[] tessVert = new double[3];
		ArrayList directVertexAccess = new ArrayList();
		short nextVertexIndex = 0, nextEdgeIndex = 0;
		bool boundingEdge = false;
		ITriangle triangle = null;

		public Triangulator() {
			tesselator = GLU.gluNewTess();
			// Create desired delegates
			tessBeginProc	+= new GLUtessBeginProc(DoTessBegin);
			tessEndProc	+= new GLUtessEndProc(DoTessEnd);
			// Registering an edge-flag callback forces GLU to emit separate triangles, never fans
			// or strips, which DoVertex relies on.
			tessEdgeFlagProc	+= new GLUtessEdgeFlagProc(DoEdgeFlag);
			tessVertexProc	+= new GLUtessVertexProc(DoVertex);
			// Setup callback routines:
			GLU.gluTessCallback(tesselator, GLU_TESS_BEGIN, tessBeginProc);
			GLU.gluTessCallback(tesselator, GLU_TESS_END, tessEndProc);
			GLU.gluTessCallback(tesselator, GLU_TESS_EDGE_FLAG, tessEdgeFlagProc);
			GLU.gluTessCallback(tesselator, GLU_TESS_VERTEX, tessVertexProc);
		}

		~Triangulator() {
			GLU.gluDeleteTess(tesselator);
		}

		public void FromContoursToTriangles(IList contours, IList resultTriangles) {
			resultTriangles.Clear();
			directVertexAccess.Clear();
			triangles = resultTriangles;
			// Send vertices to the tessellation object:
			GL.gluTessBeginPolygon(tesselator, IntPtr.Zero); // Vertices are monochrome; no associated color data.
			int index = 0;
			foreach (IContour contour in contours) {
				foreach (IVertex vertex in contour.Vertices) {
					tessVert[0] = vertex.X; tessVert[1] = vertex.Y; tessVert[2] = vertex.Z;
					this.directVertexAccess.Add(vertex);
					// The list index is passed as the vertex data pointer, so DoVertex can map it
					// back to the original IVertex.
					GL.gluTessVertex(tesselator, tessVert, new IntPtr(index));
					index++;
				}
			}
			GLU.gluTessEndPolygon(tesselator);
			// Cleared so callbacks after this call cannot add to the caller's list.
			triangles = null;
		}

		private void DoTessBegin(uint type) {}
		private void DoTessEnd() {}
		private void DoEdgeFlag(byte edge) { // called when the edge flag changes
			this.boundingEdge = (edge == 1);
		}

		// every 3 vertex callbacks make up 1 new triangle
		private void DoVertex(IntPtr vertexPointer) { // called when a new vertex should be stored
			int vertexIndex = vertexPointer.ToInt32();
			if (triangle == null) {
				triangle = new Triangle();
				this.nextEdgeIndex = this.nextVertexIndex = 0;
			}
			// Relies on every three vertex callbacks forming exactly one triangle.
			triangle.Vertices[this.nextVertexIndex] = (IVertex)this.directVertexAccess[vertexIndex]; // save directly same vertex to every triangle
			// The flag marks whether the edge starting at this vertex lies on the polygon outline.
			triangle.BoundingEdges[nextEdgeIndex] = this.boundingEdge;
			this.nextVertexIndex++;
			this.nextEdgeIndex++;
			if (this.nextVertexIndex > 2) { // done, just save and make a new one for next time
				this.triangles.Add(triangle);
				triangle = null;
			}
		}
	}

}
