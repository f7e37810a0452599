// Shaders/BloomExtract: keeps only the parts of the image brighter than BloomThreshold.
// Pixel shader only: SpriteBatch supplies the vertex shader and its varyings.
#ifdef GL_ES
precision mediump float;
#endif
uniform vec4 ps_uniforms_vec4[1]; // [0].x BloomThreshold
uniform sampler2D ps_s0;          // the sprite texture
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    float lThreshold = ps_uniforms_vec4[0].x;
    vec4 lColour = texture2D(ps_s0, vTexCoord0.xy);
    gl_FragColor = clamp((lColour - lThreshold) / (1.0 - lThreshold), 0.0, 1.0);
}
