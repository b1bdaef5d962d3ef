/*
 * Translates values between the engine's own graphics types and the managed Direct3D types, in
 * both directions, so the rest of the DirectX back end can pass engine settings to Direct3D and
 * read Direct3D values back. Each method is a stateless static lookup, either a switch, an
 * element-by-element copy, or a plain enum cast. Unknown values are handled in different ways: the
 * depth-bit queries and the Direct3D-to-engine format conversion log a warning and return a
 * fallback, while most other conversions throw. Several pairs are not exact inverses, so a value
 * can change on a round trip.
 */
using System;

using Purple.Math;
using Purple.Graphics;
using Purple.Graphics.Core;

namespace Purple.Graphics.DirectX
{
	using DirectX = Microsoft.DirectX.Direct3D;

	/// <summary>
	/// This class groups helpful functions that helps converting between DirectX
	/// and Purple enums.
	/// </summary>
	public class DirectXUtil
	{
		/// <summary>
		/// Gives the number of depth buffer bits of a depth format
		/// </summary>
		public static int DepthBits(DirectX.DepthFormat fmt)
		{
			// The depth bit count is the first number after the D in each format name, so D15S1
			// gives 15 and D24X4S4 gives 24. The lockable and float variants count the same as
			// their plain versions.
			switch (fmt)
			{
				case DirectX.DepthFormat.D16Lockable: return 16;         
                case DirectX.DepthFormat.D16:         return 16;        
                case DirectX.DepthFormat.D15S1:       return 15;        
                case DirectX.DepthFormat.D24X8:       return 24;  
                case DirectX.DepthFormat.D24S8:       return 24;        
                case DirectX.DepthFormat.D24X4S4:     return 24;        
                case DirectX.DepthFormat.D24SingleS8: return 24;  
                case DirectX.DepthFormat.D32:         return 32;        
                case DirectX.DepthFormat.D32SingleLockable: return 32;
				// An unlisted format is not an error here. The caller gets 0 and only a log
				// warning, so 0 can mean either an unknown format or a real result.
				default:
					Log.Warning("Unknown format: " + fmt);
					return 0;
			}
		}

		/// <summary>
		/// Gives the number of stencil buffer bits of a depth format
		/// </summary>
		public static int StencilBits(DirectX.DepthFormat fmt)
		{
			// The count is the number after the S in the format name, so D24X4S4 gives 4. Formats
			// with no S part, such as D16, D24X8 and D32, give 0.
			switch (fmt)
			{
				case DirectX.DepthFormat.D16Lockable: return 0;
				case DirectX.DepthFormat.D16: return 0;
				case DirectX.DepthFormat.D15S1: return 1;
				case DirectX.DepthFormat.D24X8: return 0;
				case DirectX.DepthFormat.D24S8: return 8;
				case DirectX.DepthFormat.D24X4S4: return 4;
				case DirectX.DepthFormat.D24SingleS8: return 8;
				case DirectX.DepthFormat.D32: return 0;
				case DirectX.DepthFormat.D32SingleLockable: return 0;
				// Returns 0, the same as a format with no stencil. A caller cannot tell an unknown
				// format from a stencil-less one except by the logged warning.
				default:
					Log.Warning("Unknown format: " + fmt);
					return 0;
			}
		}

