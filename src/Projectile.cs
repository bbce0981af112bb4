/*
 * Holds one projectile's position, rotation, timing and collision shapes, and moves it along a
 * single axis. A ProjectileInit overload sets identity, shooter and path, then calls Initialize,
 * which measures the model's mesh extents from its vertex buffer and builds the first transform.
 * Each Update lerps the position from StartPosition toward TempX by elapsed time, then calls
 * SetTransform. SetTransform rebuilds the world matrix, the bounding box and the grid rectangle,
 * but only when Position or Rotation has been set since the last rebuild. After one second of
 * travel the projectile marks itself IsFinallyDead.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using MysticMayhem.ObjectDataStorage;
using MysticMayhem.Misc;
using System.Linq;
#endregion

namespace MysticMayhem
{
    public class Projectile
    {
        private string _warningOutput;
        private Vector3 _previousPosition;
        private ObjectType _type;
        public float Min;
        /// <summary>
        /// Stored as a float although it is set from an int id; ProjectileManager.CheckCollisions
        /// compares it with the target's id.
        /// </summary>
        public float ShooterID;
        public float _speed;
        /// <summary>
        /// Holds the end coordinate of the path: an X value after ProjectileInit, a Y value after
        /// ProjectileInitY.
        /// </summary>
        public float TempX;
        private float _tempY;
        private float _tempRot;
        private float _tempScale;
        private float _scale;
        private bool _moveState;
        private bool _isAnimated;
        private bool _isDead;
        /// <summary>
        /// Once set, ProjectileManager stops updating this projectile and gives it a zero-scale
        /// instance matrix.
        /// </summary>
        private bool _isFinallyDead;
        private bool _isOnLadder;
        private bool _isFlying;
        private bool _queueReset;
        private bool _isResetLevel;
        private bool _isQueueSpecialMove;
        private bool _isLongJumping;
        private bool _isComplete;
        private ImageMovement _imageMovementSetting;
        public Vector3 StartPosition;
        private PlatformMoveType _platformMoveType;
        private Matrix[] boneTransforms;
        private Matrix _transform;
        #region Dispose
        bool disposed;

        public void QueueDead()
        {

        }
        #endregion

        #region Member Variables
        private bool m_isVisible;
        private bool m_isExploding;
        private int _ID;
        private bool m_isOnGround;
        private bool _isCollidingHighlight;
        private AniState _currentState;
        private int _frameNumber;
        private int _maxFrameCount;
        private string _title;
        private float _health;
        private bool _isJumping;
        private float _jumpTime;
        private bool _drawBounds;


        /// <summary>
        /// Dirty flag, set by the Position and Rotation setters and by Initialize. SetTransform
        /// clears it once the matrices, bounds and Rect are rebuilt.
        /// </summary>
        bool m_bUpdateMatrices;
        Vector3 m_position;
        Vector3 m_rotation;
        Vector3 m_movement;
        Vector3 m_velocity;

        public string WarningOutput { get { return _warningOutput; } set { _warningOutput = value; } }
        public ObjectType Type { get { return _type; } set { _type = value; } }
        public Vector2 MapLocation { get; set; }
        public float TempY { get { return _tempY; } set { _tempY = value; } }
        public float TempRot { get { return _tempRot; } set { _tempRot = value; } }
        public float TempScale { get { return _tempScale; } set { _tempScale = value; } }
        public float Scale { get { return _scale; } set { _scale = value; } }
        public bool MoveState { get { return _moveState; } set { _moveState = value; } }
        public bool IsAnimated { get { return _isAnimated; } set { _isAnimated = value; } }
        public bool IsDead { get { return _isDead; } set { _isDead = value; } }
        public bool IsFinallyDead { get { return _isFinallyDead; } set { _isFinallyDead = value; } }
        public void SetIsFinallyDead(bool value)
        {
            _isFinallyDead = value;
        }

        public bool IsOnLadder { get { return _isOnLadder; } set { _isOnLadder = value; } }
        public bool IsFlying { get { return _isFlying; } set { _isFlying = value; } }
        public bool QueueReset { get { return _queueReset; } set { _queueReset = value; } }
        public bool IsResetLevel { get { return _isResetLevel; } set { _isResetLevel = value; } }
        public bool IsQueueSpecialMove { get { return _isQueueSpecialMove; } set { _isQueueSpecialMove = value; } }
        public bool IsLongJumping { get { return _isLongJumping; } set { _isLongJumping = value; } }
        public bool IsComplete { get { return _isComplete; } set { _isComplete = value; } }
        public ImageMovement ImageMovementSetting { get { return _imageMovementSetting; } set { _imageMovementSetting = value; } }
        public PlatformMoveType PlatformMoveType { get { return _platformMoveType; } set { _platformMoveType = value; } }
        public Matrix Transform { get { return _transform; } set { _transform = value; } }






        public bool IsVisible
        {
            get { return m_isVisible; }
            set { m_isVisible = value; }
        }

        public bool IsExploding
        {
            get { return m_isExploding; }
            set { m_isExploding = value; }
        }

        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        public bool IsOnGround
        {
            get { return m_isOnGround; }
            set { m_isOnGround = value; }
        }



        public bool IsCollidingHighlight
        {
            get { return _isCollidingHighlight; }
            set { _isCollidingHighlight = value; }
        }



        public Vector3 PreviousPosition
        {
            get { return _previousPosition; }
            set { _previousPosition = value; }
        }




        public AniState CurrentState
        {
            get { return _currentState; }
            set { _currentState = value; }
        }


        public int FrameCount
        {
            get { return _frameNumber; }
            set { _frameNumber = value; }
        }

        public int MaxFrames
        {
            get { return _maxFrameCount; }
            set { _maxFrameCount = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public float Health
        {
            get { return _health; }
            set { _health = value; }
        }

        public bool IsJumping
        {
            get { return _isJumping; }
            set { _isJumping = value; }
        }

        public float JumpTime
        {
            get { return _jumpTime; }
            set { _jumpTime = value; }
        }


        public bool drawBounds
        {
            get { return _drawBounds; }
            set { _drawBounds = value; }
        }

        #endregion


        /// <summary>
        /// Mesh extents in model units, filled by Initialize; SetTransform scales them by 0.01 to
        /// build ModelBounds.
        /// </summary>
        Vector3 _minMesh { get; set; }
        Vector3 _maxMesh { get; set; }
        ModelMesh _mesh { get; set; }
        ModelMeshCollection _meshes { get; set; }

        public Vector3 Position
        {
            get
            {
                return m_position;
            }
            // Marks the matrices dirty so the next SetTransform picks up the move; writing
            // m_position directly would not.
            set
            {
                m_position = value;
                m_bUpdateMatrices = true;
            }
        }
        public Vector3 Rotation
        {
            get
            {
                return m_rotation;
            }
            set
            {
                m_rotation = value;
                m_bUpdateMatrices = true;
            }
        }
        public Vector3 Movement
        {
            get
            {
                return m_movement;
            }
            // Unlike Position and Rotation, the Movement and Velocity setters do not mark the
            // matrices dirty.
            set
            {
                m_movement = value;
            }
        }
        public Vector3 Velocity
        {
            get
            {
                return m_velocity;
            }
            set
            {
                m_velocity = value;
            }
        }


        #region Initialize

        /// <summary>
        /// Resets timer so a reused projectile starts its path over. With an empty Title, _minMesh
        /// and _maxMesh keep their earlier values (zero on a new instance), so ModelBounds shrinks
        /// to a point at Position.
        /// </summary>
        public void Initialize()
        {
            _rotXMatrixTemp = Matrix.Identity;
            _rotYMatrixTemp = Matrix.Identity;
            _rotZMatrixTemp = Matrix.Identity;
            _transMatrixTemp = Matrix.Identity;
            m_bUpdateMatrices = true;
            _rect = new Rectangle(1, 1, 1, 1);
            _modelBounds = new BoundingBox();
            disposed = false;
            timer = TimeSpan.Zero;

            if (!String.IsNullOrEmpty(_title))
            {
                // A collision model, when one is present, must contain a mesh named CollisionMesh;
                // otherwise the first mesh of the display model is measured.
                if (DisplayManager.CollisionMeshes.ContainsKey(_title))
                {
                    _mesh = DisplayManager.CollisionMeshes[_title].Meshes["CollisionMesh"];
                }
                else
                {
                    _mesh = DisplayManager.TextureData[_title].Model.Meshes[0];
                }

                // Min starts at MaxValue and max at MinValue, so the first vertex sets both.
                _minMesh = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                _maxMesh = new Vector3(float.MinValue, float.MinValue, float.MinValue);

                foreach (ModelMeshPart part in _mesh.MeshParts)
                {
                    // Reads the vertex range as raw floats and takes the first three floats of
                    // each vertex as its position. With a 32-byte stride each vertex is 8 floats,
                    // so i steps 0, 8, 16 and reads x, y, z at i, i+1 and i+2.
                    int stride = part.VertexBuffer.VertexDeclaration.VertexStride;
                    int vertexDataSize = part.NumVertices * stride;
                    float[] vertexData = new float[vertexDataSize / sizeof(float)];
                    part.VertexBuffer.GetData<float>(part.VertexOffset * stride, vertexData, 0, vertexData.Length, sizeof(float));

                    for (int i = 0; i < vertexDataSize / sizeof(float); i += stride / sizeof(float))
                    {
                        Vector3 v = new Vector3(vertexData[i], vertexData[i + 1], vertexData[i + 2]);
                        _minMesh = Vector3.Min(_minMesh, v);
                        _maxMesh = Vector3.Max(_maxMesh, v);
                    }
                }
                // Only the extents are kept; the mesh reference is dropped.
                _mesh = null;
            }
            #endregion

            // m_bUpdateMatrices was set above, so this always builds the first transform, bounds
            // and Rect.
            SetTransform();




        }

        /// <summary>
        /// Only records the state; ProjectileManager treats Hit as already struck.
        /// </summary>
        public void SetState(AniState newState)
        {
            _currentState = newState;
        }

        Matrix _transMatrixTemp;
        Matrix _rotXMatrixTemp;
        Matrix _rotYMatrixTemp;
        Matrix _rotZMatrixTemp;
        bool isYmove = false;
        /// <summary>
        /// The tempX argument is not used. The end X is start X + 12 * speed, so X = 5 with speed
        /// 0.5 ends at 11. ShooterID keeps the shooter id so CheckCollisions can skip it.
        /// </summary>
        public void ProjectileInit(Vector3 position, int id, string displayName, int fromId, float tempX, float tempY, float speed, Vector3 rotation)
        {
            isYmove = false;
            TempX = 0;
            _speed = 10;
            Position = position;
            this.StartPosition = position;

            m_rotation = new Vector3(0, 0, 0);
            m_isVisible = true;
            _ID = id;
            this.ShooterID = fromId;
            _title = displayName;
            _type = DisplayManager.Models[this.Title].Type;
            _isJumping = false;
            this._currentState = AniState.Idle;
            this._tempY = tempY;
            this._speed = speed;
            TempX = this.Position.X + (12 * this._speed);
            m_rotation = rotation;

            this.Initialize();
        }

        /// <summary>
        /// Same as the X overload but moves along Y. TempX gets start Y + 12 * speed, so Y = 2 with
        /// speed -0.5 ends at -4, and ApplyMovement lerps Y instead of X.
        /// </summary>
        public void ProjectileInitY(Vector3 position, int id, string displayName, int fromId, float tempX, float tempY, float speed, Vector3 rotation)
        {
            isYmove = true;
            TempX = 0;
            _speed = 10;
            Position = position;
            this.StartPosition = position;

            m_rotation = new Vector3(0, 0, 0);
            m_isVisible = true;
            _ID = id;
            this.ShooterID = fromId;
            _title = displayName;
            _type = DisplayManager.Models[this.Title].Type;
            _isJumping = false;
            this._currentState = AniState.Idle;
            this._tempY = tempY;
            this._speed = speed;
            TempX = this.Position.Y + (12 * this._speed);
            m_rotation = rotation;

            this.Initialize();
        }

        /// <summary>
        /// Sets identity, shooter and position only. isYmove, TempX and _speed keep whatever they
        /// held, and ApplyMovement uses them as they are.
        /// </summary>
        public void ProjectileInit(Vector3 position, int id, string displayName, int fromId)
        {
            Position = position;
            this.StartPosition = position;
            m_rotation = new Vector3(0, 0, 0);
            m_isVisible = true;
            _ID = id;
            this.ShooterID = fromId;
            _title = displayName;
            _type = DisplayManager.Models[_title].Type;
            _isJumping = false;
            this._currentState = AniState.Idle;

            this.Initialize();
        }



        BoundingBox _modelBounds;
        /// <summary>
        /// World-space box around the projectile, rebuilt by SetTransform; it does not turn with
        /// the model's rotation.
        /// </summary>
        public BoundingBox ModelBounds
        {
            get { return this._modelBounds; }
        }

        Rectangle _rect;
        /// <summary>
        /// A 10 by 10 cell in the grid that ProjectileManager uses for collision-tree queries;
        /// SetTransform rebuilds it.
        /// </summary>
        public Rectangle Rect
        {
            get { return this._rect; }
        }
        TimeSpan timer;

        /// <summary>
        /// percent reaches 1 at 0.3 s, which puts the projectile at TempX. MathHelper.Lerp does not
        /// clamp, so the projectile keeps moving past TempX at the same rate until the one-second
        /// check ends it. With start X 5 and TempX 11, 0.15 s gives X 8 and 0.6 s gives X 17.
        /// </summary>
        public void ApplyMovement(GameTime gameTime)
        {
            timer = (timer + gameTime.ElapsedGameTime);

            float percent = (float)timer.Ticks / (float)TimeSpan.FromSeconds(.3f).Ticks;
                // This check runs before the move, so the position is left unchanged on the frame
                // that reaches one second.
                if (timer >= TimeSpan.FromSeconds(1))
                {
                    SetIsFinallyDead(true);
                    return;
                }

            if (!isYmove)
                Position = new Vector3(MathHelper.Lerp(StartPosition.X, TempX, percent), Position.Y, Position.Z);
            else
                Position = new Vector3(Position.X, MathHelper.Lerp(StartPosition.Y, TempX, percent), Position.Z);
        }

        private void SetTransform()
        {
            // Does nothing unless Position or Rotation changed since the last rebuild.
            if (m_bUpdateMatrices)
            {
                // Order of transform multiplication: S * R * T

                // Calculate transform matrix from position, rotation
                Matrix.CreateTranslation(ref m_position, out _transMatrixTemp); // Translation/position matrix
                Matrix.CreateRotationX(m_rotation.X, out _rotXMatrixTemp); // Rotation matrix about x-axis
                Matrix.CreateRotationY(m_rotation.Y, out _rotYMatrixTemp); // Rotation matrix about y-axis
                Matrix.CreateRotationZ(m_rotation.Z, out _rotZMatrixTemp); // Rotation matrix about z-axis

                // Rotations combine as X, then Y, then Z, then translation; with XNA's row
                // vectors, the X rotation acts on a vertex first.
                Matrix.Multiply(ref _rotXMatrixTemp, ref _rotYMatrixTemp, out _transform); // Create rotation matrix
                Matrix.Multiply(ref _transform, ref _rotZMatrixTemp, out _transform);
                Matrix.Multiply(ref _transform, ref _transMatrixTemp, out _transform); // Add translation to rotation matrix

                // Mesh extents are scaled by 0.01 and shifted by Position only, so rotation does
                // not affect the box.
                _modelBounds.Min = Vector3.Add(Vector3.Multiply(_minMesh, 0.01f), Position);
                _modelBounds.Max = Vector3.Add(Vector3.Multiply(_maxMesh, 0.01f), Position);

                // Maps world position onto the grid in steps of 10. For X, 4.2 * 2.3809524 is 10,
                // giving Rect.X 100. Y is measured down from world Y 2 and negated, so Position.Y
                // 2 gives Rect.Y 0 and higher positions give negative values.
                _rect.X = ((Position.X) * 2.3809524f).ToInt() * 10;
                _rect.Y = ((-(Position.Y - 2)) * 2.3809f).ToInt() * 10;

                _rect.Width = 10;
                _rect.Height = 10;

                m_bUpdateMatrices = false;
            }
        }


        /// <summary>
        /// Movement comes first so the rebuilt transform and Rect reflect this frame's position.
        /// </summary>
        public void Update(GameTime gameTime, Camera camera, bool withinPosition)
        {
            ApplyMovement(gameTime);

            SetTransform();
        }


        /// <summary>
        /// Has no body; ProjectileManager.SetTransforms passes Transform on for instanced drawing
        /// instead.
        /// </summary>
        public void Draw(GameTime gameTime, Camera camera)
        {
        }

    }
}
