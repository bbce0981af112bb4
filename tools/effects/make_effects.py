#!/usr/bin/env python3
"""Writes the game's five effects as MGFX v10 (OpenGL) .xnb files with hand-written GLSL.

No HLSL compiler runs on Linux without Wine, so the effects are assembled here directly.
Usage: python3 tools/effects/make_effects.py src/Content/Effects/Instance
"""
import os
import struct
import sys
import zlib

# Parameter kinds: (class, type, rows, columns); class 0 Scalar, 1 Vector, 2 Matrix, 3 Object;
# type 2 Int32, 3 Single, 7 Texture2D.
KINDS = {
    'int': (0, 2, 1, 1), 'float': (0, 3, 1, 1), 'float3': (1, 3, 1, 3),
    'float4': (1, 3, 1, 4), 'float4x4': (2, 3, 4, 4), 'texture': (3, 7, 0, 0),
}
USAGE = {'POSITION': 0, 'TEXCOORD': 2, 'NORMAL': 3}
N = 32  # light array size

FIXUP = '''
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
'''
PS_HEAD = '''#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif
'''
# Row vector times an XNA matrix whose columns sit in registers c[i..i+3] (SetValue stores the transpose).
MUL = '#define MUL(v, c, i) vec4(dot(v, c[i]), dot(v, c[i + 1]), dot(v, c[i + 2]), dot(v, c[i + 3]))\n'

# Vertex shader of the four instancing effects: stream 0 position/texcoord, stream 1 world rows t5..t8.
INSTANCE_VS = MUL + '''uniform vec4 vs_uniforms_vec4[8];
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
attribute vec4 vs_v5;
attribute vec4 vs_v6;
attribute vec4 vs_v7;
attribute vec4 vs_v8;
varying vec2 vTexCoord0;
varying vec3 vWorldPos;
void main()
{
    vec4 world = vs_v0.x * vs_v5 + vs_v0.y * vs_v6 + vs_v0.z * vs_v7 + vs_v8;
    vec4 view = MUL(world, vs_uniforms_vec4, 0);
    gl_Position = MUL(view, vs_uniforms_vec4, 4);
    vTexCoord0 = vs_v1.xy;
    vWorldPos = world.xyz / world.w;
''' + FIXUP
INSTANCE_ATTRS = [('vs_v0', 'POSITION', 0), ('vs_v1', 'TEXCOORD', 0)] + \
    [('vs_v%d' % i, 'TEXCOORD', i) for i in range(5, 9)]

# Lit: texture * (ambient, never below 0.6, plus diffuse * each light's linear falloff within its radius).
LIT_PS = PS_HEAD + '''uniform vec4 ps_uniforms_vec4[%(regs)d];
uniform sampler2D ps_s0;
varying vec2 vTexCoord0;
varying vec3 vWorldPos;
void main()
{
    vec4 tex = texture2D(ps_s0, vTexCoord0);
    if (tex.a <= 0.0) discard;
    vec3 light = max(ps_uniforms_vec4[%(amb)d].rgb * ps_uniforms_vec4[%(amb)d + 1].x, vec3(0.6));
    float count = ps_uniforms_vec4[%(amb)d + 3].x;
    for (int i = 0; i < %(n)d; i++)
    {
        if (float(i) >= count) break;
        float dist = length(ps_uniforms_vec4[i].xyz - vWorldPos);
        float fall = clamp(1.0 - dist / max(ps_uniforms_vec4[i + %(rad)d].x, 0.0001), 0.0, 1.0);
        light += ps_uniforms_vec4[i + %(n)d].rgb * fall * ps_uniforms_vec4[%(amb)d + 2].x;
    }
    gl_FragColor = vec4(tex.rgb * min(light, vec3(1.0)), tex.a);
}
''' % {'n': N, 'rad': 2 * N, 'amb': 3 * N, 'regs': 3 * N + 5}

# Non-lit: texture tinted by ambient * intensity + diffuse; both intensities 0 shows the plain texture.
NONLIGHT_PS = PS_HEAD + '''uniform vec4 ps_uniforms_vec4[3];
uniform sampler2D ps_s0;
varying vec2 vTexCoord0;
varying vec3 vWorldPos;
void main()
{
    vec4 tex = texture2D(ps_s0, vTexCoord0);
    if (tex.a <= 0.0) discard;
    float ai = ps_uniforms_vec4[1].x;
    float di = ps_uniforms_vec4[2].x;
    vec3 tint = (ai + di > 0.0) ? clamp(ps_uniforms_vec4[0].rgb * ai + vec3(di), 0.0, 1.0) : vec3(1.0);
    gl_FragColor = vec4(tex.rgb * tint, tex.a);
}
'''