		/// <summary>
        /// Converts DirectX enum to Purple enum.
		/// </summary>
		public static Format Convert(DirectX.Format fmt)
		{
			// Maps each Direct3D surface format to the engine format of the same name.
			// A16B16G16R16 and P8 appear here but not in Convert(Format), so converting them back
			// to Direct3D throws ArgumentException.
			switch (fmt)
			{
				case DirectX.Format.A1R5G5B5:       return Format.A1R5G5B5;
                case DirectX.Format.A2B10G10R10:    return Format.A2B10G10R10 ;   
                case DirectX.Format.A2R10G10B10:    return Format.A2R10G10B10 ;   
                case DirectX.Format.A4R4G4B4:       return Format.A4R4G4B4;   
                case DirectX.Format.A8R3G3B2:       return Format.A8R3G3B2;    
                case DirectX.Format.A8R8G8B8:       return Format.A8R8G8B8;    
                case DirectX.Format.A16B16G16R16:   return Format.A16B16G16R16;
                case DirectX.Format.D15S1:          return Format.D15S1;    
                case DirectX.Format.D16:            return Format.D16;     
                case DirectX.Format.D16Lockable:    return Format.D16Lockable ;    
                case DirectX.Format.D24S8:          return Format.D24S8;    
                case DirectX.Format.D24SingleS8:    return Format.D24SingleS8;    
                case DirectX.Format.D24X4S4:        return Format.D24X4S4;    
                case DirectX.Format.D24X8:          return Format.D24X8;    
                case DirectX.Format.D32:            return Format.D32;    
                case DirectX.Format.D32SingleLockable: return Format.D32SingleLockable;
                case DirectX.Format.G16R16:         return Format.G16R16;
                case DirectX.Format.L16:            return Format.L16;    
                case DirectX.Format.P8:             return Format.P8; 
                case DirectX.Format.R3G3B2:         return Format.R3G3B2; 
                case DirectX.Format.R5G6B5:         return Format.R5G6B5; 
                case DirectX.Format.R8G8B8:         return Format.R8G8B8;
                case DirectX.Format.X1R5G5B5:       return Format.X1R5G5B5; 
                case DirectX.Format.X4R4G4B4:       return Format.X4R4G4B4;
                case DirectX.Format.X8R8G8B8:       return Format.X8R8G8B8; 
                case DirectX.Format.R16F:           return Format.R16F; 
                case DirectX.Format.G16R16F:        return Format.G16R16F; 
                case DirectX.Format.R32F:           return Format.R32F; 
                case DirectX.Format.G32R32F:        return Format.G32R32F; 
                case DirectX.Format.A16B16G16R16F:  return Format.A16B16G16R16F; 
                case DirectX.Format.A32B32G32R32F:  return Format.A32B32G32R32F; 
                case DirectX.Format.Dxt1:           return Format.Dxt1;              
                case DirectX.Format.Dxt2:           return Format.Dxt2;             
                case DirectX.Format.Dxt3:           return Format.Dxt3;             
                case DirectX.Format.Dxt4:           return Format.Dxt4;             
                case DirectX.Format.Dxt5:           return Format.Dxt5;
				// This direction does not throw. An unknown Direct3D format is logged and becomes
				// the default (zero) value of Format, which callers get as an ordinary result.
				default:
                    Log.Warning("Format unknown: " + fmt.ToString());
					return new Format();
			}
		}

		/// <summary>
        /// Converts Purple enum to DirectX depth format.
		/// </summary>
		public static DirectX.DepthFormat ConvertDepth(Format format)
		{
			// Only the depth and stencil members of Format are accepted. Colour or compressed
			// formats fall to the default branch and throw.
			switch (format)
			{
				case Format.D15S1 : return DirectX.DepthFormat.D15S1;
				case Format.D16 : return DirectX.DepthFormat.D16;
				case Format.D16Lockable: return DirectX.DepthFormat.D16Lockable;
				case Format.D24S8: return DirectX.DepthFormat.D24S8;
				case Format.D24SingleS8 : return DirectX.DepthFormat.D24SingleS8;
				case Format.D24X4S4 : return DirectX.DepthFormat.D24X4S4; 
				case Format.D24X8 : return DirectX.DepthFormat.D24X8;
				// Direct3D has no separate shadow depth format here, so D24X8Shadow is stored as
				// plain D24X8. Reading it back through Convert(DirectX.Format) gives D24X8, not
				// D24X8Shadow.
				case Format.D24X8Shadow : return DirectX.DepthFormat.D24X8;
				case Format.D32 : return DirectX.DepthFormat.D32;
				case Format.D32SingleLockable: return DirectX.DepthFormat.D32SingleLockable;
				// This throws rather than returning a fallback, because a depth format that cannot
				// be mapped cannot be used to create a depth buffer.
				default:
					throw new ArgumentException("Format unknown: " + format.ToString());
			}
		}

