/*
 * Pairs a name with a texture; both fields are public and settable.
 */
using Purple.Graphics.Core;

namespace PunchNCrunch
{
	public class Icon
	{
		public string Name;
		public ITexture2d Texture;

		public Icon(string name, ITexture2d tex)
		{
			Name = name;
			Texture = tex;
		}
	}
}