# Rim: plain quads; World 0, View 4, ViewI 8, Projection 12. Camera position = ViewI translation.
RIM_VS = MUL + '''uniform vec4 vs_uniforms_vec4[16];
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
attribute vec4 vs_v2;
varying vec2 vTexCoord0;
varying vec3 vNormal;
varying vec3 vToEye;
void main()
{
    vec4 world = MUL(vec4(vs_v0.xyz, 1.0), vs_uniforms_vec4, 0);
    vec4 view = MUL(world, vs_uniforms_vec4, 4);
    gl_Position = MUL(view, vs_uniforms_vec4, 12);
    vTexCoord0 = vs_v2.xy;
    vNormal = MUL(vec4(vs_v1.xyz, 0.0), vs_uniforms_vec4, 0).xyz;
    vToEye = vec3(vs_uniforms_vec4[8].w, vs_uniforms_vec4[9].w, vs_uniforms_vec4[10].w) - world.xyz;
''' + FIXUP

# Rim_Start, Rim_End, Rim_Multiplier, Alpha may be infinite: clamp them before use. Output is
# premultiplied (as XNA textures and BlendState.AlphaBlend are), so Alpha fades colour and coverage.
RIM_PS = PS_HEAD + '''uniform vec4 ps_uniforms_vec4[5];
uniform sampler2D ps_s0;
varying vec2 vTexCoord0;
varying vec3 vNormal;
varying vec3 vToEye;
void main()
{
    vec4 tex = texture2D(ps_s0, vTexCoord0);
    if (tex.a <= 0.0) discard;
    float facing = abs(dot(normalize(vNormal), normalize(vToEye)));
    float s = clamp(ps_uniforms_vec4[0].x, 0.0, 1.0);
    float e = clamp(ps_uniforms_vec4[1].x, 0.0, 1.0);
    float rim = smoothstep(min(s, e), max(s, e) + 0.001, 1.0 - facing) * clamp(ps_uniforms_vec4[2].x, 0.0, 1.0);
    float alpha = clamp(ps_uniforms_vec4[3].x, 0.0, 1.0);
    vec3 rgb = min(tex.rgb + ps_uniforms_vec4[4].rgb * rim * tex.a, vec3(1.0));
    gl_FragColor = vec4(rgb, tex.a) * alpha;
}
'''

LIT_PARAMS = [('LightCount', 'int', 0), ('LightPositions', 'float3', N), ('LightColors', 'float4', N),
              ('LightRadius', 'float', N), ('AmbientColor', 'float4', 0), ('AmbientIntensity', 'float', 0),
              ('DiffuseIntensity', 'float', 0), ('View', 'float4x4', 0), ('Projection', 'float4x4', 0),
              ('Texture', 'texture', 0), ('camPosition', 'float3', 0)]
NONLIGHT_PARAMS = [('AmbientColor', 'float4', 0), ('AmbientIntensity', 'float', 0),
                   ('DiffuseIntensity', 'float', 0), ('View', 'float4x4', 0), ('Projection', 'float4x4', 0),
                   ('Texture', 'texture', 0)]
RIM_PARAMS = [('World', 'float4x4', 0), ('View', 'float4x4', 0), ('ViewI', 'float4x4', 0),
              ('Projection', 'float4x4', 0), ('Rim_Start', 'float', 0), ('Rim_End', 'float', 0),
              ('Rim_Multiplier', 'float', 0), ('Alpha', 'float', 0), ('Rim_Color', 'float4', 0),
              ('Texture', 'texture', 0)]

# Effect: (parameters, vs cbuffer [(name, register)], ps cbuffer [(name, register)], vs, ps, attributes)
LIT = (LIT_PARAMS, [('View', 0), ('Projection', 4)],
       [('LightPositions', 0), ('LightColors', N), ('LightRadius', 2 * N), ('AmbientColor', 3 * N),
        ('AmbientIntensity', 3 * N + 1), ('DiffuseIntensity', 3 * N + 2), ('LightCount', 3 * N + 3),
        ('camPosition', 3 * N + 4)], INSTANCE_VS, LIT_PS, INSTANCE_ATTRS)
NONLIGHT = (NONLIGHT_PARAMS, [('View', 0), ('Projection', 4)],
            [('AmbientColor', 0), ('AmbientIntensity', 1), ('DiffuseIntensity', 2)],
            INSTANCE_VS, NONLIGHT_PS, INSTANCE_ATTRS)