		/// <summary>
		/// Converts Purple enum to DirectX enum.
		/// </summary>
		public static DirectX.Filter Convert(Filter filter)
		{
			// These are the five image filter kinds that both enums name alike. Any other value
			// throws ArgumentException.
			switch (filter)
			{
				case Filter.None:		return DirectX.Filter.None;
				case Filter.Linear:		return DirectX.Filter.Linear;
				case Filter.Box:		return DirectX.Filter.Box;
				case Filter.Point:		return DirectX.Filter.Point;
				case Filter.Triangle:	return DirectX.Filter.Triangle;
				default:
					throw new ArgumentException("Unknown filter: " + filter.ToString());
			}
		}

		/// <summary>
        /// Converts Purple enum to DirectX enum.
		/// </summary>
		public static DirectX.Format Convert(Format fmt)
		{
			// This is the reverse of Convert(DirectX.Format) and covers most of the same names. An
			// unlisted value throws instead of returning a default.
			switch (fmt)
			{
				case Format.A1R5G5B5	    :return DirectX.Format.A1R5G5B5;
                case Format.A2B10G10R10     :return DirectX.Format.A2B10G10R10;
                case Format.A2R10G10B10     :return DirectX.Format.A2R10G10B10;
                case Format.A4R4G4B4        :return DirectX.Format.A4R4G4B4;
                case Format.A8R3G3B2        :return DirectX.Format.A8R3G3B2;
                case Format.A8R8G8B8        :return DirectX.Format.A8R8G8B8;
                case Format.D15S1           :return DirectX.Format.D15S1;
                case Format.D16             :return DirectX.Format.D16;
                case Format.D16Lockable     :return DirectX.Format.D16Lockable;
                case Format.D24S8           :return DirectX.Format.D24S8;
                case Format.D24SingleS8     :return DirectX.Format.D24SingleS8;
                case Format.D24X4S4         :return DirectX.Format.D24X4S4;
                case Format.D24X8           :return DirectX.Format.D24X8;
                // As in ConvertDepth, the shadow variant collapses to D24X8. Converting
                // Format.D24X8Shadow to Direct3D and back therefore yields Format.D24X8.
                case Format.D24X8Shadow     :return DirectX.Format.D24X8;
                case Format.D32             :return DirectX.Format.D32;
                case Format.D32SingleLockable :return DirectX.Format.D32SingleLockable;
                case Format.G16R16          :return DirectX.Format.G16R16;
                case Format.L16             :return DirectX.Format.L16;
                case Format.R3G3B2          :return DirectX.Format.R3G3B2;
                case Format.R5G6B5          :return DirectX.Format.R5G6B5;
                case Format.R8G8B8          :return DirectX.Format.R8G8B8;
                case Format.X1R5G5B5        :return DirectX.Format.X1R5G5B5;
                case Format.X4R4G4B4        :return DirectX.Format.X4R4G4B4;
                case Format.X8R8G8B8        :return DirectX.Format.X8R8G8B8;
                case Format.R16F            :return DirectX.Format.R16F;                  
                case Format.G16R16F         :return DirectX.Format.G16R16F;               
                case Format.R32F            :return DirectX.Format.R32F;                  
                case Format.G32R32F         :return DirectX.Format.G32R32F;               
                case Format.A16B16G16R16F   :return DirectX.Format.A16B16G16R16F;         
                case Format.A32B32G32R32F   :return DirectX.Format.A32B32G32R32F;         
                case Format.Dxt1            :return DirectX.Format.Dxt1;                  
                case Format.Dxt2            :return DirectX.Format.Dxt2;                  
                case Format.Dxt3            :return DirectX.Format.Dxt3;                  
                case Format.Dxt4            :return DirectX.Format.Dxt4;                  
                case Format.Dxt5            :return DirectX.Format.Dxt5;                  

				// The message includes the format name so a failing conversion can be traced to
				// the value that caused it.
				default:
					throw new System.ArgumentException("Format unknown: " + fmt.ToString());
			}
		}

		/// <summary>
		/// Converts Purple enum to DirectX enum.
		/// </summary>
		public static DirectX.PresentInterval Convert(PresentInterval interval)
		{
			switch (interval)
			{
				// Default maps to PresentInterval.One, not to Direct3D's own Default member. So
				// "Default" here means presenting once per vertical retrace.
				case PresentInterval.Default: return DirectX.PresentInterval.One;
				// Immediate passes through by name. Every other engine interval throws
				// NotImplementedException.
				case PresentInterval.Immediate: return DirectX.PresentInterval.Immediate;
				default:
					throw new NotImplementedException("Can't convert: " + interval);
			}
		}

