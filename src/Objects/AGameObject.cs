/*
 * Abstract base for 3D game objects whose state mostly lives in an InternalData held in the data
 * field. Nearly every property reads and writes straight through to data. Subclasses supply
 * initialization, movement, per-frame update, animation state and drawing. Setting Position or
 * Rotation raises m_bUpdateMatrices. Setting MapLocation rebuilds the rectangle that Rect returns.
 */
using System;
using MysticMayhem.Helpers;
using MysticMayhem.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MysticMayhem.Objects
{
    public abstract class AGameObject : IGameObject3D
    {
        public Vector2 m_mapLocation;
        /// <summary>
        /// Backing store for most properties below. Nothing in this class assigns it, so a subclass
        /// or caller must set it, directly or through Data, before those properties are used.
        /// </summary>
        public InternalData data;
        public Vector3 Movement;
        public bool disposed = false;
        /// <summary>
        /// Starts true, so the first check sees the matrices as stale. Only the Position and
        /// Rotation setters set it again here. Changing data.Position directly, or through Data,
        /// skips the flag.
        /// </summary>
        public bool m_bUpdateMatrices = true;
        public bool _queueFlash;

        /// <summary>
        /// Public working matrices for building transforms. Each starts at Helper.Identity, so a
        /// product that uses one before it is filled leaves the other factor unchanged.
        /// </summary>
        public Matrix _transMatrixTemp = Helper.Identity;
        public Matrix _scaleMatrixTemp = Helper.Identity;
        public Matrix _rotXMatrixTemp = Helper.Identity;
        public Matrix _rotYMatrixTemp = Helper.Identity;
        public Matrix _rotZMatrixTemp = Helper.Identity;
        public Matrix _tempOriginRotX = Helper.Identity;
        public Matrix _tempOriginRotY = Helper.Identity;
        public Matrix _tempOriginRotZ = Helper.Identity;
        public Matrix _tempOriginTrans = Helper.Identity;
        public Matrix _tempFinal = Helper.Identity;

        public bool moveStateYDown = false;
        public bool moveStateYUp = false;

        /// <summary>
        /// A zero-length span at construction.
        /// </summary>
        public TimeSpan moveTime = new TimeSpan(0, 0, 0, 0, 0);

        public float lerp;

        public Vector3 Origin = new Vector3();
        public Vector3 Center = new Vector3();
        public Vector3 RotationPoint = new Vector3();
        public Vector3 AdjustedPoint = new Vector3();
        public Matrix RotationMatrix = Helper.Identity;
        public Vector3 FinalPoint = new Vector3();

        public bool _isSurvival;
        /// <summary>
        /// These flip fields start as a default Matrix with every element zero, unlike the
        /// identity-initialised matrices above.
        /// </summary>
        public Matrix _tempFlipScale = new Matrix();
        public Matrix _tempFlipTranslation = new Matrix();
        public Vector3 _flipTemp;
        public Matrix m_flip = new Matrix();

        public Vector3 _minMesh { get; set; }
        public Vector3 _maxMesh { get; set; }
        public ModelMesh _mesh { get; set; }
        public ModelMeshCollection _meshes { get; set; }
        /// <summary>
        /// Returned as is by ModelBounds, and never assigned in this class.
        /// </summary>
        public BoundingBox _modelBounds;
        /// <summary>
        /// Kept in step with MapLocation by its setter. Rect exposes it read-only, but the field
        /// itself is public.
        /// </summary>
        public Rectangle _rect;
       
        #region Abstract Methods

        /// <summary>
        /// Each subclass must implement these six members. InitializeData receives the position,
        /// id, scale and display name to set up.
        /// </summary>
        public abstract void ApplyMovement(GameTime gameTime);
        public abstract void Update(GameTime gameTime, Camera camera, bool withinPosition);
        public abstract void Initialize();
        public abstract void InitializeData(Vector3 position, int id, float scale, string displayName);
        public abstract void SetState(AniState newState);
        public abstract void Draw(GameTime gameTime, Camera camera);


        #endregion
       
        #region Getter and Setters

        public Vector2 MapLocation
        {
            get { return m_mapLocation; }
            // Stores the location, then rebuilds _rect as one 10 by 10 cell with its corner at ten
            // times each ToInt-converted coordinate. For example, if ToInt gives 3 and 5, the
            // rectangle is (30, 50, 10, 10).
            set
            {
                m_mapLocation = value;
                _rect.X = m_mapLocation.X.ToInt() * 10;
                _rect.Y = m_mapLocation.Y.ToInt() * 10;
                _rect.Width = 10;
                _rect.Height = 10;
            }
        }

        /// <summary>
        /// Swaps the whole backing object at once. Every forwarding property, including Position
        /// and Rotation, then reads the new object, and m_bUpdateMatrices is not raised.
        /// </summary>
        public InternalData Data
        {
            get { return data; }
            set { data = value; }
        }

        #region Booleans
        public bool IsFinallyDead
        {
            get { return data.IsFinallyDead; }
            set { data.IsFinallyDead = value; }
        }

        public bool QueueReset
        {
            get { return data.QueueReset; }
            set { data.QueueReset = value; }
        }

        public bool IsJumping
        {
            get { return data.IsJumping; }
            set { data.IsJumping = value; }
        }

        public bool IsComplete
        {
            get { return data.IsComplete; }
            set { data.IsComplete = value; }
        }

        public bool IsHit
        {
            get { return data.IsHit; }
            set { data.IsHit = value; }
        }

        public bool IsLongJumping
        {
            get { return data.IsLongJumping; }
            set { data.IsLongJumping = value; }
        }

        public bool IsDead
        {
            get { return data.IsDead; }
            set { data.IsDead = value; }
        }

        public bool MoveState
        {
            get { return data.MoveState; }
            set { data.MoveState = value; }
        }

        public bool IsFlying
        {
            get { return data.IsFlying; }
            set { data.IsFlying = value; }
        }

        public bool IsOnGround
        {
            get { return data.IsOnGround; }
            set { data.IsOnGround = value; }
        }

        public bool IsVisible
        {
            get { return data.IsVisible; }
            set { data.IsVisible = value; }
        }

        public bool IsQueueSpecialMove
        {
            get { return data.IsQueueSpecialMove; }
            set { data.IsQueueSpecialMove = value; }
        }

        public bool IsShooting
        {
            get { return data.IsShooting; }
            set { data.IsShooting = value; }
        }

        public bool IsOnLadder
        {
            get { return data.IsOnLadder; }
            set { data.IsOnLadder = value; }
        }
        #endregion


        public string WarningOutput
        {
            get { return data.WarningOutput; }
            set { data.WarningOutput = value; }
        }

        public float Health
        {
            get { return data.Health; }
            set { data.Health = value; }
        }

        public float TempX
        {
            get { return data.TempX; }
            set { data.TempX = value; }
        }

        public float TempY
        {
            get { return data.TempY; }
            set { data.TempY = value; }
        }

        public float Speed
        {
            get { return data.Speed; }
            set { data.Speed = value; }
        }

        public string Title
        {
            get { return data.Title; }
            set { data.Title = value; }
        }

        public int ID
        {
            get { return data.ID; }
            set { data.ID = value; }
        }

        public Vector3 Position
        {
            get { return data.Position; }
            // Sets the flag after storing the value, so the matrices are flagged as stale whenever
            // the position changes through this property.
            set
            {
                data.Position = value;
                m_bUpdateMatrices = true;
            }
        }

        public Vector3 Rotation
        {
            get { return data.Rotation; }
            // Marks the matrices stale in the same way as Position.
            set
            {
                data.Rotation = value;
                m_bUpdateMatrices = true;
            }
        }

        public Vector3 Velocity
        {
            get { return data.Velocity; }
            set { data.Velocity = value; }
        }

        /// <summary>
        /// Stored on this object, not in data, so swapping data keeps the queued flash.
        /// </summary>
        public bool QueueFlash { get { return _queueFlash; } set { _queueFlash = value; } }

        public TimeSpan JumpTime
        {
            get { return data.JumpTime; }
            set { data.JumpTime = value; }
        }

        /// <summary>
        /// Forwards to data.Transform. It is separate from TransformFlip, which is kept in m_flip
        /// on this object.
        /// </summary>
        public Matrix Transform
        {
            get { return data.Transform; }
            set { data.Transform = value; }

        }

        /// <summary>
        /// Reads and writes m_flip, which starts as a zero matrix until something assigns it.
        /// </summary>
        public Matrix TransformFlip
        {
            get { return m_flip; }
            set { m_flip = value; }
        }

        public ObjectType Type
        {
            get { return data.Type; }
            set { data.Type = value; }
        }

        /// <summary>
        /// Exposes _modelBounds, which must be filled elsewhere before it has meaningful extents.
        /// </summary>
        public BoundingBox ModelBounds { get { return _modelBounds; } }

        /// <summary>
        /// Has no setter. The only way to change it here is through MapLocation or by writing _rect
        /// directly.
        /// </summary>
        public Rectangle Rect
        {
            get { return _rect; }
        }

        #endregion
        /// <summary>
        /// Forwards to data like the flags above. It sits outside the getter and setter region but
        /// works in the same way.
        /// </summary>
        public PlatformMoveType PlatformMoveType
        {
            get { return data.PlatformMoveType; }
            set { data.PlatformMoveType = value; }
        }

    }
}
