/*
 * Holds eight DirectXSampler objects, one for each stage 0 to 7, all created at construction; the
 * indexer returns the sampler for a given stage.
 */
namespace Purple.Graphics.DirectX {
	public class SamplerStates : Core.ISamplerStates{
		Core.ISampler[] samplerStates;
		public Core.ISampler this [int index]{
			get{
				return samplerStates[index];
			}
		}
		public int Length{
			get{
				return samplerStates.Length;
			}
		}
		internal SamplerStates() {
			samplerStates = new DirectXSampler[8];
			for(int i = 0; i < 8; i++) {
				samplerStates[i] = new DirectXSampler(i);
			}
		}
	}
}