		/// <summary>
		/// Converts Purple enum to DirectX enum.
		/// </summary>
		public static DirectX.ResourceType Convert(ResourceType resourceType)
		{
			// Seven resource kinds are mapped by name. Any other value throws
			// NotImplementedException, not ArgumentException.
			switch (resourceType)
			{
				case ResourceType.Texture: return DirectX.ResourceType.Texture;
				case ResourceType.Surface: return DirectX.ResourceType.Surface;
				case ResourceType.IndexBuffer: return DirectX.ResourceType.IndexBuffer;
				case ResourceType.VertexBuffer: return DirectX.ResourceType.VertexBuffer;
				case ResourceType.CubeTexture: return DirectX.ResourceType.CubeTexture;
				case ResourceType.VolumeTexture: return DirectX.ResourceType.VolumeTexture;
				case ResourceType.Volume: return DirectX.ResourceType.Volume;
				default:
					throw new NotImplementedException("Can't convert: " + resourceType);
			}
		}

		/// <summary>
        /// Converts Purple matrix to DirectX matrix.
		/// </summary>
		public static Microsoft.DirectX.Matrix Convert(Matrix4 matrix)
		{
			// The copy is element for element. Mij takes the field whose letter is the i-th of A
			// to D and whose digit is j, so M21 = B1 and M12 = A2. The layout is neither
			// transposed nor reordered.
			return new Microsoft.DirectX.Matrix()
				{ M11 = matrix.A1, M21 = matrix.B1, M31 = matrix.C1, M41 = matrix.D1, 
				  M12 = matrix.A2, M22 = matrix.B2, M32 = matrix.C2, M42 = matrix.D2,
				  M13 = matrix.A3, M23 = matrix.B3, M33 = matrix.C3, M43 = matrix.D3, 
				  M14 = matrix.A4, M24 = matrix.B4, M34 = matrix.C4, M44 = matrix.D4};
		}
		/// <summary>
		/// Builds an engine matrix from a Direct3D matrix. The sixteen elements are passed to the
		/// Matrix4 constructor in row order, M11 to M14 first and M41 to M44 last.
		/// </summary>
		public static Matrix4 Convert(Microsoft.DirectX.Matrix m)
		{
			return new Matrix4(m.M11, m.M12, m.M13, m.M14,
				m.M21, m.M22, m.M23, m.M24,
				m.M31, m.M32, m.M33, m.M34,
				m.M41, m.M42, m.M43, m.M44);
		}
		/// <summary>
		/// Converts Purple enum to DirectX enum.
		/// </summary>
		public static DirectX.ClearFlags Convert(ClearFlags flags)
		{
			// The result starts empty and each engine flag that is set adds the matching Direct3D
			// flag. For example, Target | Stencil gives DirectX Target | Stencil. An input of no
			// flags gives 0, and any engine bits other than these three are dropped.
			DirectX.ClearFlags dirFlags = 0;
			if ((flags & ClearFlags.Target    ) != 0) {dirFlags |= DirectX.ClearFlags.Target    ;}
			if ((flags & ClearFlags.ZBuffer   ) != 0) {dirFlags |= DirectX.ClearFlags.ZBuffer   ;}
			if ((flags & ClearFlags.Stencil    ) != 0) {dirFlags |= DirectX.ClearFlags.Stencil    ;}
			return dirFlags;
		}
		/// <summary>
		/// Converts to DirectX CullMode representation.
		/// </summary>
		public static DirectX.Cull Convert(CullMode cullMode)
		{
			// There is no default branch. Unmatched values leave the switch and reach the throw
			// below.
			switch(cullMode)
			{
				case CullMode.CW: return DirectX.Cull.Clockwise;
				case CullMode.CounterClockwise: return DirectX.Cull.CounterClockwise;
				case CullMode.None: return DirectX.Cull.None;
			}
			// This is reached only for a cull mode other than CW, CounterClockwise or None.
			throw new GraphicsException("CullMode not handled so far: " + cullMode);
		}

