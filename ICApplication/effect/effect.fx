// Draws each vertex at its transformed position in its own colour.
float4x4 WorldViewProjection;

struct VS_OUTPUT
{
	float4 Position : POSITION;
	float4 Color : COLOR0;
};

VS_OUTPUT VS(float3 position : POSITION, float4 color : COLOR0)
{
	VS_OUTPUT output;
	output.Position = mul(float4(position, 1), WorldViewProjection);
	output.Color = color;
	return output;
}

float4 PS(float4 color : COLOR0) : COLOR
{
	return color;
}

technique Flat
{
	pass P0
	{
		VertexShader = compile vs_1_1 VS();
		PixelShader = compile ps_1_1 PS();
	}
}
