// Shaders/BasicEffects vertex shader (GLSL 1.10, packed into MonoGame's effect format by
// stubs/ContentBuilder). Parameters xWorld, xView, xProjection are 4x4 matrices in
// vs_uniforms_vec4 registers 0-3, 4-7 and 8-11; register k holds column k of the XNA matrix,
// so the XNA row-vector product v * M is (dot(v, r0), dot(v, r1), dot(v, r2), dot(v, r3)).
uniform vec4 vs_uniforms_vec4[12];
uniform vec4 posFixup;
attribute vec4 vs_v0; // POSITION0
attribute vec4 vs_v1; // TEXCOORD0
varying vec2 vTex;

vec4 mulRegisters(vec4 aV, int aBase)
{
    return vec4(dot(aV, vs_uniforms_vec4[aBase]), dot(aV, vs_uniforms_vec4[aBase + 1]),
                dot(aV, vs_uniforms_vec4[aBase + 2]), dot(aV, vs_uniforms_vec4[aBase + 3]));
}

void main()
{
    vec4 lWorld = mulRegisters(vs_v0, 0);
    vec4 lView = mulRegisters(lWorld, 4);
    gl_Position = mulRegisters(lView, 8);
    vTex = vs_v1.xy;
    // MonoGame's fix-up: flip Y while a render target is bound, half-pixel offset, and
    // D3D depth 0..1 to GL -1..1.
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
