// Shaders/BloomCombine: mixes the blurred bloom image (sampler 0, the sprite texture) with the
// original scene (sampler 1, parameter BaseTexture). Registers: [0].x BloomIntensity,
// [1].x BaseIntensity, [2].x BloomSaturation, [3].x BaseSaturation.
// Pixel shader only: SpriteBatch supplies the vertex shader.
#ifdef GL_ES
precision mediump float;
#endif
uniform vec4 ps_uniforms_vec4[4];
uniform sampler2D ps_s0; // bloom
uniform sampler2D ps_s1; // base scene
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

vec4 adjustSaturation(vec4 aColour, float aSaturation)
{
    float lGrey = dot(aColour.rgb, vec3(0.3, 0.59, 0.11));
    return mix(vec4(lGrey), aColour, aSaturation);
}

void main()
{
    vec4 lBloom = texture2D(ps_s0, vTexCoord0.xy);
    vec4 lBase = texture2D(ps_s1, vTexCoord0.xy);
    lBloom = adjustSaturation(lBloom, ps_uniforms_vec4[2].x) * ps_uniforms_vec4[0].x;
    lBase = adjustSaturation(lBase, ps_uniforms_vec4[3].x) * ps_uniforms_vec4[1].x;
    // Darken the base where the bloom is bright, so the result does not burn out.
    lBase *= (1.0 - clamp(lBloom, 0.0, 1.0));
    gl_FragColor = lBase + lBloom;
}
