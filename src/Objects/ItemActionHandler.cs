/*
 * Per-frame behaviours for level objects and enemies. Each handler's PerformAction gets the
 * object's InternalData by reference, moves or turns it, and sets performMove to tell the caller
 * whether a move was applied. The oscillating handlers keep their phase in data.TempX, data.TempY
 * and data.MoveState and rebuild position from StartPosition, so offsets never drift; some also
 * keep timers or flags in their own fields, which persist between calls on the same handler
 * instance. The shooting handlers add a Projectile to DisplayManager.ProjectileItems, play a
 * sound, then wait out data.ShootTimer. The two bad-guy handlers step X from the current position
 * and switch to a sinking spin once the state is Dead.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MysticMayhem;
using MysticMayhem.ObjectDataStorage;
using MysticMayhem.Objects;
using MysticMayhem.Misc;

namespace MysticMayhem.Objects
{
    /// <summary>
    /// Slides the object left and right around its start X: TempX moves 0.005 per call, and
    /// MoveState reverses once it passes ±0.3, so the offset overshoots the bound by at most one
    /// step before turning back.
    /// </summary>
    public class MoveHorizontalAction : IActionHandler
    {
        /// <summary>
        /// Last TempX applied; performMove is true only when TempX differs from it.
        /// </summary>
        public float prevValue = 0;

        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
            if (data.MoveState)
            {
                data.TempX += .005f;
            }
            else
            {
                data.TempX -= .005f;
            }

            if (data.TempX > .3f || data.TempX < -.3f)
            {
                data.MoveState = !data.MoveState;
            }

            performMove = false;

            if (data.TempX != prevValue)
            {
                prevValue = data.TempX;
                // Only X is rebuilt from StartPosition; Y and Z keep whatever other code set.
                data.Position = new Vector3(data.StartPosition.X + data.TempX, data.Position.Y, data.Position.Z);
                performMove = true;
            }


        }

    }
    /// <summary>
    /// Vertical twin of MoveHorizontalAction: the same 0.005 step and ±0.3 turn, applied to
    /// StartPosition.Y.
    /// </summary>
    public class MoveVerticalAction : IActionHandler
    {
        public float prevValue = 0;

        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
            if (data.MoveState)
            {
                data.TempY += .005f;
            }
            else
            {
                data.TempY -= .005f;
            }

            if (data.TempY > .3f || data.TempY < -.3f)
            {
                data.MoveState = !data.MoveState;
            }

            performMove = false;

            if (data.TempY != prevValue)
            {
                prevValue = data.TempY;
                data.Position = new Vector3(data.Position.X, data.StartPosition.Y + data.TempY, data.Position.Z);
                performMove = true;
            }


        }

    }
    /// <summary>
    /// Rises 0.005 per call and drops 0.015, three times faster, between -0.5 and 0.4; crossing a
    /// bound clamps TempY to it and reverses MoveState. A full 0.9 climb takes 180 calls and the
    /// fall takes 60.
    /// </summary>
    public class SmashAction : IActionHandler
    {
        public float prevValue = 0;

        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
            if (data.MoveState)
            {
                data.TempY += .005f;
            }
            else
            {
                data.TempY -= .015f;
            }

            if (data.TempY > .4f)
            {
                data.MoveState = !data.MoveState;
                data.TempY = .4f;
            }

            if (data.TempY < -.5f)
            {
                data.MoveState = !data.MoveState;
                data.TempY = -.5f;
            }

            performMove = false;

            if (data.TempY != prevValue)
            {
                prevValue = data.TempY;
                data.Position = new Vector3(data.Position.X, data.StartPosition.Y + data.TempY, data.Position.Z);
                performMove = true;
            }


        }

    }
    /// <summary>
    /// Swings Rotation.X like a pendulum between 100° and -99°, one sweep per second, with
    /// MoveState reversing the direction after each sweep.
    /// </summary>
    public class RotatePendKillAction : IActionHandler
    {
        public float lerp = 0;
        /// <summary>
        /// Accumulates ElapsedGameTime across calls and is reset at the end of each sweep.
        /// </summary>
        public TimeSpan moveTime;

        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
            moveTime += gameTime.ElapsedGameTime;

            // lerp is the fraction of the current second elapsed: at 0.5 s it is 0.5, so with
            // MoveState set the angle is halfway, about 0.5°.
            lerp = ((float)moveTime.Ticks) / ((float)TimeSpan.FromSeconds(1f).Ticks);

            // At the end of a sweep the timer resets and the direction flips, and this call
            // returns without touching Rotation or performMove.
            if (moveTime > TimeSpan.FromSeconds(1))
            {
                moveTime = TimeSpan.Zero;
                data.MoveState = !data.MoveState;
                return;
            }

            if (data.MoveState)
                data.Rotation = new Vector3(MathHelper.Lerp(MathHelper.ToRadians(100f), MathHelper.ToRadians(-99f), lerp), 0, 0);
            else
                data.Rotation = new Vector3(MathHelper.Lerp(MathHelper.ToRadians(-99f), MathHelper.ToRadians(100f), lerp), 0, 0);

            performMove = true;
        }

    }

    /// <summary>
    /// One full Z turn every half second: lerp is elapsed time divided by 0.5 s, so 0.25 s gives
    /// 180°. Once 0.5 s is reached, the timer and angle go back to 0 and the turn starts over.
    /// </summary>
    public class RotateKillAction : IActionHandler
    {
        public float lerp = 0;
        public TimeSpan moveTime;

        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
            moveTime += gameTime.ElapsedGameTime;

            lerp = ((float)moveTime.Ticks) / ((float)TimeSpan.FromSeconds(0.5f).Ticks);

            if (moveTime < TimeSpan.FromSeconds(0.5f))
            {
                data.Rotation = new Vector3(0, 0, MathHelper.Lerp(MathHelper.ToRadians(0f), MathHelper.ToRadians(360f), lerp));
            }
            else
            {
                moveTime = TimeSpan.Zero;
                data.Rotation = new Vector3(0f, 0f, MathHelper.ToRadians(0f)); 
            }

            performMove = true;

        }

    }

    /// <summary>
    /// Spins on Z by data.Speed per call, resetting once Rotation.Z reaches 360, while tracing a
    /// rectangular loop. TempX sweeps 0.02 per call between -0.9 and 0.9, 90 calls a sweep, and the
    /// sweep pauses while a vertical leg runs.
    /// </summary>
    public class RotateKillMoveOrbitAction : IActionHandler
    {
        /// <summary>
        /// Set at the ends of a horizontal sweep and cleared when the vertical leg ends;
        /// moveStateYDown makes TempY grow and moveStateYUp makes it shrink.
        /// </summary>
        public bool moveStateYUp = false;
        public bool moveStateYDown = false;

        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
                if (data.Rotation.Z < 360f)
                {
                    data.Rotation = new Vector3(0, 0, data.Rotation.Z + data.Speed);
                }
                else
                {
                    data.Rotation = Vector3.Zero;             
                }

                if (!moveStateYUp && !moveStateYDown)
                {
                    if (data.MoveState)
                    {
                        data.TempX += .02f;
                    }
                    else
                    {
                        data.TempX -= .02f;
                    }

                    // At the right end, the vertical leg raises TempY back toward 0; if TempY is
                    // already 0, that leg ends on its first step.
                    if (data.TempX >= .9f)
                    {
                        data.MoveState = !data.MoveState;
                        moveStateYDown = true;
                        moveStateYUp = false;
                        data.TempX = .9f;
                    }

                    // At the left end, the vertical leg lowers TempY by 0.02 per call down to
                    // -0.8, which takes 40 calls.
                    if (data.TempX <= -.9f)
                    {
                        data.MoveState = !data.MoveState;
                        moveStateYUp = true;
                        moveStateYDown = false;
                        data.TempX = -.9f;
                    }

                    //This keep the ball orbiting the player.
                    data.Position = new Vector3(data.StartPosition.X + data.TempX, data.Position.Y, data.Position.Z);
                }
                else
                {
                    if (moveStateYDown)
                    {
                        data.TempY += .02f;
                    }

                    if (moveStateYUp)
                    {
                        data.TempY -= .02f;
                    }

                    //this is pretty good speed
                    #region smooth-up/down

                    if (data.TempY >= 0f)
                    {
                        moveStateYDown = false;
                        moveStateYUp = false;
                        data.TempY = 0f;
                    }

                    if (data.TempY <= -.8f)
                    {
                        moveStateYDown = false;
                        moveStateYUp = false;
                        data.TempY = -.8f;
                    }

                    // Y is rebuilt from StartPosition, so the loop spans from StartPosition.Y down
                    // to 0.8 below it.
                    data.Position = new Vector3(data.Position.X, data.StartPosition.Y + data.TempY, data.Position.Z);              

                    //this goes to -.8 from 0 difference of .8
                    #endregion
                }
                             
            performMove = true;
        }

    }
    /// <summary>
    /// Same Z spin as the orbit handlers plus the ±0.9 horizontal sweep, with no vertical leg.
    /// </summary>
    public class RotateKillMoveAction : IActionHandler
    {
        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
            

                if (data.Rotation.Z < 360f)
                {
                    data.Rotation = new Vector3(0, 0, data.Rotation.Z + data.Speed);
                }
                else
                {
                    data.Rotation = Vector3.Zero;                 
                }

                if (data.MoveState)
                {
                    data.TempX += .02f;
                }
                else
                {
                    data.TempX -= .02f;
                }

                if (data.TempX >= .9f)
                {
                    data.MoveState = !data.MoveState;
                    data.TempX = .9f;
                }

                if (data.TempX <= -.9f)
                {
                    data.MoveState = !data.MoveState;
                    data.TempX = -.9f;
                }

                

                data.Position = new Vector3(data.StartPosition.X + data.TempX, data.Position.Y, data.Position.Z);


                performMove = true;
        }

    }
    /// <summary>
    /// Orbit handler with a deeper vertical leg: TempY runs between 0 and -1.6, which takes 80
    /// calls at 0.02 each.
    /// </summary>
    public class RotateKillMoveOrbitLargeAction : IActionHandler
    {
        public bool moveStateYUp = false;
        public bool moveStateYDown = false;

        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
            if (data.Rotation.Z < 360f)
            {
                data.Rotation = new Vector3(0, 0, data.Rotation.Z + data.Speed);
            }
            else
            {
                data.Rotation = Vector3.Zero;
            }

            if (!moveStateYUp && !moveStateYDown)
            {
                if (data.MoveState)
                {
                    data.TempX += .02f;
                }
                else
                {
                    data.TempX -= .02f;
                }

                if (data.TempX >= .9f)
                {
                    data.MoveState = !data.MoveState;
                    moveStateYDown = true;
                    moveStateYUp = false;
                    data.TempX = .9f;
                }

                if (data.TempX <= -.9f)
                {
                    data.MoveState = !data.MoveState;
                    moveStateYUp = true;
                    moveStateYDown = false;
                    data.TempX = -.9f;
                }

                //This keep the ball orbiting the player.
                data.Position = new Vector3(data.StartPosition.X + data.TempX, data.Position.Y, data.Position.Z);
            }
            else
            {
                if (moveStateYDown)
                {
                    data.TempY += .02f;
                }

                if (moveStateYUp)
                {
                    data.TempY -= .02f;
                }

                //this is extremely large distance of -1.6f;
                #region Extreme bounds

                if (data.TempY >= 0f)
                {
                    moveStateYDown = false;
                    moveStateYUp = false;
                    data.TempY = 0f;
                }

                if (data.TempY <= -1.6f)
                {
                    moveStateYDown = false;
                    moveStateYUp = false;
                    data.TempY = -1.6f;
                }

                data.Position = new Vector3(data.Position.X, data.StartPosition.Y + data.TempY, data.Position.Z);
                //This goes -1.6 from 0 differnce of 1.6

                #endregion

            }

            performMove = true;
        }

    }
    /// <summary>
    /// Bobs on Y along a sine of TempY and pauses at the bottom. TempY steps 0.05 per call; passing
    /// ±0.5 flips MoveState, and a flip to rising loads WaitState from MaxWaitState.
    /// </summary>
    public class MoveableLavaBallAction : IActionHandler
    {
        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {

            if (data.MoveState && data.WaitState <= 0)
            {
                data.TempY += .05f;
            }
            else if (data.WaitState <= 0)
            {
                data.TempY -= .05f;
            }

            if (data.TempY > .5f || data.TempY < -.5f)
            {
                if (data.WaitState <= 0)
                {
                    data.MoveState = !data.MoveState;

                    if (data.MoveState)
                    {
                        data.WaitState = data.MaxWaitState;
                    }
                }
            }

            // WaitState drops on the same call that set it, so with MaxWaitState 3, TempY is
            // frozen for the next 2 calls before it moves again.
            if (data.WaitState > 0)
            {
                data.WaitState--;
            }

            // Y is StartPosition.Y + 1.5 × sin(TempY): TempY 0.5 gives about 0.72 above the start,
            // and -0.5 about 0.72 below.
            data.Position = new Vector3(data.Position.X, data.StartPosition.Y + 1.5f * ((float)Math.Sin(data.TempY)), data.Position.Z);
            performMove = true;

        }

    }
    /// <summary>
    /// Spins on Y by data.Speed per call; X and Z rotation are set to zero, and Rotation.Y resets
    /// to 0 once it reaches 360.
    /// </summary>
    public class RotateYAction : IActionHandler
    {

        public RotateYAction()
        {
        }

        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
                if (data.Rotation.Y < 360f)
                {
                    data.Rotation = new Vector3(0, data.Rotation.Y + data.Speed, 0);
                }
                else
                {
                    data.Rotation = Vector3.Zero;
                }

                performMove = true;

        }
    }
    /// <summary>
    /// While MoveState is set, TempY counts down 0.005 per call and the object is marked
    /// IsFinallyDead on each step. After about 300 steps, once TempY is below -1.5, Y returns to
    /// StartPosition.Y, TempY and MoveState reset and IsFinallyDead clears.
    /// </summary>
    public class FallAction : IActionHandler
    {

        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
                if (data.MoveState)
                {
                    data.TempY -= .005f;

                    if (data.TempY < -1.5f)
                    {
                        data.Position = new Vector3(data.Position.X, data.StartPosition.Y, data.Position.Z);
                        data.TempY = 0f;
                        data.MoveState = false;
                        data.IsFinallyDead = false;
                    }
                    else
                    {
                        data.IsFinallyDead = true;
                    }
                }

                performMove = true;
        }
    }
    /// <summary>
    /// Fires through ProjectileInitY while the player is within 3.0 of the object, then waits
    /// ShootTimer before it can fire again.
    /// </summary>
    public class VerticalShootAction : IActionHandler
    {
        private Projectile projectile;

        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
            // The whole cooldown sits inside the range check, so ShootCounter only advances while
            // the player is in range.
            if (Util.WithinPosition(data.Position, LevelController.Player.Position, 3.0f))
            {
                if (data.CanShoot)
                {
                    //shoot and set can shoot false
                    projectile = new Projectile();
                    // The 0.05 or -0.05 argument and the (0, 120, 0) vector both follow
                    // SetFacingLocation; LevelController.MaxID and data.ID are passed along with
                    // the "PF" name.
                    projectile.ProjectileInitY(data.Position, LevelController.MaxID, "PF", data.ID, 0f, 0f, data.SetFacingLocation == SpriteEffects.FlipHorizontally ? 0.05f : -.05f,
                        data.SetFacingLocation == SpriteEffects.FlipHorizontally ? new Vector3(0f, 0f, 0f) : new Vector3(0, 120, 0));
                    data.CanShoot = false;

                    DisplayManager.ProjectileItems.AddItem(projectile);

                    DisplayManager.AudioSystem.PlaySound("fireball");
                }

                if (!data.CanShoot)
                {
                    data.ShootCounter += gameTime.ElapsedGameTime;
                }

                // Fires again only once ShootCounter reaches ShootTimer and the object is not
                // dead; the counter then restarts from zero.
                if (data.ShootCounter >= data.ShootTimer && !data.IsDead)
                {
                    data.CanShoot = true;
                    data.ShootCounter = TimeSpan.Zero;
                }

            }
        }
    }

    /// <summary>
    /// Fires with a +0.05 argument only when the player is within 3.0 and at or to the right of the
    /// object; the cooldown works as in VerticalShootAction.
    /// </summary>
    public class RightShootAction : IActionHandler
    {
        private Projectile projectile;

        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
            if (Util.WithinPosition(data.Position, LevelController.Player.Position, 3.0f) &&
                data.Position.X <= LevelController.Player.Position.X)
            {
                if (data.CanShoot)
                {
                    //shoot and set can shoot false
                    projectile = new Projectile();
                    projectile.ProjectileInit(data.Position, LevelController.MaxID, "PF", data.ID, 0f, 0f, .05f,
                        data.SetFacingLocation == SpriteEffects.FlipHorizontally ? new Vector3(0f, 0f, 0f) : new Vector3(0, 120, 0));
                    data.CanShoot = false;

                    DisplayManager.ProjectileItems.AddItem(projectile);
                    DisplayManager.AudioSystem.PlaySound("fireball");

                }

                if (!data.CanShoot)
                {
                    data.ShootCounter += gameTime.ElapsedGameTime;
                }

                if (data.ShootCounter >= data.ShootTimer && !data.IsDead)
                {
                    data.CanShoot = true;
                    data.ShootCounter = TimeSpan.Zero;
                }

            }
        }
    }

    /// <summary>
    /// Mirror of RightShootAction: the player must be at or left of the object, and the argument is
    /// -0.05.
    /// </summary>
    public class LeftShootAction : IActionHandler
    {
        private Projectile projectile;

        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
            if (Util.WithinPosition(data.Position, LevelController.Player.Position, 3.0f) &&
                data.Position.X >= LevelController.Player.Position.X)
            {
                if (data.CanShoot)
                {
                    //shoot and set can shoot false
                    projectile = new Projectile();
                    projectile.ProjectileInit(data.Position, LevelController.MaxID, "PF", data.ID, 0f, 0f, -.05f,
                        data.SetFacingLocation == SpriteEffects.FlipHorizontally ? new Vector3(0f, 0f, 0f) : new Vector3(0, 120, 0));
                    data.CanShoot = false;

                    DisplayManager.ProjectileItems.AddItem(projectile);

                    DisplayManager.AudioSystem.PlaySound("fireball");
                }

                if (!data.CanShoot)
                {
                    data.ShootCounter += gameTime.ElapsedGameTime;
                }

                if (data.ShootCounter >= data.ShootTimer && !data.IsDead)
                {
                    data.CanShoot = true;
                    data.ShootCounter = TimeSpan.Zero;
                }
            }

        }
    }

    /// <summary>
    /// Spring pad. Once MoveState is set, the first call, with TempX 0, starts a long jump on the
    /// player of whichever controller is active and plays the sound; TempX 1 then keeps that from
    /// repeating during the bounce.
    /// </summary>
    public class JumpAction : IActionHandler
    {
        public TimeSpan jumpTime = new TimeSpan();


        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
            if (data.MoveState)
            {
                if (data.TempX == 0)
                {
                    data.TempX = 1;
                    
                    if (DisplayManager.IsSurvival)
                    {
                        SurvivalLevelController.Player.IsLongJumping = true;
                    }
                    else
                    {
                        LevelController.Player.IsLongJumping = true;
                    }

                    DisplayManager.AudioSystem.PlaySound("springJump");
                }

                jumpTime += gameTime.ElapsedGameTime;

                if (jumpTime.TotalSeconds >= .30f)
                {
                    data.Position = new Vector3(data.Position.X, data.StartPosition.Y, data.Position.Z);
                    jumpTime = TimeSpan.Zero;
                    data.TempX = 0;
                    data.MoveState = false;
                }
                else
                {
                    // The pad rises linearly with elapsed time, 0.15 above the start at 0.15 s, up
                    // to 0.3, then snaps back and all its state resets.
                    data.Position = new Vector3(data.Position.X, data.StartPosition.Y + (float)jumpTime.TotalSeconds, data.Position.Z);
                }

                // performMove is only set while the pad is active.
                performMove = true;

            }
        }
    }


    /// <summary>
    /// Patrols left and right from the current position: TempX is a per-call velocity of ±0.005,
    /// and TempY is a timer growing 0.002 per call. Past 0.4, about 200 calls or 1.0 unit of
    /// travel, the facing and direction flip and the timer restarts.
    /// </summary>
    public class BadGuyMoveHorizontalAction : IBadGuyActionHandler
    {
        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
            if (data.CurrentState != AniState.Dead)
            {
                if (data.MoveState)
                {
                    data.TempX = .005f;
                }
                else
                {
                    data.TempX = -.005f;
                }

                data.TempY += .002f;

                if (data.TempY > .4f || data.TempY < -.4f)
                {
                    data.SetFacingLocation = data.SetFacingLocation == SpriteEffects.None ? SpriteEffects.FlipHorizontally : SpriteEffects.None;

                    data.MoveState = !data.MoveState;
                    data.TempY = 0f;
                }

                data.Position = new Vector3(data.Position.X + data.TempX, data.Position.Y, data.Position.Z);
            }
            #region Dead
            else
            {
                // Dead bad guys sink 0.03 and move 0.02 toward +Z per call while spinning 0.1
                // radian on Z.
                data.Position = Vector3.Add(data.Position, new Vector3(0f, -.03f, .02f));
                data.Rotation += new Vector3(0f, 0f, .1f);
            }
            #endregion
            performMove = true;
        }
    }

    /// <summary>
    /// Walks like BadGuyMoveHorizontalAction, but with legs of 0.8 on the timer, about 400 calls
    /// and 2.0 units, while dipping below StartPosition.Y.
    /// </summary>
    public class BadGuyMoveWaveAction : IBadGuyActionHandler
    {
        /// <summary>
        /// Counts +1 or -1 per call and is kept between -359 and 359 by %, which keeps the sign of
        /// negative values.
        /// </summary>
        public int _tempPos;
        public void PerformAction(ref InternalData data, ref bool performMove, GameTime gameTime)
        {
            if (data.CurrentState != AniState.Dead)
            {
                if (data.MoveState)
                {
                    data.TempX = .005f;
                    _tempPos++;
                }
                else
                {
                    data.TempX = -.005f;
                    _tempPos--;
                }

                data.TempY += .002f;
                _tempPos = _tempPos % 360;

                if (data.TempY > .8f || data.TempY < -.8f)
                {
                    data.SetFacingLocation = data.SetFacingLocation == SpriteEffects.None ? SpriteEffects.FlipHorizontally : SpriteEffects.None;

                    data.MoveState = !data.MoveState;
                    data.TempY = 0f;
                }

                // The dip is |sin(radians(_tempPos) × π)| × 0.8, so Y stays between
                // StartPosition.Y and 0.8 below it; _tempPos 90 gives sin(π²/2) ≈ -0.98, a dip of
                // about 0.78.
                data.Position = new Vector3(data.Position.X + data.TempX, data.StartPosition.Y - Math.Abs((float)Math.Sin(MathHelper.ToRadians((float)_tempPos) * Math.PI) * .8f), data.Position.Z);
            }
            #region Dead
            else
            {
                data.Position = Vector3.Add(data.Position, new Vector3(0f, -.03f, .02f));
                data.Rotation += new Vector3(0f, 0f, .1f);
            }
            #endregion
            performMove = true;
        }
    }



}
