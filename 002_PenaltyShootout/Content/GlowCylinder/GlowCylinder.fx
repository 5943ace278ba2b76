// Glow cylinder (scoring zone marker): an open cylinder of height 1 (model y 0..1),
// drawn additively in three layers. The pattern texture scrolls upwards with Time,
// repeating once per segment, and the tint fades out towards the top and pulses.

#if OPENGL
	#define SV_POSITION POSITION
	#define VS_SHADERMODEL vs_3_0
	#define PS_SHADERMODEL ps_3_0
#else
	#define VS_SHADERMODEL vs_4_0_level_9_1
	#define PS_SHADERMODEL ps_4_0_level_9_1
#endif

float4x4 World;
float4x4 View;
float4x4 Projection;
float4 TintColour;
float Time;             // seconds; 0 stops the animation
int numSegments;        // vertical segments of the mesh

Texture2D xTexture;
sampler2D xTextureSampler = sampler_state
{
	Texture = <xTexture>;
	MinFilter = Linear;
	MagFilter = Linear;
	MipFilter = Linear;
	AddressU = Wrap;
	AddressV = Wrap;
};

struct VertexShaderInput
{
	float4 Position : POSITION0;
	float4 Color : COLOR0;
	float2 TexCoord : TEXCOORD0;
};

struct VertexShaderOutput
{
	float4 Position : SV_POSITION;
	float4 Color : COLOR0;
	float3 TexCoordHeight : TEXCOORD0;   // xy: pattern coordinates, z: height 0..1
};

VertexShaderOutput MainVS(in VertexShaderInput input)
{
	VertexShaderOutput output = (VertexShaderOutput)0;

	float4 worldPosition = mul(input.Position, World);
	float4 viewPosition = mul(worldPosition, View);
	output.Position = mul(viewPosition, Projection);

	float height = input.Position.y;
	// One pattern repeat per segment, scrolling upwards.
	float v = height * numSegments - Time * 0.5;
	output.TexCoordHeight = float3(input.TexCoord.x, v, height);

	float pulse = 0.8 + 0.2 * sin(Time * 3.0);
	output.Color = input.Color * TintColour * pulse;
	return output;
}

float4 MainPS(VertexShaderOutput input) : COLOR
{
	float4 pattern = tex2D(xTextureSampler, input.TexCoordHeight.xy);
	float fade = 1.0 - saturate(input.TexCoordHeight.z);
	float glow = fade * fade;
	// Drawn with BlendState.Additive, which scales the added colour by alpha.
	return input.Color * pattern * glow;
}

technique GlowCylinder
{
	pass P0
	{
		VertexShader = compile VS_SHADERMODEL MainVS();
		PixelShader = compile PS_SHADERMODEL MainPS();
	}
};
