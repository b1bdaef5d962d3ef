// Stand-in for Managed DirectX 9 (Microsoft.DirectX.Direct3DX), which is not available: the
// plug-in only imports the namespace.
namespace Microsoft.DirectX.Direct3DX
{
	class Namespace
	{
	}
}
