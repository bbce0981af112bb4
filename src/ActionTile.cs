/*
 * Turns a level tile, read from a text line or from the model catalog, into a moving game object.
 * SetActionTile or one of the InitializeData forms fills a fresh data record and then runs
 * Initialize. Initialize finds the tile's mesh-space extents from vertex data and picks a movement
 * handler from PlatformMoveType. On each Update the handler changes data through a ref and raises
 * m_bUpdateMatrices, and SetTransfrom then rebuilds the world matrix and the world bounds. One of
 * the setup calls must run before Update, because only they create data and choose the handler.
 */
namespace MysticMayhem
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using MysticMayhem.Objects;
    using System;
    using System.Linq;

    public class ActionTile : AGameObject
    {
        /// <summary>
        /// Chosen once in Initialize from PlatformMoveType, and null when no case assigns one.
        /// </summary>
        public IActionHandler actionHandler;
        /// <summary>
        /// True only for the "JT" title, whose bounds are set once in Initialize and then left
        /// alone by SetTransfrom.
        /// </summary>
        private bool isJumpTop = false;

        public override void Initialize()
        {
            _rotXMatrixTemp = Matrix.Identity;
            _rotYMatrixTemp = Matrix.Identity;
            _rotZMatrixTemp = Matrix.Identity;
            _transMatrixTemp = Matrix.Identity;

            // Setup runs only when the title has a registered texture entry, so an unknown or
            // empty title leaves the tile with no handler and no bounds.
            if (!string.IsNullOrEmpty(data.Title) && DisplayManager.TextureData.ContainsKey(data.Title))
            {
                this.m_bUpdateMatrices = true;
                this._rect = new Rectangle(1, 1, 1, 1);
                this._modelBounds = new BoundingBox();
                this.moveTime = TimeSpan.Zero;
                // The title must also be a key of DisplayManager.Models, and the Speed read here
                // replaces any speed that SetActionTile parsed from column 12.
                data.Speed = DisplayManager.Models[data.Title].Speed;
                if (DisplayManager.CollisionMeshes.ContainsKey(this.data.Title))
                {
                    try
                    {
                        // When the collision entry has no mesh named "CollisionMesh", the lookup
                        // throws, the error is swallowed, and data.Mesh keeps the value it had.
                        this.data.Mesh = DisplayManager.CollisionMeshes[this.data.Title].Meshes["CollisionMesh"];
                    }
                    catch (Exception)
                    {}
                }
                else
                {
                    this.data.Mesh = DisplayManager.TextureData[this.data.Title].Model.Meshes[0];
                }

                // Starting at the opposite extremes lets the first vertex replace both values, so
                // a mesh with no vertices keeps these extreme values.
                this.data.MinMesh = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);        // Used to calculate model bounds
                this.data.MaxMesh = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                foreach (ModelMeshPart meshPart in this.data.Mesh.MeshParts)
                {           // Loop through each mesh part to get bounds values
                    // Vertex size in bytes, which may be larger than the 12 bytes a position needs
                    // because normals or texture coordinates follow it.
                    int stride = meshPart.VertexBuffer.VertexDeclaration.VertexStride;
                    // NumVertices worth of data is read from the part's VertexOffset, since the
                    // parts of a mesh can share one buffer.
                    int bufferSize = meshPart.NumVertices * stride;
                    float[] vertexData = new float[bufferSize / sizeof(float)];
                    meshPart.VertexBuffer.GetData<float>(meshPart.VertexOffset * stride, vertexData, 0, vertexData.Length, sizeof(float));
                    // The loop steps one whole vertex at a time and reads its first three floats
                    // as the position. For example, with a 32-byte stride and 3 vertices,
                    // bufferSize is 96 and the loop reads floats 0, 8 and 16.
                    for (int i = 0; i < bufferSize / sizeof(float); i += stride / sizeof(float))
                    {
                        Vector3 position = new Vector3(vertexData[i], vertexData[i + 1], vertexData[i + 2]);

                        this.data.MinMesh = Vector3.Min(this.data.MinMesh, position);       // Update min
                        this.data.MaxMesh = Vector3.Max(this.data.MaxMesh, position);       // Update max
                    }
                }
                // Only MinMesh and MaxMesh are needed after this, so the mesh reference is
                // dropped.
                this.data.Mesh = null;      // Dispose of unused mesh

                this.data.CanShoot = true;
                // m_bUpdateMatrices was set above, so this builds the first transform and bounds
                // at once.
                this.SetTransfrom();

                // The types with an empty case, and any value not listed, leave actionHandler
                // unassigned, and such a tile does not move.
                switch (data.PlatformMoveType)
                {
                    case PlatformMoveType.MoveHorizontal:
                        actionHandler = new MoveHorizontalAction();
                        break;

                    case PlatformMoveType.MoveVertical:
                        actionHandler = new MoveVerticalAction();
                        break;

                    case PlatformMoveType.Smash:
                        actionHandler = new SmashAction();
                        break;

                    case PlatformMoveType.RotatePendKill:
                        actionHandler = new RotatePendKillAction();
                        break;

                    // Rotate and RotateKill share one handler.
                    case PlatformMoveType.Rotate:
                    case PlatformMoveType.RotateKill:
                        actionHandler = new RotateKillAction();
                        break;

                    case PlatformMoveType.RotateKillMoveOrbit:
                        actionHandler = new RotateKillMoveOrbitAction();
                        break;

                    case PlatformMoveType.RotateKillMove:
                        actionHandler = new RotateKillMoveAction();
                        break;

                    case PlatformMoveType.RotateKillMoveOrbitLarge:
                        actionHandler = new RotateKillMoveOrbitLargeAction();
                        break;

                    case PlatformMoveType.MoveableLavaBall:
                        actionHandler = new MoveableLavaBallAction();
                        break;

                    case PlatformMoveType.RotateY:
                        actionHandler = new RotateYAction();
                        break;

                    case PlatformMoveType.Fall:
                        actionHandler = new FallAction();
                        break;

                    case PlatformMoveType.Jump:
                        actionHandler = new JumpAction();
                        break;

                    case PlatformMoveType.VerticalShoot:
                        actionHandler = new VerticalShootAction();
                        break;

                    case PlatformMoveType.LeftShoot:
                        actionHandler = new LeftShootAction();
                        break;

                    case PlatformMoveType.RightShoot:
                        actionHandler = new RightShootAction();
                        break;

                    case PlatformMoveType.MoveAngleLeft:
                        break;

                    case PlatformMoveType.MoveAngleRight:
                        break;

                    case PlatformMoveType.HotLava:
                        break;

                    case PlatformMoveType.JumpingLava:
                        break;

                    case PlatformMoveType.ProjectileSlow:
                        break;

                    case PlatformMoveType.ProjectileFast:
                        break;

                    case PlatformMoveType.ProjectileExplode:
                        break;

                    case PlatformMoveType.ProjectileAngle:
                        break;

                    case PlatformMoveType.Type1:
                        break;

                    case PlatformMoveType.Type2:
                        break;

                    case PlatformMoveType.Type3:
                        break;

                    default:
                        break;
                }
             
                if (data.Title == "JT")
                {
                    // Bounds are the mesh extents scaled by 0.01 and moved to the position. For
                    // example, MinMesh (-100,0,-50) at position (10,2,0) gives a minimum of
                    // (9,2,-0.5).
                    _modelBounds.Min = Vector3.Add(Vector3.Multiply(data.MinMesh, 0.01f), data.Position);
                    _modelBounds.Max = Vector3.Add(Vector3.Multiply(data.MaxMesh, 0.01f), data.Position);
                    isJumpTop = true;
                }
                else
                {
                    isJumpTop = false;
                }
            }
        }

        public override void SetState(AniState newState)
        {
            data.CurrentState = newState;
        }

        /// <summary>
        /// Columns 2 to 4 give the start position, column 5 the content path of the model and
        /// column 7 the title. Columns 8 to 12 are optional: movement mode, start, min, max and
        /// speed.
        /// </summary>
        public void SetActionTile(string[] inputData)
        {
            // Any parse or load failure reaches the caller, before Initialize.
            try
            {
                // A fresh record drops all state left from any earlier use of this tile.
                data = new InternalData();
                data.InitializeData();

                _isSurvival = false;
                moveStateYDown = false;
                moveStateYUp = false;

                this.data.InitializeData();
                this.data.IsVisible = true;
                // Numbers are parsed with the game's configured culture, so the decimal separator
                // must match Settings.Culture.
                this.data.Position = this.data.StartPosition = new Vector3(float.Parse(inputData[2], Settings.Culture.NumberFormat), float.Parse(inputData[3], Settings.Culture.NumberFormat), float.Parse(inputData[4], Settings.Culture.NumberFormat));
                this.data.Rotation = Vector3.Zero;
                
                if (!string.IsNullOrEmpty(inputData[7]))
                {
                    this.data.Title = inputData[7];
                    ObjectTextureData texture = new ObjectTextureData();
                    // The model is loaded each time, but only the first model registered under a
                    // title is kept in TextureData.
                    texture.Model = DisplayManager.Content.Load<Model>(inputData[5]);
                    if (!DisplayManager.TextureData.ContainsKey(inputData[7]))
                    {
                        DisplayManager.TextureData.Add(inputData[7], texture);
                    }
                }

                if (inputData.Count() > 8 && !string.IsNullOrEmpty(inputData[8]))
                {
                    // Parsing ignores case, and a name that is not a member of ImageMovement
                    // throws to the caller.
                    this.data.ImageMovementSetting = (ImageMovement)Enum.Parse(typeof(ImageMovement), inputData[8], true);       // set image movement to enum hit in text file
                }

                if (inputData.Count() > 9 && !string.IsNullOrEmpty(inputData[9]))
                {
                    this.data.Start = float.Parse(inputData[9], Settings.Culture.NumberFormat);
                }

                if (inputData.Count() > 10 && !string.IsNullOrEmpty(inputData[10]))
                {
                    this.data.Min = float.Parse(inputData[10], Settings.Culture.NumberFormat);
                }

                if (inputData.Count() > 11 && !string.IsNullOrEmpty(inputData[11]))
                {
                    this.data.Max = float.Parse(inputData[11], Settings.Culture.NumberFormat);
                }

                if (inputData.Count() > 12 && !string.IsNullOrEmpty(inputData[12]))
                {
                    this.data.Speed = float.Parse(inputData[12], Settings.Culture.NumberFormat);
                }
            }
            catch (Exception)
            {
                throw;
            }
            this.data.IsJumping = false;
            this.data.CurrentState = AniState.Idle;
            this.Initialize();
        }

        /// <summary>
        /// The survival form: _isSurvival stays true after this call.
        /// </summary>
        public void InitializeData(Vector3 position, int id, string displayName, bool isFromSurvival)
        {
            // A fresh record drops all state left from any earlier use of this tile.
            data = new InternalData();
            data.InitializeData();

            _isSurvival = true;

            SetValues(position, id, displayName);
        }

        public override void InitializeData(Vector3 position, int id, float scale, string displayName)
        {
            data = new InternalData();
            data.InitializeData();

            _isSurvival = false;

            SetValues(position, id, displayName);
        }

        /// <summary>
        /// Type, Min, Max and PlatformMoveType come from the catalog entry for displayName. They
        /// must be set before Initialize runs, because its switch reads PlatformMoveType to choose
        /// the handler.
        /// </summary>
        protected void SetValues(Vector3 position, int id, string displayName)
        {
            moveStateYDown = false;
            moveStateYUp = false;
            this.data.Position = this.data.StartPosition = position;
            this.data.Rotation = Vector3.Zero;
            this.data.IsVisible = true;
            this.data.ID = id;
            this.data.Title = displayName;
            this.data.Type = DisplayManager.Models[data.Title].Type;
            this.data.Min = DisplayManager.Models[data.Title].Min;
            // TempX starts equal to Max.
            this.data.TempX = this.data.Max = DisplayManager.Models[data.Title].Max;
            this.data.IsJumping = false;
            this.data.PlatformMoveType = DisplayManager.Models[data.Title].PlatformMoveType;
            this.Initialize();
            this.data.CurrentState = AniState.Idle;
        }

        public override void ApplyMovement(GameTime gameTime)
        {
            // The handler changes data through the ref and sets the flag when the transform needs
            // rebuilding. A tile without a handler stays where it is.
            if (actionHandler != null)
                actionHandler.PerformAction(ref data, ref m_bUpdateMatrices, gameTime);
        }

        #region Movement

        /// <summary>
        /// Turns the tile about a pivot at its top centre: the position's X and Z, at the Y of the
        /// current bounds' maximum. For example, at position (0,0,0) with Max.Y 2 and a Z rotation
        /// of 90 degrees, the offset (0,-2,0) becomes (2,0,0), so the centre ends at (2,2,0) and
        /// the tile swings like a pendulum.
        /// </summary>
        public Matrix OrginRotationSet()
        {
            Center = data.Position;
            RotationPoint = new Vector3(data.Position.X, ModelBounds.Max.Y, data.Position.Z);
            AdjustedPoint = Center - RotationPoint;
            Matrix.CreateRotationX(data.Rotation.X, out _tempOriginRotX);
            Matrix.CreateRotationY(data.Rotation.Y, out _tempOriginRotY);
            Matrix.CreateRotationZ(data.Rotation.Z, out _tempOriginRotZ);
            Matrix.Multiply(ref _tempOriginRotX, ref _tempOriginRotY, out RotationMatrix);
            Matrix.Multiply(ref RotationMatrix, ref _tempOriginRotZ, out RotationMatrix);
            AdjustedPoint = Vector3.Transform(AdjustedPoint, RotationMatrix);
            FinalPoint = AdjustedPoint + RotationPoint;
            Matrix.CreateTranslation(ref FinalPoint, out _tempOriginTrans);
            Matrix.Multiply(ref RotationMatrix, ref _tempOriginTrans, out _tempFinal);
            return _tempFinal;
        }

        public void SetTransfrom()
        {
            // Nothing is rebuilt unless Initialize or the handler raised the flag, so a resting
            // tile costs nothing per frame.
            if (this.m_bUpdateMatrices)
            {
                // The choice uses data.Type rather than PlatformMoveType, so the pendulum pivot
                // depends on the catalog object type.
                if (data.Type == ObjectType.RotatePendKill)
                {
                    data.Transform = OrginRotationSet();
                }
                else
                {
                    Matrix.CreateTranslation(ref data.Position, out _transMatrixTemp);
                    Matrix.CreateRotationX(data.Rotation.X, out _rotXMatrixTemp);
                    Matrix.CreateRotationY(data.Rotation.Y, out _rotYMatrixTemp);
                    Matrix.CreateRotationZ(data.Rotation.Z, out _rotZMatrixTemp);
                    // XNA's row-vector order applies the X rotation first, then Y, then Z, and the
                    // translation last. Changing the order of these multiplications changes the
                    // result.
                    Matrix.Multiply(ref _rotXMatrixTemp, ref _rotYMatrixTemp, out data.Transform);
                    Matrix.Multiply(ref data.Transform, ref _rotZMatrixTemp, out data.Transform);
                    Matrix.Multiply(ref data.Transform, ref _transMatrixTemp, out data.Transform);
                }
                
                if (!isJumpTop)
                {
                    // The bounds move with the position but are not rotated with the tile.
                    _modelBounds.Min = Vector3.Add(Vector3.Multiply(data.MinMesh, 0.01f), data.Position);
                    _modelBounds.Max = Vector3.Add(Vector3.Multiply(data.MaxMesh, 0.01f), data.Position);
                }
                // Clearing the flag stops the next frame from rebuilding the matrices unless the
                // handler raises it again.
                this.m_bUpdateMatrices = false;
            }
        }
        #endregion

        /// <summary>
        /// Movement runs before the transform so that the matrix and bounds reflect this frame's
        /// movement.
        /// </summary>
        public override void Update(GameTime gameTime, Camera camera, bool withinPosition)
        {
            ApplyMovement(gameTime);
            SetTransfrom();
        }

        public override void Draw(GameTime gameTime, Camera camera)
        {
        }
    }
}
