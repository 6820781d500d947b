#ifdef GL_ES
precision mediump float;
#endif
uniform sampler2D ps_s0; // Texture: the ground
uniform sampler2D ps_s1; // ShadowTexture: the screen-sized shadow target, shadow in alpha
varying vec4 vTexCoord0;
varying vec4 vScreen;

void main()
{
    vec4 c = texture2D(ps_s0, vTexCoord0.xy);
    vec2 s = vScreen.xy / vScreen.w;
    float shadow = texture2D(ps_s1, vec2(0.5 + 0.5 * s.x, 0.5 - 0.5 * s.y)).a;
    gl_FragColor = vec4(c.rgb * (1.0 - 0.5 * shadow), c.a);
}
