// Stand-in for the engine library (Purple), which is not available: the texture manager.
namespace Purple.Graphics
{
	public class TextureManager
	{
		static readonly TextureManager instance = new TextureManager();

		TextureManager()
		{
		}

		public static TextureManager Instance
		{
			get { return instance; }
		}

		/// <summary>Frees the device copies of the textures the manager holds; it holds none yet.</summary>
		public void DisposeOnlineData()
		{
		}
	}
}
