// Stand-in for the engine library (Purple), which is not available: objects that hold device
// resources and take part in device loss.
namespace Purple
{
	/// <summary>Release: give up device resources; Recover: rebuild them after a reset;
	/// Recreate: rebuild them on a new device.</summary>
	public interface IRecoverAble
	{
		void Release();
		void Recover();
		void Recreate();
	}
}
