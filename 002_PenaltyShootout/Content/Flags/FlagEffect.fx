// Waving flag: a 32x16 vertex grid in the model's xy plane (8 x 4 units, centred,
// pole on the left, normal -Z). The vertex shader moves each vertex along z with a
// travelling sine wave whose amplitude grows away from the pole, works out the
// bent normal and lights it (ambient + one directional light). The pixel shader
// shows Texture, adds Texture2 as an optional overlay scaled by its alpha
// (nothing is added when Texture2 is unset), and applies Alpha.
// Only the combined wvp matrix is given, so the lighting uses the model-space
// normal with the world-space LightDirection.

#if OPENGL
	#define SV_POSITION POSITION
	#define VS_SHADERMODEL vs_3_0
	#define PS_SHADERMODEL ps_3_0
#else
	#define VS_SHADERMODEL vs_4_0_level_9_1
	#define PS_SHADERMODEL ps_4_0_level_9_1
#endif

float4x4 wvp;             // World * View * Projection
float Time;               // seconds (the caller passes 3x game time)
float3 LightDirection;    // direction the light travels
float AmbientIntensity;
float3 AmbientColor;
float Alpha;

Texture2D Texture;
sampler2D TextureSampler = sampler_state
{
	Texture = <Texture>;
	MinFilter = Linear;
	MagFilter = Linear;
	MipFilter = Linear;
	AddressU = Clamp;
	AddressV = Clamp;
};

Texture2D Texture2;
sampler2D Texture2Sampler = sampler_state
{
	Texture = <Texture2>;
	MinFilter = Linear;
	MagFilter = Linear;
	MipFilter = Linear;
	AddressU = Clamp;
	AddressV = Clamp;
};

static const float PoleX = -4.0;        // left edge of the grid
static const float AmplitudeSlope = 0.08;
static const float WaveNumberX = 1.6;
static const float WaveNumberY = 0.5;

struct VertexShaderInput
{
	float4 Position : POSITION0;
	float3 Normal : NORMAL0;
	float2 TexCoord : TEXCOORD0;
};

struct VertexShaderOutput
{
	float4 Position : SV_POSITION;
	float4 Light : COLOR0;
	float2 TexCoord : TEXCOORD0;
};

VertexShaderOutput MainVS(in VertexShaderInput input)
{
	VertexShaderOutput output = (VertexShaderOutput)0;

	float4 position = input.Position;
	float distance = max(position.x - PoleX, 0.0);
	float amplitude = distance * AmplitudeSlope;
	float phase = Time - position.x * WaveNumberX + position.y * WaveNumberY;
	float s = sin(phase);
	float c = cos(phase);

	position.z += amplitude * s;

	// Slopes of the displaced surface, giving the bent normal.
	float dzdx = AmplitudeSlope * s - amplitude * WaveNumberX * c;
	float dzdy = amplitude * WaveNumberY * c;
	float3 normal = normalize(input.Normal + float3(dzdx, dzdy, 0) * -input.Normal.z);

	// Cloth: lit from either side.
	float diffuse = abs(dot(normal, -normalize(LightDirection)));
	float3 light = AmbientColor * AmbientIntensity + diffuse * (1.0 - AmbientIntensity);

	output.Position = mul(position, wvp);
	output.Light = float4(saturate(light), 1);
	output.TexCoord = input.TexCoord;
	return output;
}

float4 MainPS(VertexShaderOutput input) : COLOR
{
	float4 colour = tex2D(TextureSampler, input.TexCoord);
	float4 overlay = tex2D(Texture2Sampler, input.TexCoord);
	colour.rgb = saturate(colour.rgb + overlay.rgb * overlay.a);
	colour.rgb *= input.Light.rgb;
	colour.a *= Alpha;
	return colour;
}

technique Flag
{
	pass P0
	{
		VertexShader = compile VS_SHADERMODEL MainVS();
		PixelShader = compile PS_SHADERMODEL MainPS();
	}
};