		/// <summary>
		/// Converts to Purple CullMode representation.
		/// </summary>
		public static CullMode Convert(DirectX.Cull cullMode)
		{
			// This mirrors the conversion above, so the three cull modes round-trip unchanged in
			// both directions.
			switch(cullMode)
			{
				case DirectX.Cull.Clockwise: return CullMode.CW;
				case DirectX.Cull.CounterClockwise: return CullMode.CounterClockwise;
				case DirectX.Cull.None: return CullMode.None;
			}
			throw new GraphicsException("CullMode not handled so far: " + cullMode);
		}

		/// <summary>
		/// Converts with a plain enum cast, which works only if both enums use the same numeric
		/// values. The cast does no checking, so a value with no match passes through as an unnamed
		/// number.
		/// </summary>
		public static DirectX.TextureTransform Convert(TextureTransform state)
		{
			return (DirectX.TextureTransform)state;
		}

		/// <summary>
		/// This is the reverse cast, with the same reliance on the two enums sharing numeric
		/// values.
		/// </summary>
		public static TextureTransform Convert(DirectX.TextureTransform state)
		{
			return (TextureTransform)state;
		}

		/// <summary>
		/// The five address modes are mapped by name. The exception message does not include the
		/// offending value.
		/// </summary>
		public static DirectX.TextureAddress Convert(TextureAddress addr)
		{
			switch (addr)
			{
				case TextureAddress.Clamp: return DirectX.TextureAddress.Clamp;
				case TextureAddress.Mirror: return DirectX.TextureAddress.Mirror;
				case TextureAddress.MirrorOnce: return DirectX.TextureAddress.MirrorOnce;
				case TextureAddress.Border: return DirectX.TextureAddress.Border;
				case TextureAddress.Wrap: return DirectX.TextureAddress.Wrap;
				default:
					throw new ArgumentException("Unknown TextureAddress");
			}
		}

		/// <summary>
		/// This is the inverse of the conversion above, so each of the five modes round-trips
		/// unchanged.
		/// </summary>
		public static TextureAddress Convert(DirectX.TextureAddress addr)
		{
			switch (addr)
			{
				case DirectX.TextureAddress.Clamp: return TextureAddress.Clamp;
				case DirectX.TextureAddress.Mirror: return TextureAddress.Mirror;
				case DirectX.TextureAddress.MirrorOnce: return TextureAddress.MirrorOnce;
				case DirectX.TextureAddress.Border: return TextureAddress.Border;
				case DirectX.TextureAddress.Wrap: return TextureAddress.Wrap;
				default:
					throw new ArgumentException("Unknown TextureAddress");
			}
		}

		/// <summary>
		/// Converts to DirectX TextureFilter representation
		/// </summary>
		public static DirectX.TextureFilter Convert(TextureFilter filter)
		{
			// These are sampler filter types for minification, magnification and mip filtering.
			// They are separate from the image Filter used by Convert(Filter).
			switch (filter)
			{
				case TextureFilter.None:
                    return DirectX.TextureFilter.None;
                case TextureFilter.GaussianQuad:
                    return DirectX.TextureFilter.GaussianQuad;
                case TextureFilter.Linear:
                    return DirectX.TextureFilter.Linear;
                case TextureFilter.Point:
                    return DirectX.TextureFilter.Point;
                case TextureFilter.PyramidalQuad:
                    return DirectX.TextureFilter.PyramidalQuad;
                case TextureFilter.Anisotropic:
                    return DirectX.TextureFilter.Anisotropic;

				default:
					// The message includes the unmapped filter name. This matches the other cull
					// and filter conversions that throw GraphicsException.
					throw new GraphicsException("TextureFilter not handled so far: " + filter);
			}
		}

