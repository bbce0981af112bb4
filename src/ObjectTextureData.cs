/*
 * Holds one object's visual data: texture and model names, a loaded Model, per-animation-state
 * texture lists and integer arrays, its dimensions and a 3D flag.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace MysticMayhem
{
    public class ObjectTextureData
    {
        /// <summary>
        /// AniTextures and TextureInfo are null until this runs. Calling it again swaps in empty
        /// dictionaries and drops the earlier entries.
        /// </summary>
        public void Initialize()
        {
            this.AniTextures = new Dictionary<AniState, List<Texture2D>>();
            this.TextureInfo = new Dictionary<AniState, int[]>();
        }
        public string Texture { get; set; }
        public Dictionary<AniState, List<Texture2D>> AniTextures { get; set; }
        public Model Model { get; set; }
        public string ModelName { get; set; }
        public string TextureName { get; set; }
        public Dictionary<AniState, int[]> TextureInfo { get; set; }
        public Vector2 Dimensions { get; set; }
        public bool Is3D { get; set; }

    }
}
