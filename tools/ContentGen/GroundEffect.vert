#ifdef GL_ES
precision mediump float;
#endif
// World, View and Projection, each stored as four columns (MonoGame transposes matrices).
uniform vec4 vs_uniforms_vec4[12];
uniform vec4 posFixup;
attribute vec4 vs_v0; // POSITION0
attribute vec4 vs_v1; // TEXCOORD0
varying vec4 vTexCoord0;
varying vec4 vScreen;

vec4 mul(vec4 p, int m)
{
    return vec4(dot(p, vs_uniforms_vec4[m]), dot(p, vs_uniforms_vec4[m + 1]),
                dot(p, vs_uniforms_vec4[m + 2]), dot(p, vs_uniforms_vec4[m + 3]));
}

void main()
{
    vec4 p = mul(mul(mul(vs_v0, 0), 4), 8);
    vTexCoord0 = vs_v1;
    vScreen = p;
    gl_Position = p;
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
}
