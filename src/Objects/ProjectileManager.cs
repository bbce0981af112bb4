/*
 * Keeps up to 50 projectiles in a fixed ring of slots and drives them each frame. Update asks the
 * level's collision tree for objects near each live projectile's Rect. Touching a qualifying
 * player-type object turns the projectile into an explosion; otherwise the projectile moves.
 * CheckCollisions does the same hit-and-explode step against a given bounding box. SetTransforms
 * passes each slot's world matrix to instanced drawing by slot index.
 */
using Microsoft.Xna.Framework;
using MysticMayhem.ObjectDataStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using MysticMayhem.Misc;

namespace MysticMayhem.Objects
{
	public class ProjectileManager : Projectile
	{
		#region Member Variables

		/// <summary>
		/// Filled in order by AddItem. A null slot has never been filled, and a spent projectile
		/// stays in its slot until it is overwritten.
		/// </summary>
		public Projectile[] Childs;
		private int currentPosition;
		/// <summary>
		/// Hurt-sound cooldown: Update counts it down, and each play resets it to one second.
		/// </summary>
		private TimeSpan btyHurtTimer = TimeSpan.Zero;
		private Explode explode;
		#endregion

		/// <summary>
		/// Scratch list shared by every collision-tree query; it is cleared before each query so
		/// results never carry over between projectiles.
		/// </summary>
		List<IdObject> nearbyObjects = new List<IdObject>();
		#region Constructors

		public ProjectileManager()
		{
			btyHurtTimer = TimeSpan.Zero;
			currentPosition = 0;
			Childs = new Projectile[50];
			explode = new Explode();
		}

		#endregion

		#region Movement

		public void Update(GameTime gameTime, Camera camera)
		{
			if (btyHurtTimer >= TimeSpan.Zero)
			{
				btyHurtTimer = btyHurtTimer - gameTime.ElapsedGameTime;
			}
			for (int x = 0; x < Childs.Count(); x++)
			{

				if (Childs[x] != null && !Childs[x].IsFinallyDead)
				{
					nearbyObjects.Clear();
					LevelController.CollisionTree.GetObjects(Childs[x].Rect, ref nearbyObjects);
					if (nearbyObjects.Count > 0)
					{
						// Only player-type models count, except the titles CP, L and D. A match
						// skips the projectile's movement this frame through the continue below,
						// even if it was already set to Hit.
						if (nearbyObjects.Any(q => DisplayManager.Models[q.Title].Type == ObjectType.Player && q.Title != "CP" && q.Title != "L" && q.Title != "D"))
						{
							if (nearbyObjects.Any(q => q.Title == "BTY"))
							{
								if (btyHurtTimer <= TimeSpan.Zero)
								{
									Util.random.Next(10);
									DisplayManager.AudioSystem.PlaySound((Util.random.Next(10) < 5) ? "ouch" : "stopit");
									btyHurtTimer = TimeSpan.FromSeconds(1);
								}
							}

							// The Hit check keeps a projectile from spawning a second explosion.
							// Each explosion takes a fresh id from LevelController.MaxID.
							if (!Childs[x].IsDead && Childs[x].CurrentState != AniState.Hit)
							{
								Childs[x].SetState(AniState.Hit);
								Childs[x].IsFinallyDead = true;

								LevelController.MaxID++;

								explode = new Explode();
								explode.InitializeData(Childs[x].Position, LevelController.MaxID, 1.0f, "Explode" + Childs[x].ID, x);

								DisplayManager.ExplodeItems.AddItem(explode);
							}
							continue;
						}
					}

					Childs[x].Update(gameTime, camera, true);

				}
			}
		}


		#endregion

		#region Misc Methods
		/// <summary>
		/// InstanceTransforms needs an entry at every non-null slot index, up to 50. Spent
		/// projectiles get a zero-scale matrix, so they draw as nothing.
		/// </summary>
		public void SetTransforms(ref InstanceDataVertex[] InstanceTransforms)
		{
			for (int x = 0; x < Childs.Count(); x++)
			{
				if (Childs[x] != null)
				{
					if (!Childs[x].IsFinallyDead)
					{
						InstanceTransforms[x].World = Childs[x].Transform;
					}
					else
						InstanceTransforms[x].World = Matrix.CreateScale(0);
				}
			}
		}

		/// <summary>
		/// Returns the slot capacity, 50, not the number of live projectiles.
		/// </summary>
		public int Count
		{
			get
			{
				return Childs.Count();
			}
		}
		/// <summary>
		/// Ring insert: after fifty adds currentPosition is 50, so the next call wraps to 0 and
		/// overwrites slot 0.
		/// </summary>
		public void AddItem(Projectile projectileItem)
		{
			if (currentPosition > Childs.Count() - 1)
			{
				currentPosition = 0;
			}

			Childs[currentPosition] = projectileItem;
			currentPosition++;
		}
		#endregion

		#region Collision Management

		/// <summary>
		/// Ignores projectiles whose ShooterID equals id, so a shooter is not hit by its own shots. Stops
		/// at the first hit.
		/// </summary>
		public bool CheckCollisions(BoundingBox modelBounds, int id, bool isDead)
		{
			if (!isDead)
			{
				for (int x = 0; x < Childs.Count(); x++)
				{
					if (Childs[x] != null)
					{
						if (Childs[x].ModelBounds.Intersects(modelBounds) && !Childs[x].IsFinallyDead && Childs[x].ShooterID != id && !Childs[x].IsDead && Childs[x].CurrentState != AniState.Hit)
						{
							Childs[x].SetState(AniState.Hit);
							Childs[x].IsFinallyDead = true;

							LevelController.MaxID++;

							explode = new Explode();
							explode.InitializeData(Childs[x].Position, LevelController.MaxID, 1.0f, "Explode" + Childs[x].ID, id);

							DisplayManager.ExplodeItems.AddItem(explode);


							return true;
						}
					}
				}
			}

			return false;

		}



		#endregion
	}
}
