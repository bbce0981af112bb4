using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MysticMayhem
{
    /// <summary>
    /// Camera for when we look everywhere around us.
    /// The following method names are similar, though not identical,
    /// to the below reference terms:
    /// ftp://ftp.sgi.com/sgi/sgi_developer/books/3D_Graphics/sgi_html/index.html
    /// </summary>
    public class Camera
    {
        /// <summary>
        /// _u, _v and _n are the camera's right, up and backward axes; _n points from the look-at
        /// point toward the eye.
        /// </summary>
        Vector3 _eye;
        Vector3 _u, _v, _n;
        public Viewport Viewport;
        float _aspect;

        MouseState _originalMouseState;

        Matrix _viewMatrix;
        Matrix _projectionMatrix;

        BoundingFrustum _cameraFrustum;


        /// <summary>
        /// Uses the eye's X and Y as the top-left corner and the viewport size as the extent.
        /// </summary>
        public Rectangle CameraBox
        {
            get { return new Rectangle(Misc.Extension.ToInt(_eye.X), Misc.Extension.ToInt(_eye.Y), Viewport.Bounds.Width, Viewport.Bounds.Height); }
        }

        /// <summary>
        /// Camera class for a first person perspective, i.e. one that
        /// > looks around (changing the "forward" direction, or "look-at" direction)
        /// > moves forward and back (isn't necessarily FPS, because you aren't holding a gun
        /// </summary>
        public void CameraInit()
        {
            // Must run before any set, roll, pitch, yaw or slide, since setView writes into this
            // frustum.
            _cameraFrustum = new BoundingFrustum(Matrix.Identity);
        }

        /// <summary>
        /// Retrieves the eye location of the camera.
        /// </summary>
        /// <returns></returns>
        public Vector3 getEye()
        {
            return _eye;
        }

        /// <summary>
        /// Gets the View Matrix of the camera.
        /// </summary>
        public Matrix ViewMatrix
        {
            get { return _viewMatrix; }
        }

        /// <summary>
        /// Gets the Projection Matrix of the camera.
        /// </summary>
        public Matrix ProjectionMatrix
        {
            get { return _projectionMatrix; }
        }

        public BoundingFrustum Frustum
        {
            get { return _cameraFrustum; }
        }

        public MouseState OriginalMouseState
        {
            get { return _originalMouseState; }
            set { _originalMouseState = value; }
        }

        /// <summary>
        /// Sets the camera's eye position, gaze direction, and up-vector.
        /// </summary>
        /// <param name="Eye">The position to move the camera's eye to.</param>
        /// <param name="look">The position the camera is looking towards.</param>
        /// <param name="up">The up-vector of the camera.</param>
        public void set(Vector3 Eye, Vector3 look, Vector3 up)
        {
            //set eye position
            _eye = Eye;
            //calculate n-vector
            _n = new Vector3(_eye.X - look.X, _eye.Y - look.Y, _eye.Z - look.Z);
            //calculate new u-vector
            _u = Vector3.Cross(up, _n);
            //normalize new n and u vectors
            _n.Normalize();
            _u.Normalize();
            //calculate a new v-vector (no normalization needed)
            _v = Vector3.Cross(_n, _u);
            //set new view
            setView();
        }

        /// <summary>
        /// Sets the camera's eye position, gaze direction, and up-vector.
        /// </summary>
        /// <param name="eyex">The X-position to move the camera's eye to.</param>
        /// <param name="eyey">The Y-position to move the camera's eye to.</param>
        /// <param name="eyez">The Z-position to move the camera's eye to.</param>
        /// <param name="lookx">The X-position the camera is looking towards.</param>
        /// <param name="looky">The Y-position the camera is looking towards.</param>
        /// <param name="lookz">The Z-position the camera is looking towards.</param>
        /// <param name="upx">The X-value of the up-vector of the camera.</param>
        /// <param name="upy">The Y-value of the up-vector of the camera.</param>
        /// <param name="upz">The Z-value of the up-vector of the camera.</param>
        public void set(float eyex, float eyey, float eyez, float lookx, float looky, float lookz, float upx, float upy, float upz)
        {

            Vector3 eye;
            Vector3 look;
            Vector3 up;

            eye = new Vector3(eyex, eyey, eyez);
            look = new Vector3(lookx, looky, lookz);
            up = new Vector3(upx, upy, upz);

            //set eye position
            _eye = eye;
            //calculate n-vector
            _n = new Vector3(_eye.X - look.X, _eye.Y - look.Y, _eye.Z - look.Z);
            //calculate new u-vector
            _u = Vector3.Cross(up, _n);
            //normalize new n and u vectors
            _n.Normalize();
            _u.Normalize();
            //calculate a new v-vector (no normalization needed)
            _v = Vector3.Cross(_n, _u);
            //set new view
            setView();
        }

        /// <summary>
        /// Registers the camera's view transformation and
        /// computes appropriate camera transformation matrix.
        /// </summary>
        public void setView()
        {
            //calculate new eye position vector
            Vector3 vec = new Vector3(_eye.X, _eye.Y, _eye.Z);
            //construct viewMatrix
            Matrix _viewMatrix = new Matrix(
                        _u.X, _v.X, _n.X, 0,
                        _u.Y, _v.Y, _n.Y, 0,
                        _u.Z, _v.Z, _n.Z, 0,
                        Vector3.Dot(-vec, _u), Vector3.Dot(-vec, _v), Vector3.Dot(-vec, _n), 1);

            // The frustum spans what the camera sees: the view, then the projection.
            _cameraFrustum.Matrix = _viewMatrix * _projectionMatrix;

            this._viewMatrix = _viewMatrix;
        }

        /// <summary>
        /// Skews the camera about the z-axis (2-axis, in-and-out-of-screen).
        /// </summary>
        /// <param name="angle">Angle to skew in degrees.</param>
        public void roll(float angle)
        {
            //calculate trigonometric coefficients for matrix transformation
            float cosine = (float)Math.Cos(MathHelper.ToRadians(angle));
            float sine = (float)Math.Sin(MathHelper.ToRadians(angle));
            //rotate u outwards and v inwards about n
            Vector3 t = _u;
            // Uses the saved t so both axes rotate from the same starting values; updating _u
            // first would skew _v.
            _u = cosine * t + sine * _v;
            _v = cosine * _v - sine * t;
            //set new view
            setView();
        }

        /// <summary>
        /// Rotates camera about x-axis (1-axis, left and right).
        /// Prevents look-at flip over (i.e. make a full rotation.
        /// </summary>
        /// <param name="angle">Angle to rotate in degrees.</param>
        public void pitch(float angle)
        {
            //calculate trigonometric coefficients for matrix transformation
            float cosine = (float)Math.Cos(MathHelper.ToRadians(angle));
            float sine = (float)Math.Sin(MathHelper.ToRadians(angle));
            //cache vectors
            Vector3 un = cosine * _n + sine * _v;
            Vector3 uv = cosine * _v - sine * _n;
            //rotate n and v inwards and outwards about u
            _n = un;
            _v = uv;
            //set new view
            setView();
        }

        /// <summary>
        /// Turns camera about y-axis (2-axis, up and down).
        /// </summary>
        /// <param name="angle">Angle to turn in degrees.</param>
        public void yaw(float angle)
        {
            //calculate trigonometric coefficients for matrix transformation
            float cosine = (float)Math.Cos(MathHelper.ToRadians(angle));
            float sine = (float)Math.Sin(MathHelper.ToRadians(angle));
            //apply rotation about v
            Vector3 un = cosine * _n + sine * _u;
            Vector3 uu = cosine * _u - sine * _n;
            _u = uu;
            _n = un;
            //set new view
            setView();
        }

        /// <summary>
        /// Slides the camera along its three axes.
        /// </summary>
        /// <param name="delU">Unit; slides left (-) and right (+) along x-axis</param>
        /// <param name="delV">Unit; slides up (-) and down (+) along y-axis</param>
        /// <param name="delN">Unit; slides forward (-) and backward (+) along z-axis</param>
        public void slide(float delU, float delV, float delN)
        {
            // Moves along the camera's own axes, so a positive delN moves away from the look
            // direction.
            _eye.X += (delU * _u.X + delV * _v.X + delN * _n.X);
            _eye.Y += (delU * _u.Y + delV * _v.Y + delN * _n.Y);
            _eye.Z += (delU * _u.Z + delV * _v.Z + delN * _n.Z);
            //set new view
            setView();
        }

        /// <summary>
        /// Sets camera viewport for perspective calculation:
        /// aspect ratio works with viewport under the hood
        /// </summary>
        /// <param name="viewport"></param>
        public void setViewport(Viewport viewport)
        {
            Viewport = viewport;
            // Height must be nonzero; a 1280x720 viewport gives an aspect of about 1.78.
            _aspect = (float)viewport.Width / (float)viewport.Height;
            // 40-degree vertical field of view, near plane 0.1 and far plane 1000.
            _projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(40), _aspect, 0.1f, 1000f);
        }
    }
}
