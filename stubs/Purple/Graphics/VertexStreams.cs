// Stand-in for the engine library (Purple), which is not available: vertex and index streams
// (arrays of vertex components or indices) and the vertex unit that joins vertex streams. They
// are uploaded into the graphics plug-in's buffers the first time they are drawn, and again when
// the plug-in has rebuilt a buffer (its ChangeCounter moved, e.g. after a reset).
using System;
using Purple.Graphics.Core;
using Purple.Graphics.VertexStreams;
using Purple.Math;

namespace Purple.Graphics
{
	/// <summary>One vertex component for all vertices, and how the vertex declaration names it.</summary>
	public interface IGraphicsStream
	{
		Array Data { get; }
		DeclarationType DeclarationType { get; }
		DeclarationUsage DeclarationUsage { get; }
	}

	/// <summary>Vertex streams drawn together: stream i of the unit is stream i of the device.</summary>
	public class VertexUnit
	{
		readonly IGraphicsStream[] streams;
		IPhysicalGraphicsBuffer[] buffers;
		int[] uploaded;
		IVertexDeclaration declaration;

		public VertexUnit(IGraphicsStream[] streams)
		{
			this.streams = streams;
		}

		/// <summary>The number of vertices (the length of the first stream).</summary>
		public int Size
		{
			get { return streams[0].Data.Length; }
		}

		/// <summary>Uploads the streams into vertex buffers of the device (again when a buffer was
		/// rebuilt) and sets them and the vertex declaration on it.</summary>
		internal void Apply(IDevice device)
		{
			if (buffers == null)
			{
				buffers = new IPhysicalGraphicsBuffer[streams.Length];
				uploaded = new int[streams.Length];
				VertexElement[] elements = new VertexElement[streams.Length];
				for (int i = 0; i < streams.Length; i++)
				{
					Array data = streams[i].Data;
					buffers[i] = device.CreateVertexBuffer(data.GetType().GetElementType(), data.Length);
					elements[i] = new VertexElement((short)i, 0, streams[i].DeclarationType, DeclarationMethod.Default, streams[i].DeclarationUsage, 0);
				}
				declaration = device.CreateVertexDeclaration(elements);
			}
			for (int i = 0; i < buffers.Length; i++)
			{
				if (uploaded[i] != buffers[i].ChangeCounter)
				{
					buffers[i].Upload(streams[i].Data, 0, 0, streams[i].Data.Length);
					uploaded[i] = buffers[i].ChangeCounter;
				}
				device.SetVertexBuffer(i, buffers[i], 0);
			}
			device.VertexDeclaration = declaration;
		}
	}
}

namespace Purple.Graphics.VertexStreams
{
	public class PositionStream : IGraphicsStream
	{
		readonly Vector3[] data;

		public PositionStream(int size)
		{
			data = new Vector3[size];
		}

		public Vector3 this[int index]
		{
			get { return data[index]; }
			set { data[index] = value; }
		}

		public Array Data { get { return data; } }
		public DeclarationType DeclarationType { get { return DeclarationType.Float3; } }
		public DeclarationUsage DeclarationUsage { get { return DeclarationUsage.Position; } }
	}

	public class ColorStream : IGraphicsStream
	{
		readonly int[] data;

		public ColorStream(int size)
		{
			data = new int[size];
		}

		public int this[int index]
		{
			get { return data[index]; }
			set { data[index] = value; }
		}

		public Array Data { get { return data; } }
		public DeclarationType DeclarationType { get { return DeclarationType.Color; } }
		public DeclarationUsage DeclarationUsage { get { return DeclarationUsage.Color; } }
	}

	/// <summary>Indices of a triangle list.</summary>
	public abstract class IndexStream
	{
		IPhysicalGraphicsBuffer buffer;
		int uploaded;

		public abstract int this[int index] { get; set; }
		public abstract Array Data { get; }

		public int Size
		{
			get { return Data.Length; }
		}

		/// <summary>Uploads the indices into an index buffer of the device (again when it was
		/// rebuilt) and sets it on it.</summary>
		internal void Apply(IDevice device)
		{
			if (buffer == null)
				buffer = device.CreateIndexBuffer(Data.GetType().GetElementType(), Data.Length);
			if (uploaded != buffer.ChangeCounter)
			{
				buffer.Upload(Data, 0, 0, Data.Length);
				uploaded = buffer.ChangeCounter;
			}
			device.IndexBuffer = buffer;
		}
	}

	public class IndexStream32 : IndexStream
	{
		readonly int[] data;

		public IndexStream32(int size)
		{
			data = new int[size];
		}

		public override int this[int index]
		{
			get { return data[index]; }
			set { data[index] = value; }
		}

		public override Array Data { get { return data; } }
	}
}
