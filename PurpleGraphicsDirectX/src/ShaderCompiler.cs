/*
 * Compiles vertex and pixel shader source into Direct3D shader objects, either from a stream or
 * from a file opened through the assigned FileSystem. Each compile clears the stored error text
 * and then refills it from the Direct3D loader, so CompilationError reports only the latest
 * attempt. A failed compile logs a warning and returns null, and the file-name overloads add a
 * second warning with the full path.
 */
using Purple.IO;
namespace Purple.Graphics.DirectX {
	public class ShaderCompiler : Core.IShaderCompiler, IFileSystemContainer {
		/// <summary>
		/// Starts empty and is overwritten by each compile's out parameter.
		/// </summary>
		string compilationErrors = "";
		IFileSystem fileSystem = null;
		public IFileSystem FileSystem {
			get {
				return fileSystem;
			}
			set {
				fileSystem = value;
			}
		}
		internal ShaderCompiler() {
		}
		public Core.IVertexShader CompileVertexShader(System.IO.Stream stream) {
			Microsoft.DirectX.Direct3D.ShaderFlags flags = Microsoft.DirectX.Direct3D.ShaderFlags.None;
			compilationErrors = "";
			// Compiles straight from the stream; the bytecode stream is disposed when the using
			// block ends, after VertexShader has been built from it.
			using(Microsoft.DirectX.GraphicsStream bytecode = Microsoft.DirectX.Direct3D.ShaderLoader.FromStream(stream, null, null, flags, out compilationErrors)) {
				if(bytecode == null) {
					Log.Warning("Couldn't compile vertex shader: " + compilationErrors);
					return null;
				}
				return new VertexShader(bytecode);
			}
		}
		public Core.IVertexShader CompileVertexShader(string fileName) {
			// FileSystem must be assigned before the file-name overloads run, because fileSystem
			// is dereferenced here.
			using(System.IO.Stream stream = fileSystem.Open(fileName)) {
				Core.IVertexShader shader = CompileVertexShader(stream);
				if(shader == null) {	
					Log.Warning("Vertex shader: " + fileSystem.GetFullPath(fileName));
				}
				stream.Close();
				return shader;
			}
		}
		public Core.IPixelShader CompilePixelShader(System.IO.Stream stream) {
			// Pixel shaders are read as text and compiled from a string, and closing the reader
			// also closes the caller's stream.
			System.IO.StreamReader sr = new System.IO.StreamReader(stream);
			string source = sr.ReadToEnd();
			sr.Close();
			compilationErrors = "";
			Microsoft.DirectX.GraphicsStream bytecode = Microsoft.DirectX.Direct3D.ShaderLoader.FromString(source, null, Microsoft.DirectX.Direct3D.ShaderFlags.None, out compilationErrors);
			if(bytecode == null) {
				Log.Warning("Couldn't compile pixel shader: " + compilationErrors);
				return null;
			}
			Core.IPixelShader shader = new PixelShader(bytecode);
			// Closed only after PixelShader has been constructed from it.
			bytecode.Close();
			return shader;
		}
		public Core.IPixelShader CompilePixelShader(string fileName) {
			System.IO.Stream stream = fileSystem.Open(fileName);
			Core.IPixelShader shader = CompilePixelShader(stream);
			if(shader == null) {	
				Log.Warning("Pixel Shader: " + fileSystem.GetFullPath(fileName));
			}
			stream.Close();
			return shader;
		}
		public string CompilationError{
			get{
				return compilationErrors;
			}
		}
	}
}