		/// <summary>
		/// Maps a sampler filter to the image Filter enum. Only None and Point have an equivalent,
		/// so every other value is turned into Box instead of throwing.
		/// </summary>
		public static DirectX.Filter ConvertFilter(TextureFilter filter)
		{
			switch(filter)
			{
				case TextureFilter.None: return DirectX.Filter.None;
				case TextureFilter.Point: return DirectX.Filter.Point;
			}
			// This is reached for Linear, Anisotropic, GaussianQuad, PyramidalQuad and any other
			// value. For example, ConvertFilter(TextureFilter.Linear) returns Filter.Box.
			return DirectX.Filter.Box;
		}

		/// <summary>
		/// Converts to Purple TextureFilter representation
		/// </summary>
		public static TextureFilter Convert(DirectX.TextureFilter filter)
		{
			// This is the inverse of Convert(TextureFilter), so all six filter types round-trip
			// unchanged.
			switch (filter)
			{
				case DirectX.TextureFilter.None:
					return TextureFilter.None;
				case DirectX.TextureFilter.GaussianQuad:
					return TextureFilter.GaussianQuad;
				case DirectX.TextureFilter.Linear:
					return TextureFilter.Linear;
				case DirectX.TextureFilter.Point:
					return TextureFilter.Point;
				case DirectX.TextureFilter.PyramidalQuad:
					return TextureFilter.PyramidalQuad;
				case DirectX.TextureFilter.Anisotropic:
					return TextureFilter.Anisotropic;

				default:
					throw new GraphicsException("TextureFilter not handled so far: " + filter);
			}
		}

		/// <summary>
		/// Converts to DirectX CompareFunction representation
		/// </summary>
		public static DirectX.Compare Convert(Compare cmp)
		{
			// All eight comparison functions are mapped by name for depth, stencil and alpha
			// tests. Anything else throws ArgumentException.
			switch (cmp)
			{
				case Compare.Always:
					return DirectX.Compare.Always;
				case Compare.Equal:
					return DirectX.Compare.Equal;
				case Compare.Less:
					return DirectX.Compare.Less;
				case Compare.LessEqual:
					return DirectX.Compare.LessEqual;
				case Compare.Greater:
					return DirectX.Compare.Greater;
				case Compare.GreaterEqual:
					return DirectX.Compare.GreaterEqual;
				case Compare.Never:
					return DirectX.Compare.Never;
				case Compare.NotEqual:
					return DirectX.Compare.NotEqual;
				default:
					throw new ArgumentException("Unknown compare function!");
			}
		}

		/// <summary>
		/// Converts to Purple Compare representation
		/// </summary>
		public static Compare Convert(DirectX.Compare cmp)
		{
			// This is the inverse of the conversion above, so the eight functions round-trip
			// exactly.
			switch (cmp)
			{
				case DirectX.Compare.Always:
					return Compare.Always;
				case DirectX.Compare.Equal:
					return Compare.Equal;
				case DirectX.Compare.Less:
					return Compare.Less;
				case DirectX.Compare.LessEqual:
					return Compare.LessEqual;
				case DirectX.Compare.Greater:
					return Compare.Greater;
				case DirectX.Compare.GreaterEqual:
					return Compare.GreaterEqual;
				case DirectX.Compare.Never:
					return Compare.Never;
				case DirectX.Compare.NotEqual:
					return Compare.NotEqual;
				default:
					throw new ArgumentException("Unknown compare function!");
			}
		}

		/// <summary>
		/// Converts with a plain cast, so vertex element types must have the same numeric values in
		/// both enums.
		/// </summary>
		public static DirectX.DeclarationType Convert(DeclarationType type)
		{
			return (DirectX.DeclarationType)type;
		}

		/// <summary>
		/// Only Default has a Direct3D mapping. Every other declaration method reaches the throw
		/// after the switch.
		/// </summary>
		public static DirectX.DeclarationMethod Convert(DeclarationMethod method)
		{
			switch(method)
			{
				case DeclarationMethod.Default: return DirectX.DeclarationMethod.Default;
			}
			throw new GraphicsException("Not handled so far: " + method);
		}

		/// <summary>
		/// This is a numeric cast in both directions, so usages round-trip only as long as the two
		/// enums keep identical values.
		/// </summary>
		public static DirectX.DeclarationUsage Convert(DeclarationUsage usage)
		{
			return (DirectX.DeclarationUsage)usage;
		}
		public static DeclarationUsage Convert(DirectX.DeclarationUsage usage)
		{
			return (DeclarationUsage)usage;
		}

