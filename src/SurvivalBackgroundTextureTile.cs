/*
 * Draws the survival-mode backdrop: one textured sky quad that follows the player's X, plus five
 * cloud quads that are recycled ahead of the player. InitializeData builds the object's data and
 * calls Initialize, which loads both textures and places the clouds around
 * SurvivalLevelController.Player, so the player must exist first. Each frame, Update moves the sky
 * and recycles clouds. Draw then renders the sky and each cloud with the shared BasicEffect.
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MysticMayhem.ObjectDataStorage;
using System.Linq;
using System;
using MysticMayhem.Objects;
using MysticMayhem.Misc;
#endregion

namespace MysticMayhem
{
	public class SurvivalBackgroundTextureTile : AGameObject
	{
		public List<float[]> BackgroundDisplayPositions { get; set; }
		Texture2D texture;
		Texture2D cloud;
		public List<ProjectileExplode> ProjectilesExplode { get; set; }
		Matrix cloudTrans;
		public override void SetState(AniState newState)
		{
		}

		public override void Initialize()
		{
			_transMatrixTemp = Matrix.Identity;
			
			m_bUpdateMatrices = true;

			data.SetFacingLocation = SpriteEffects.None;
			texture = DisplayManager.Content.Load<Texture2D>(@"Backgrounds\sky15");
			cloud = DisplayManager.Content.Load<Texture2D>(@"Textures\cloud");
			data.Quad = new Quad();
			data.Quad.Initialize(Vector3.Zero, Vector3.Backward, Vector3.Up, 25, 25);

			SetTransform();

			ProjectilesExplode = new List<ProjectileExplode>();
			for (int x = 0; x < 5; x++)
			{
				ProjectileExplode pe = new ProjectileExplode();
				pe.Initialize();
				pe.Quad = new Quad();
				// Cloud quads are sized from the texture at 0.01 units per pixel, so a
				// 256-pixel-wide texture gives 2.56 units.
				pe.Quad.Initialize(Vector3.Zero, Vector3.Backward, Vector3.Up, cloud.Width * 0.01f, cloud.Height * 0.01f);
				pe.Name = "star";
				pe.state = AniState.star;
				pe.Position = Vector3.Add(SurvivalLevelController.Player.Position, new Vector3(Util.RandomBetween(-6.0f, 6.0f), Util.RandomBetween(-3.0f, 3.0f), 0));
				// Both radian bounds are cast to int before Next, so 0 and 6 give a whole-number
				// angle from 0 to 5.
				pe.Rotation = new Vector3(0, 0, Util.random.Next((int)MathHelper.ToRadians(0), (int)MathHelper.ToRadians(360)));
				pe.Counter = TimeSpan.Zero;
				pe.Scale = Vector3.One;
				ProjectilesExplode.Add(pe);
			}
		}

		public override void InitializeData(Vector3 position, int id, float scale, string displayName)
		{
			data = new InternalData();
			data.InitializeData();

			data.Position = data.StartPosition = position;
			data.Rotation = new Vector3(0, 0, 0);
			data.IsVisible = true;
			data.ID = id;
			data.Title = displayName;
			data.Type = ObjectType.Background;

			Initialize();
		}

		public override void ApplyMovement(GameTime gameTime)
		{
		}

		public void SetTransform()
		{
			Matrix.CreateTranslation(ref data.Position, out data.Transform);
		}

		public override void Update(GameTime gameTime, Camera camera, bool withinPosition)
		{
			// The sky keeps a fixed height and depth and tracks only the player's X.
			data.Position = new Vector3(SurvivalLevelController.Player.Position.X, 0.5f, -5.0f);

			for (int x = 0; x < ProjectilesExplode.Count(); x++)
			{
				// A cloud more than 6 units left of the player jumps 7 to 12 units ahead at depth
				// -1. With player X 20, a cloud at 13.5 (6.5 behind) moves to an X from 27 to 32.
				// Clouds to the right of the player are never moved.
				if (SurvivalLevelController.Player.Position.X - ProjectilesExplode[x].Position.X > 6.0f)
				{
					ProjectilesExplode[x].Position = new Vector3(SurvivalLevelController.Player.Position.X + Util.RandomBetween(7.0f, 12.0f),
						SurvivalLevelController.Player.Position.Y + Util.RandomBetween(-3.0f, 3.0f), -1.0f);
				}
			}

			SetTransform();
		}

		public override void Draw(GameTime gameTime, Camera camera)
		{
			DisplayManager.BasicEffect.View = camera.ViewMatrix;
			DisplayManager.BasicEffect.Projection = camera.ProjectionMatrix;
			DisplayManager.BasicEffect.DiffuseColor = new Vector3(1, 1, 1);
			DisplayManager.BasicEffect.EmissiveColor = new Vector3(0, 0, 0);
			DisplayManager.BasicEffect.Alpha = 1.0f;
			DisplayManager.BasicEffect.World = data.Transform;
			DisplayManager.BasicEffect.Texture = texture;


			foreach (EffectPass pass in DisplayManager.BasicEffect.CurrentTechnique.Passes)
			{
				pass.Apply();
			}

			// Each quad is drawn as 4 vertices and 2 triangles from its index list.
			Game1.Graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, data.Quad.Vertices, 0, 4, data.Quad.Indexes, 0, 2);

			for (int x = 0; x < ProjectilesExplode.Count(); x++)
			{
				// The cloud's world matrix is a translation only. The effect state is set again
				// for every cloud because BasicEffect is shared.
				cloudTrans = Matrix.CreateTranslation(ProjectilesExplode[x].Position);

				DisplayManager.BasicEffect.View = camera.ViewMatrix;
				DisplayManager.BasicEffect.Projection = camera.ProjectionMatrix;
				DisplayManager.BasicEffect.World = cloudTrans;
				DisplayManager.BasicEffect.Alpha = 1f;
				DisplayManager.BasicEffect.DiffuseColor = new Vector3(1, 1, 1);
				DisplayManager.BasicEffect.EmissiveColor = new Vector3(0, 0, 0);
				DisplayManager.BasicEffect.Texture = cloud;

				foreach (EffectPass pass in DisplayManager.BasicEffect.CurrentTechnique.Passes)
				{
					pass.Apply();
				}

				Game1.Graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, ProjectilesExplode[x].Quad.Vertices, 0, 4, ProjectilesExplode[x].Quad.Indexes, 0, 2);
			}
		}
	}
}
