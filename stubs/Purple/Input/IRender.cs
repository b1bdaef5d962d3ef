// Stand-in for the engine library (Purple), which is not available: something drawn each frame.
namespace Purple
{
	public interface IRender
	{
		void OnRender(float deltaTime);
	}
}
