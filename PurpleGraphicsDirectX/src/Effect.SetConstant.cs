namespace Purple.Graphics.DirectX
{
	using DirectX = Microsoft.DirectX.Direct3D;

	public partial class Effect
	{
		/// <summary>
		/// Hands a constant's values to the effect parameter its wrapper maps to; a constant
		/// without values (e.g. a sampler or an unset texture) is skipped.
		/// </summary>
		private void SetConstant(ShaderConstantWrapper constant)
		{
			DirectX.EffectHandle handle = (DirectX.EffectHandle)constant.MappingObject;
			switch (constant.ConstantType)
			{
				case ShaderConstantType.Float4:
					dxEffect.SetValue(handle, (float[])constant.Values);
					break;
				case ShaderConstantType.Integer4:
					dxEffect.SetValue(handle, (int[])constant.Values);
					break;
				case ShaderConstantType.Boolean:
					dxEffect.SetValue(handle, (bool[])constant.Values);
					break;
				case ShaderConstantType.Texture:
					dxEffect.SetValue(handle, ((IDirectXTexture)constant.Values).DXTexture);
					break;
			}
		}
	}
}
