using Microsoft.Xna.Framework;

namespace MysticMayhem.Objects
{
    /// <summary>
    /// A 3D game object as the level, the hero and the instance managers see it; AGameObject
    /// implements it.
    /// </summary>
    public interface IGameObject3D
    {
        string Title { get; }
        ObjectType Type { get; }
        PlatformMoveType PlatformMoveType { get; }
        Vector3 Position { get; }
        Vector3 Rotation { get; }
        Matrix Transform { get; }
        Matrix TransformFlip { get; }
        BoundingBox ModelBounds { get; }
        Rectangle Rect { get; }
        float Health { get; }
        float TempX { get; set; }
        bool MoveState { get; set; }
        bool IsFinallyDead { get; set; }
        bool IsDead { get; }
        bool IsHit { get; }
        bool IsVisible { get; }

        void Update(GameTime gameTime, Camera camera, bool withinPosition);
        void Draw(GameTime gameTime, Camera camera);
    }

    /// <summary>
    /// Moves a tile or item one step.
    /// </summary>
    public interface IActionHandler
    {
        void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime);
    }

    /// <summary>
    /// Moves an enemy one step.
    /// </summary>
    public interface IBadGuyActionHandler
    {
        void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime);
    }
}