		/// <summary>
		/// Copies the four components in X, Y, Z, W order. No normalisation or conversion is
		/// applied.
		/// </summary>
		public static Microsoft.DirectX.Vector4 Convert(Vector4 vec)
		{
			return new Microsoft.DirectX.Vector4(vec.X, vec.Y, vec.Z, vec.W);
		}

		/// <summary>
		/// Copies components one to one, so a value converted there and back is unchanged.
		/// </summary>
		public static Vector4 Convert(Microsoft.DirectX.Vector4 vec)
		{
			return new Vector4(vec.X, vec.Y, vec.Z, vec.W);
		}

		/// <summary>
		/// Copies the three components directly in X, Y, Z order.
		/// </summary>
		public static Microsoft.DirectX.Vector3 Convert(Vector3 vec)
		{
			return new Microsoft.DirectX.Vector3(vec.X, vec.Y, vec.Z);
		}

		public static Vector3 Convert(Microsoft.DirectX.Vector3 vec)
		{
			return new Vector3(vec.X, vec.Y, vec.Z);
		}

		/// <summary>
		/// Blend factors are cast directly, with the same reliance on matching numeric values as
		/// the other cast-based conversions.
		/// </summary>
		public static DirectX.Blend Convert(Blend blend)
		{
			return (DirectX.Blend)blend;
		}
		public static Blend Convert(DirectX.Blend blend)
		{
			return (Blend)blend;
		}

		/// <summary>
		/// Stencil operations are cast, not switched. An unmatched value passes through without an
		/// error.
		/// </summary>
		public static DirectX.StencilOperation Convert(StencilOperation op)
		{
			return (DirectX.StencilOperation)op;
		}
		public static StencilOperation Convert(DirectX.StencilOperation op)
		{
			return (StencilOperation)op;
		}

		/// <summary>
		/// The colour channel mask is cast bit for bit. Combined channels stay combined only if
		/// each channel uses the same bit in both enums.
		/// </summary>
		public static DirectX.ColorWriteEnable Convert(ColorChannels cc)
		{
			return (DirectX.ColorWriteEnable)cc;
		}
		public static ColorChannels Convert(DirectX.ColorWriteEnable cc)
		{
			return (ColorChannels)cc;
		}
		/// <summary>
		/// Shade mode is cast in both directions, so no value is rejected.
		/// </summary>
		public static ShadeMode Convert(DirectX.ShadeMode mode)
		{
			return (ShadeMode)mode;
		}
		public static DirectX.ShadeMode Convert(ShadeMode mode)
		{
			return (DirectX.ShadeMode)mode;
		}
		/// <summary>
		/// Both Static and Dynamic map to Usage.None, so the Direct3D usage alone does not show
		/// which of the two was requested.
		/// </summary>
		public static DirectX.Usage Convert(TextureUsage usage)
		{
			switch (usage)
			{
				case TextureUsage.Static:
					return DirectX.Usage.None;
				case TextureUsage.RenderTarget:
					return DirectX.Usage.RenderTarget;
				case TextureUsage.DepthStencil:
					return DirectX.Usage.DepthStencil;
				// Dynamic textures get no special usage flag here. Anything that sets up dynamic
				// textures differently has to do so outside this mapping.
				case TextureUsage.Dynamic:
					return DirectX.Usage.None;
				default:
					throw new GraphicsException("Usage Type unsupported!");
			}
		}

		/// <summary>
		/// Usage.None always comes back as Static. A texture created as Dynamic therefore reads
		/// back as TextureUsage.Static.
		/// </summary>
		public static TextureUsage Convert(DirectX.Usage usage)
		{
			switch (usage)
			{
				case DirectX.Usage.None:
					return TextureUsage.Static;
				case DirectX.Usage.RenderTarget:
					return TextureUsage.RenderTarget;
				case DirectX.Usage.DepthStencil:
					return TextureUsage.DepthStencil;
				// Usage values other than None, RenderTarget and DepthStencil, including combined
				// flags, are rejected with GraphicsException.
				default:
					throw new GraphicsException("Usage Type unsupported!");
			}
		}
	}
}
