// Shaders/BasicEffects pixel shader for both techniques: the texture colour, vertex colour
// ignored. Technique Textured samples it linear-clamped, TexturedPointFilter point-clamped
// (the sampler states are stored with the effect by stubs/ContentBuilder).
#ifdef GL_ES
precision mediump float;
#endif
uniform sampler2D ps_s0; // xTexture
varying vec2 vTex;

void main()
{
    gl_FragColor = texture2D(ps_s0, vTex);
}
