/*
 * Holds the mutable per-object state that game objects share through public fields: position and
 * movement vectors, animation frame counters, status flags, timers, and the quads and source
 * rectangles used to draw. Callers read and write the fields directly, and the setter methods each
 * assign a single field. InitializeData puts a subset of the fields back to defaults. It is called
 * on a fresh instance before the caller fills in position, id and title, as PlatformTile does.
 * Fields it does not touch, such as ID, Title, Type, IsVisible and Transform, keep whatever they
 * held before.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MysticMayhem
{
    public class InternalData
    {
        #region Properties

        /// <summary>
        /// Built by PlatformTile.SetTransform as a translation from Position; InitializeData does
        /// not reset it.
        /// </summary>
        public Matrix Transform;
        public ObjectType Type;
        public Vector3 Position;
        /// <summary>
        /// MinMesh and MaxMesh hold the smallest and largest vertex coordinates of the collision
        /// mesh in model units, filled by PlatformTile.Initialize before it scales them by 0.01.
        /// </summary>
        public Vector3 MinMesh;
        public Vector3 MaxMesh;
        public Vector3 Velocity;
        public Vector3 Rotation;
        public Vector3 StartPosition;
        public Vector3 OrigPosition;
        public Vector3 PreviousPosition;
        public AniState CurrentState;
        public AniState SettingState;
        public int ID;
        public int FrameCount;
        public int FrameNumber;
        public int MaxFrames;
        public int MaxFrameCount;
        public int MaxFrameCountBackground;
        public int DisplayPositionY;
        public int DisplayPositionOverride;
        public int HitDisplayCounter;
        public int FrameElapsedBackground;
        public int FrameNumberBackground;
        public int WaitState;
        public int MaxWaitState;
        public float Health;
        public float TempX;
        public float TempY;
        public float DimensionsX;
        public float DimensionsY;
        public float TempPos;
        public float Scale;
        public float Speed;
        public float Start;
        public float Min;
        public float Max;
        public float ActualX;
        public float ActualY;
        public float HalfActualX;
        public float HalfActualY;
        public TimeSpan JumpTime;
        public float PreviousBottom;
        public bool WasJumping;
        public bool IsJumping;
        public bool IsHit;
        public bool IsLongJumping;
        public bool IsOnLadder;
        public bool IsFlying;
        public bool IsVisible;
        public bool IsComplete;
        public bool IsOnGround;
        public bool IsCollidingHighlight;
        public bool IsExploding;
        public bool IsDead;
        public bool IsFinallyDead;
        public bool MoveState;
        public bool MoveXState;
        public bool MoveYState;
        public bool QueueReset;
        public bool CanShoot;
        public bool IsShooting;
        public bool IsQueueSpecialMove;
        public string Title;
        public string WarningOutput;
        public ImageMovement ImageMovementSetting;
        public PlatformMoveType PlatformMoveType;
        public Microsoft.Xna.Framework.Graphics.ModelMesh Mesh;
        public Quad Quad;
        public Quad QuadHighlight;
        public Quad QuadHand;
        public Microsoft.Xna.Framework.Graphics.SpriteEffects SetFacingLocation;
        public float ActualXBackground;
        public float ActualYBackground;
        public Rectangle Source;
        public Rectangle SourceRectangle;
        public Rectangle SourceRectangleHand;
        public Rectangle SourceRectangleHighlight;
        public Quad QuadSpawn { get; set; }
        public TimeSpan Timer;
        public TimeSpan DeadCounter;
        public TimeSpan DeadTimer;
        public TimeSpan HitCounter;
        public TimeSpan HitTimer;
        public TimeSpan ShootTimer;
        public TimeSpan ShootCounter;

        #endregion

        #region Public Methods

        public void SetPositionX(float x)
        {
            // This works only because Position is a field: assigning one component of a Vector3
            // returned by a property would not compile, so Position must stay a field for these
            // setters.
            this.Position.X = x;
        }

        public void SetPositionY(float y)
        {
            this.Position.Y = y;
        }

        public void Setposition(Vector3 position)
        {
            this.Position = position;
        }

        public void SetIsOnLadder(bool value)
        {
            this.IsOnLadder = value;
        }

        public void SetIsComplete(bool value)
        {
            this.IsComplete = value;
        }

        public void SetQueueReset(bool value)
        {
            this.QueueReset = value;
        }

        public void InitializeData()
        {
            // Each timer is paired with a counter that is cleared to zero: 5.5 seconds for
            // DeadTimer, 0.5 seconds for HitTimer and 1.5 seconds for ShootTimer.
            this.DeadTimer = TimeSpan.FromMilliseconds(5500);
            this.HitTimer = TimeSpan.FromMilliseconds(500);
            this.DeadCounter = TimeSpan.Zero;
            this.HitCounter = TimeSpan.Zero;
            this.ShootTimer = TimeSpan.FromMilliseconds(1500);
            this.ShootCounter = TimeSpan.Zero;

            this.Min = 0;
            this.Max = 255;
            this.Speed = 0;
            this.Start = 0;
            this.TempX = 0;
            this.TempY = 0;
            this.Scale = 1;
            this.WaitState = 0;
            this.MaxWaitState = 25;
            // Clears the life-cycle flags so a reused instance starts out neither hit, dead,
            // complete nor queued for a reset or special move; IsVisible, IsExploding, IsShooting
            // and CanShoot are left as they were.
            this.MoveState = false;
            this.IsDead = false;
            this.IsFinallyDead = false;
            this.IsHit = false;
            this.IsOnLadder = false;
            this.IsFlying = false;
            this.QueueReset = false;
            this.IsQueueSpecialMove = false;
            this.IsComplete = false;
            this.StartPosition = Vector3.Zero;
            this.IsOnGround = false;
            this.PreviousPosition = Vector3.Zero;
            this.FrameNumberBackground = 0;
            this.FrameNumber = 0;
            this.MaxFrameCountBackground = 10;
            this.MaxFrameCount = 10;
            this.Health = 100;
            this.IsJumping = false;
            this.IsLongJumping = false;
            this.JumpTime = TimeSpan.Zero;
            // Position is zeroed here, so callers must assign it after InitializeData, not before,
            // as PlatformTile.InitializeData does.
            this.Position = Vector3.Zero;
            this.Rotation = Vector3.Zero;
            this.Velocity = Vector3.Zero;
        }
        #endregion
    }
}