RIM = (RIM_PARAMS, [('World', 0), ('View', 4), ('ViewI', 8), ('Projection', 12)],
       [('Rim_Start', 0), ('Rim_End', 1), ('Rim_Multiplier', 2), ('Alpha', 3), ('Rim_Color', 4)],
       RIM_VS, RIM_PS, [('vs_v0', 'POSITION', 0), ('vs_v1', 'NORMAL', 0), ('vs_v2', 'TEXCOORD', 0)])
EFFECTS = {'InstanceEffect': LIT, 'SurvivalInstanceEffect': LIT, 'NonLightInstanceEffect': NONLIGHT,
           'SurvivalNonLightInstanceEffect': NONLIGHT, 'RimEffect': RIM}


def string(s):
    data, n, out = s.encode('utf-8'), len(s.encode('utf-8')), b''
    while n >= 0x80:
        out += bytes([(n & 0x7F) | 0x80])
        n >>= 7
    return out + bytes([n]) + data


def param_record(name, kind, count):
    cls, typ, rows, cols = KINDS[kind]
    out = bytes([cls, typ]) + string(name) + string('') + struct.pack('<i', 0) + bytes([rows, cols])
    if count:
        out += struct.pack('<i', count) + b''.join(param_record('', kind, 0) for _ in range(count))
        return out + struct.pack('<i', 0)
    out += struct.pack('<ii', 0, 0)
    if typ in (1, 2, 3):
        values = [1.0 if r == c else 0.0 for r in range(rows) for c in range(cols)] if cls == 2 else \
            [1.0 if name == 'Alpha' else 0.0] * (rows * cols)
        out += struct.pack('<%df' % len(values), *values)
    return out


def registers(kind, count):
    return (4 if kind == 'float4x4' else 1) * max(count, 1)


def cbuffer(name, layout, params):
    index = {p[0]: i for i, p in enumerate(params)}
    size = max(reg + registers(params[index[n]][1], params[index[n]][2]) for n, reg in layout) * 16
    out = string(name) + struct.pack('<hi', size, len(layout))
    return out + b''.join(struct.pack('<iH', index[n], reg * 16) for n, reg in layout)


def shader(is_vs, source, cb, attrs, texture_param):
    src = source.encode('ascii')
    out = bytes([is_vs]) + struct.pack('<i', len(src)) + src
    if is_vs:
        out += bytes([0])
    else:  # one 2D sampler, texture slot 0, sampler slot 0, device sampler state
        out += bytes([1, 0, 0, 0, 0]) + string('ps_s0') + bytes([texture_param])
    out += bytes([1, cb, len(attrs)])
    return out + b''.join(string(n) + bytes([USAGE[u], i]) + struct.pack('<h', 0) for n, u, i in attrs)


def mgfx(name, effect):
    params, vs_cb, ps_cb, vs, ps, attrs = effect
    texture = [p[0] for p in params].index('Texture')
    out = b'MGFX' + bytes([10, 0]) + struct.pack('<i', zlib.crc32(name.encode()) & 0x7FFFFFFF)
    out += struct.pack('<i', 2) + cbuffer('vs_uniforms_vec4', vs_cb, params) + \
        cbuffer('ps_uniforms_vec4', ps_cb, params)
    out += struct.pack('<i', 2) + shader(1, vs, 0, attrs, texture) + shader(0, ps, 1, [], texture)
    out += struct.pack('<i', len(params)) + b''.join(param_record(*p) for p in params)
    out += struct.pack('<i', 1) + string('Main') + struct.pack('<ii', 0, 1) + string('P0')
    out += struct.pack('<iii', 0, 0, 1) + bytes([0, 0, 0])
    return out + b'MGFX'


def xnb(payload):
    body = bytes([1]) + string('Microsoft.Xna.Framework.Content.EffectReader') + struct.pack('<i', 0)
    body += bytes([0, 1]) + struct.pack('<i', len(payload)) + payload
    return b'XNBd' + bytes([5, 0]) + struct.pack('<i', 10 + len(body)) + body


def main():
    out_dir = sys.argv[1] if len(sys.argv) > 1 else 'src/Content/Effects/Instance'
    os.makedirs(out_dir, exist_ok=True)
    for name, effect in EFFECTS.items():
        with open(os.path.join(out_dir, name + '.xnb'), 'wb') as f:
            f.write(xnb(mgfx(name, effect)))
        if len(sys.argv) > 2:  # optional: dump the GLSL for glslangValidator
            for ext, src in (('vert', effect[3]), ('frag', effect[4])):
                with open(os.path.join(sys.argv[2], name + '.' + ext), 'w') as f:
                    f.write(src)


if __name__ == '__main__':
    main()
