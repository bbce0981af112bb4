using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MysticMayhem.ObjectDataStorage
{
    /// <summary>
    /// Which instance group, collision list or light an item belongs to.
    /// </summary>
    public enum GroupType
    {
        Normal,
        Moving,
        PowerUps,
        Projectile,
        Background,
        FlipBackground,
        SpecialBackground,
        Interactive,
        Front,
        Map
    }

    public enum LightType
    {
        Sun,
        Hero
    }

    /// <summary>
    /// What a QuadTree needs of an item: where it is.
    /// </summary>
    public interface IQuadStorable
    {
        Rectangle Rect { get; }
        bool HasMoved { get; }
    }

    /// <summary>
    /// One instanced draw group: every item of one model id.
    /// </summary>
    public interface IInstanceManager
    {
        string ModelId { get; }
        void Initialize(string modelId, GroupType type);
        void Update(GameTime gameTime, Rectangle view);
        void DrawInstance(GameTime gameTime, Camera camera);
    }

    /// <summary>
    /// Updates the items shown this frame and writes their instance transforms.
    /// </summary>
    public interface InstanceTransformManager
    {
        void Update(List<IdObject> ShowIDs, GameTime gameTime);
        void SetTransforms(List<IdObject> ShowIDs, GameTime gameTime, ref InstanceDataVertex[] InstanceTransforms);
    }

    public interface SurvivalInstanceTransformManager : InstanceTransformManager
    {
    }
}
