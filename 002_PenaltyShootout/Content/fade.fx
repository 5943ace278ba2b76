// Fireworks fade: each frame the 64x64 fireworks image is drawn through this
// effect, so every pixel becomes a slightly darkened blur of itself and its four
// neighbours, leaving glowing trails that die away.
// Pixel shader only, meant for SpriteBatch (SpriteBatch's own vertex shader is kept).
// No parameters: the image is always 64x64.

#if OPENGL
	#define SV_POSITION POSITION
	#define PS_SHADERMODEL ps_3_0
#else
	#define PS_SHADERMODEL ps_4_0_level_9_1
#endif

Texture2D SpriteTexture;
sampler2D SpriteTextureSampler = sampler_state
{
	Texture = <SpriteTexture>;
	MinFilter = Point;
	MagFilter = Point;
	MipFilter = Point;
	AddressU = Clamp;
	AddressV = Clamp;
};

static const float Texel = 1.0 / 64.0;
static const float Decay = 0.94;

struct VertexShaderOutput
{
	float4 Position : SV_POSITION;
	float4 Color : COLOR0;
	float2 TextureCoordinates : TEXCOORD0;
};

float4 MainPS(VertexShaderOutput input) : COLOR
{
	float2 uv = input.TextureCoordinates;
	float4 centre = tex2D(SpriteTextureSampler, uv);
	float3 sum = centre.rgb * 4.0
		+ tex2D(SpriteTextureSampler, uv + float2(Texel, 0)).rgb
		+ tex2D(SpriteTextureSampler, uv - float2(Texel, 0)).rgb
		+ tex2D(SpriteTextureSampler, uv + float2(0, Texel)).rgb
		+ tex2D(SpriteTextureSampler, uv - float2(0, Texel)).rgb;
	float3 rgb = sum / 8.0 * Decay;
	return float4(rgb, 1.0) * input.Color;
}

technique Fade
{
	pass P0
	{
		PixelShader = compile PS_SHADERMODEL MainPS();
	}
};
