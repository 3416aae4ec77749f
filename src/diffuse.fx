// The effect of EvolveProjection: the texture of stage 0, lit by the ambient light and the first g_nNumLights
// directional lights, with the vertices placed by a linear or a non-linear projection.

float4x4 worldMatrix;			// world * view
float4x4 worldViewProjection;
float4 g_LightAmbient;
float3 g_LightDir[3];
float4 g_LightDiffuse[3];
int g_nNumLights;

// The bend points: stage 1 is the nearest; points 0 to 3 of a stage are the top-left, top-right, bottom-left and
// bottom-right corners of its quad.
float2 p_s1p0;
float2 p_s1p1;
float2 p_s1p2;
float2 p_s1p3;
float2 p_s2p0;
float2 p_s2p1;
float2 p_s2p2;
float2 p_s2p3;
float2 p_s3p0;
float2 p_s3p1;
float2 p_s3p2;
float2 p_s3p3;

sampler TextureSampler : register(s0);

// The view depths of the stages: quads as wide as their depth (bend 0) give an ordinary 90-degree view.
static const float3 StageDepth = float3(10, 1000, 1990);

// Places the view-space point v on the screen by the angles of its direction.
float4 Spherical(float3 v)
{
	return float4(atan2(v.x, v.z) / 1.5708, atan2(v.y, length(v.xz)) / 1.5708, length(v) / 3000, 1);
}

// Places the view-space point v by its depth between the stages: the quad at that depth is interpolated
// between the stages, and v is mapped into it as it lies in an ordinary 90-degree view.
float4 Bent(float3 v)
{
	float t;
	float2 tl, tr, bl, br;
	if (v.z < StageDepth.y)
	{
		t = (v.z - StageDepth.x) / (StageDepth.y - StageDepth.x);
		tl = lerp(p_s1p0, p_s2p0, t);
		tr = lerp(p_s1p1, p_s2p1, t);
		bl = lerp(p_s1p2, p_s2p2, t);
		br = lerp(p_s1p3, p_s2p3, t);
	}
	else
	{
		t = (v.z - StageDepth.y) / (StageDepth.z - StageDepth.y);
		tl = lerp(p_s2p0, p_s3p0, t);
		tr = lerp(p_s2p1, p_s3p1, t);
		bl = lerp(p_s2p2, p_s3p2, t);
		br = lerp(p_s2p3, p_s3p3, t);
	}
	float2 s = float2(v.x / v.z + 1, 1 - v.y / v.z) / 2;
	float2 p = lerp(lerp(tl, tr, s.x), lerp(bl, br, s.x), s.y);
	return float4(p, (v.z - StageDepth.x) / (StageDepth.z - StageDepth.x) * v.z, v.z);
}

// projection: 0 linear, 1 spherical, 2 bent.
void RenderSceneVS(float4 pos : POSITION, float3 normal : NORMAL, float2 uv : TEXCOORD0, uniform int projection,
	out float4 oPos : POSITION, out float4 oColour : COLOR0, out float2 oUV : TEXCOORD0)
{
	float3 v = mul(pos, worldMatrix).xyz;
	if (projection == 0)
		oPos = mul(pos, worldViewProjection);
	else if (projection == 1)
		oPos = Spherical(v);
	else
		oPos = Bent(v);
	float3 n = normalize(mul(normal, (float3x3)worldMatrix));
	oColour = g_LightAmbient;
	for (int i = 0; i < g_nNumLights; i++)
		oColour += max(0, dot(n, -g_LightDir[i])) * g_LightDiffuse[i];
	oUV = uv;
}

float4 RenderScenePS(float4 colour : COLOR0, float2 uv : TEXCOORD0) : COLOR0
{
	return tex2D(TextureSampler, uv) * colour;
}

technique RenderSceneWithTexture1Light
{
	pass P0
	{
		VertexShader = compile vs_3_0 RenderSceneVS(0);
		PixelShader = compile ps_3_0 RenderScenePS();
	}
}

technique NLSphericalWithTexture
{
	pass P0
	{
		VertexShader = compile vs_3_0 RenderSceneVS(1);
		PixelShader = compile ps_3_0 RenderScenePS();
	}
}

technique NLProjectWithTexture
{
	pass P0
	{
		VertexShader = compile vs_3_0 RenderSceneVS(2);
		PixelShader = compile ps_3_0 RenderScenePS();
	}
}
