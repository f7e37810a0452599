// Shaders/GaussianBlur: one pass of a separable gaussian blur with 15 taps.
// SampleWeights (float[15]) are in registers 0-14 (.x), SampleOffsets (Vector2[15]) in
// registers 15-29 (.xy). Pixel shader only: SpriteBatch supplies the vertex shader.
#ifdef GL_ES
precision mediump float;
#endif
uniform vec4 ps_uniforms_vec4[30];
uniform sampler2D ps_s0; // the sprite texture
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec4 lColour = vec4(0.0);
    for (int i = 0; i < 15; i++)
    {
        lColour += texture2D(ps_s0, vTexCoord0.xy + ps_uniforms_vec4[15 + i].xy) * ps_uniforms_vec4[i].x;
    }
    gl_FragColor = lColour;
}
