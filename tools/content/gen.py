#!/usr/bin/env python3
# Writes the blank placeholder textures (.png) and the silent sound (.xnb) files
# under the content folder given as argument (src/Content). Run by build.sh.
import os, struct, sys, zlib

root = sys.argv[1]
CLEAR, BLACK, WHITE, GREY = (0, 0, 0, 0), (0, 0, 0, 255), (255, 255, 255, 255), (128, 128, 128, 255)

# name: (width, height, colour); everything else is 1x1 transparent.
SPECIAL = {
    'ScreenData/black': (1, 1, BLACK),
    'ScreenData/white': (1, 1, WHITE),
    'Textures/grey': (1, 1, GREY),
    'Textures/Heart': (6, 6, (255, 90, 160, 255)),                # HUD: one per 10 health
    'Textures/keyIcon': (10, 10, (255, 230, 0, 255)),             # HUD: a key is held
    'Textures/skull': (10, 10, WHITE),                            # HUD: beside the death count
    'CharacterAnimations/heroTestTexture': (320, 180, CLEAR),   # 40x60 frames, row 2, 8 frames
    'CharacterAnimations/heroWalkOfShame': (360, 60, CLEAR),    # 40x60 frames, row 0, 9 frames
    # Survival HUD: gravity arrows (drawn x3) and the result screen's growing skull / face.
    'Textures/arrowUp': (16, 16, (150, 200, 255, 255)),
    'Textures/arrowDown': (16, 16, WHITE),
    'Textures/skullLrg': (16, 16, (220, 220, 220, 255)),
    'Textures/faceLrg': (16, 16, (255, 200, 0, 255)),
    # Sprite sheets of the texture table (LevelData/ModelData/Textures.csv), one flat colour each.
    # The hero's box (55% of the frame height) must be at least as tall as a ground block's
    # (0.42): the collision depth is measured between the boxes' top corners.
    'Sprites/hero': (48, 80, (60, 90, 220, 255)),
    'Sprites/parts': (160, 32, WHITE),                            # 5 columns of 32x32 body parts
    'Sprites/fx': (32, 32, (255, 160, 40, 255)),
    'Sprites/ground': (64, 64, GREY),
    'Sprites/door': (64, 64, (140, 80, 30, 255)),
    'Sprites/key': (64, 64, (255, 230, 0, 255)),
    'Sprites/heart': (64, 64, (255, 90, 160, 255)),
    'Sprites/coin': (64, 64, (230, 180, 20, 255)),
    'Sprites/enemy': (64, 64, (220, 30, 30, 255)),
    'Sprites/lava': (64, 64, (255, 70, 0, 255)),
    'Sprites/checkpoint': (64, 64, (40, 200, 60, 255)),
    'Sprites/points': (64, 64, (170, 60, 220, 255)),
    'Sprites/spike': (64, 64, (200, 200, 230, 255)),
    'Sprites/saw': (64, 64, (70, 70, 80, 255)),
    'Sprites/wind': (64, 64, (120, 220, 255, 255)),
    'Sprites/finish': (64, 64, (255, 255, 255, 255)),
}
TEXTURES = '''Backgrounds/sky15 CharacterAnimations/heroTestTexture CharacterAnimations/heroWalkOfShame
Menu/AlmeVexStudiosLogo Menu/LoadingScreen Menu/SurvivalInstructions Menu/Unplugged Menu/con_top_persp1_settings
Menu/creditsBack Menu/heroMain Menu/loading_move_background Menu/mm_titleScreen_back Menu/objectives
Menu/optionsBack Menu/titleLogo ScreenData/black ScreenData/white Textures/Heart Textures/LevelSelect
Textures/LoadingBack Textures/aButton Textures/arrowDown Textures/arrowUp Textures/bButton Textures/buygame
Textures/camera Textures/cloud Textures/compassTop Textures/face Textures/faceLrg Textures/flare Textures/flipmode
Textures/grey Textures/hand Textures/keyIcon Textures/keyfinderback Textures/ring Textures/skull Textures/skullLrg
Textures/spiral1 Textures/spiral2 Textures/spotlight Textures/trophy Textures/xButton'''.split() + [
    n for n in SPECIAL if n.startswith('Sprites/')]

SOUNDS = '''changeGravity chosen clapping click coin evilLaugh finish fireball growl heartPickup heartbeat
jump ouch stopit readySetGo recieve saw spawn springJump'''.split()
SONGS = 'menu levelSelect level1 level2 level3 level4 level5 level6 level7 final fast-track Rising_Sun'.split()
SONG_FILE, SONG_MS = 'silence.ogg', 1000   # silence.ogg is made by build.sh (sox)


def write(path, data):
    path = os.path.join(root, path)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb') as f:
        f.write(data)


def png(w, h, rgba):
    def chunk(kind, body):
        return struct.pack('>I', len(body)) + kind + body + struct.pack('>I', zlib.crc32(kind + body))
    rows = b''.join(b'\0' + bytes(rgba) * w for _ in range(h))
    return (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', w, h, 8, 6, 0, 0, 0))
            + chunk(b'IDAT', zlib.compress(rows, 9)) + chunk(b'IEND', b''))


def xstr(s):   # .NET BinaryWriter string: 7-bit length + UTF-8 (all lengths here < 128)
    b = s.encode()
    return bytes([len(b)]) + b


def xnb(readers, payload):   # DesktopGL, XNB version 5, uncompressed; root object uses reader 1
    body = bytes([len(readers)]) + b''.join(xstr(r if ',' in r else 'Microsoft.Xna.Framework.Content.' + r) + struct.pack('<i', 0)
                                            for r in readers) + b'\0\1' + payload
    return b'XNBd\x05\0' + struct.pack('<i', 10 + len(body)) + body


for name in TEXTURES:
    w, h, c = SPECIAL.get(name, (1, 1, CLEAR))
    write(name + '.png', png(w, h, c))

# 0.1 s of silence: PCM mono 22050 Hz 16 bit.
pcm = bytes(4410)
effect = (struct.pack('<ihHIIHHH', 18, 1, 1, 22050, 44100, 2, 16, 0) + struct.pack('<i', len(pcm)) + pcm
          + struct.pack('<iii', 0, len(pcm) // 2, 100))
for name in SOUNDS:
    write('Audio/' + name + '.xnb', xnb(['SoundEffectReader'], effect))

song = xstr(SONG_FILE) + b'\2' + struct.pack('<i', SONG_MS)
for name in SONGS:
    write('Audio/' + name + '.xnb', xnb(['SongReader', 'Int32Reader'], song))

# Placeholder videos for the video stand-in (stubs/Video.cs): 3 s, 320x180, no picture.
video = (b'\2' + xstr('video.wmv') + b'\3' + struct.pack('<i', 3000) + b'\3' + struct.pack('<i', 320)
         + b'\3' + struct.pack('<i', 180) + b'\4' + struct.pack('<f', 30) + b'\3' + struct.pack('<i', 0))
for name in ('MMIntroWithMusic', 'MMEndWithMusic'):
    write('Intro/' + name + '.xnb', xnb(['Microsoft.Xna.Framework.Media.BlankVideoReader, Game', 'StringReader',
                                         'Int32Reader', 'SingleReader'], video))
