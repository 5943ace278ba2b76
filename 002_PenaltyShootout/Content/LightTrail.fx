// Light trail: every trail point is a camera-facing quad (four vertices at the
// point, told apart by BillboardPos in 0..1). The vertex shader spreads them into
// a billboard of billboardSize centred on the point; the pixel shader tints the
// 8x1 edge texture (soft alpha edges) with the vertex colour.

#if OPENGL
	#define SV_POSITION POSITION
	#define VS_SHADERMODEL vs_3_0
	#define PS_SHADERMODEL ps_3_0
#else
	#define VS_SHADERMODEL vs_4_0_level_9_1
	#define PS_SHADERMODEL ps_4_0_level_9_1
#endif

float4x4 wvp;               // View * Projection (points are in world space)
float3 CamPos;              // camera position, world space
float2 billboardSize;       // quad width, height
float2 halfBillboardSize;   // billboardSize / 2: centres the quad on the point

Texture2D Texture;
sampler2D TextureSampler = sampler_state
{
	Texture = <Texture>;
	MinFilter = Linear;
	MagFilter = Linear;
	MipFilter = Point;
	AddressU = Clamp;
	AddressV = Clamp;
};

struct VertexShaderInput
{
	float4 Position : POSITION0;
	float4 Color : COLOR0;
	float2 BillboardPos : TEXCOORD0;
};

struct VertexShaderOutput
{
	float4 Position : SV_POSITION;
	float4 Color : COLOR0;
	float2 TexCoord : TEXCOORD0;
};

VertexShaderOutput MainVS(in VertexShaderInput input)
{
	VertexShaderOutput output = (VertexShaderOutput)0;

	float3 centre = input.Position.xyz;
	float3 forward = centre - CamPos;
	float len = length(forward);
	forward = len > 0.0001 ? forward / len : float3(0, 0, -1);

	// Screen-aligned axes; fall back to another up vector when looking straight up or down.
	float3 up = abs(forward.y) > 0.999 ? float3(0, 0, 1) : float3(0, 1, 0);
	float3 right = normalize(cross(forward, up));
	up = cross(right, forward);

	float2 offset = input.BillboardPos * billboardSize - halfBillboardSize;
	float3 world = centre + right * offset.x + up * offset.y;

	output.Position = mul(float4(world, 1), wvp);
	output.Color = input.Color;
	output.TexCoord = input.BillboardPos;
	return output;
}

float4 MainPS(VertexShaderOutput input) : COLOR
{
	return tex2D(TextureSampler, input.TexCoord) * input.Color;
}

technique LightTrail
{
	pass P0
	{
		VertexShader = compile VS_SHADERMODEL MainVS();
		PixelShader = compile PS_SHADERMODEL MainPS();
	}
};
