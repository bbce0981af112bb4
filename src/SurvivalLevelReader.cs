/*
 * Loads survival-mode data from CSV files into the shared DisplayManager and
 * SurvivalLevelController collections. ReadObjects fills DisplayManager.Models, and ReadTextures
 * fills TextureData and TextureItems and pre-renders animation frames. ReadBoundaries produces the
 * walk limits, and ReadSurvivalMap turns grid cells into game objects through AddMapItem.
 * AddMapItem looks up each title in DisplayManager.Models, so ReadObjects must run before the map
 * is read. Each file reader swallows exceptions: the first failing row ends that file, and rows
 * already read stay loaded.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using MysticMayhem.Input;
using MysticMayhem.Objects;
using MysticMayhem.Misc;
using MysticMayhem.ObjectDataStorage;
using MysticMayhem.RenderTargetAnimation;
using System.Collections.Generic;

namespace MysticMayhem
{
    public class SurvivalLevelReader
    {
        #region Fields

        /// <summary>
        /// One renderer is used for every animation frame that ReadTextures produces.
        /// </summary>
        private RenderTargetAnimation.RenderTargetAnimation _renderAnimation = new RenderTargetAnimation.RenderTargetAnimation();

        #endregion

        #region Methods

        public void ReadTextures(string file)
        {
            CSVReader reader = null;
            try
            {
                using (reader = new CSVReader(file))
                {
                    string[] items;
                    while ((items = reader.GetCSVLine()) != null)
                    {
                        if (items != null)
                        {
                            ObjectTextureData data = new ObjectTextureData();
                            // Row layout: column 0 is the Is3D flag, 1 the texture name (the key
                            // in TextureData), 2 an optional model asset, and 3 an optional
                            // texture asset read only when a model is given. Columns 4 and 5 are
                            // dimensions, and from 6 onward come animation entries written as
                            // State=a=b or State=a=b=c.
                            data.Is3D = bool.Parse(items[0]);
                            data.TextureName = items[1];
                            data.Initialize();
                            if (!string.IsNullOrEmpty(items[2]))
                            {
                                data.Model = DisplayManager.Content.Load<Model>(items[2]);
                                if (items.Count() > 3 && !string.IsNullOrEmpty(items[3]))
                                {
                                    // Texture assets are shared by name: the first row naming an
                                    // asset loads it, and later rows only store the name.
                                    if (!DisplayManager.TextureItems.ContainsKey(items[3]))
                                        DisplayManager.TextureItems.Add(items[3],
                                            DisplayManager.Content.Load<Texture2D>(items[3]));
                                    data.Texture = items[3];
                                }
                            }
                            if (items.Count() > 5 && !string.IsNullOrEmpty(items[4]) && !string.IsNullOrEmpty(items[5]))
                            {
                                // Parsed with Settings.Culture so the decimal separator does not
                                // depend on the machine's culture.
                                data.Dimensions = new Vector2(float.Parse(items[4], Settings.Culture.NumberFormat),
                                                              float.Parse(items[5], Settings.Culture.NumberFormat));
                            }
                            if (items.Count() > 6)
                            {
                                for (int i = 6; i < items.Count(); i++)
                                {
                                    string[] animationFields = items[i].Split('=');
                                    // First pass stores frame info per state; a state that appears
                                    // twice keeps its first entry, and a three-part entry gets 0
                                    // as its third value. An entry of fewer parts is skipped.
                                    if (animationFields.Count() < 3)
                                        continue;
                                    // Parsed case-sensitively and outside any inner try, so an
                                    // unknown state name here ends the reading of the whole file
                                    // through the outer catch.
                                    AniState state = (AniState)Enum.Parse(typeof(AniState), animationFields[0], false);
                                    if (!data.TextureInfo.ContainsKey(state))
                                    {
                                        if (animationFields.Count() == 3)
                                        {
                                            int[] values = new int[3] { int.Parse(animationFields[1]), int.Parse(animationFields[2]), 0 };
                                            data.TextureInfo.Add(state, values);
                                        }
                                        if (animationFields.Count() == 4)
                                        {
                                            int[] values = new int[3] { int.Parse(animationFields[1]), int.Parse(animationFields[2]), int.Parse(animationFields[3]) };
                                            data.TextureInfo.Add(state, values);
                                        }
                                    }
                                }
                                // The second pass renders frames, using the second stored value as
                                // the frame count: each frame is drawn once plain and once
                                // flipped, and the title H also gets both again tinted red. For
                                // example, H with a count of 4 stores 16 textures: 0-3 plain, 4-7
                                // flipped, 8-11 red and 12-15 red flipped.
                                for (int i = 6; i < items.Count(); i++)
                                {
                                    string[] animationFields = items[i].Split('=');
                                    try
                                    {
                                        // Any error in one entry is swallowed, so only that state
                                        // is left without rendered frames, and the loop moves on
                                        // to the next entry.
                                        if (animationFields.Count() == 3 || animationFields.Count() == 4)
                                        {
                                            // Rows named bodyParts keep their frame info but get
                                            // no rendered textures.
                                            if (items[1] != "bodyParts")
                                            {
                                                List<Texture2D> textures = new List<Texture2D>();
                                                AniState inAniState = (AniState)Enum.Parse(typeof(AniState), animationFields[0], false);
                                                int count = data.TextureInfo[inAniState][1];

                                                for (int p = 0; p < count; p++)
                                                    textures.Add(_renderAnimation.RenderAnimation(items[1], inAniState, p, SpriteEffects.None, Color.White, data));

                                                for (int p = 0; p < count; p++)
                                                    textures.Add(_renderAnimation.RenderAnimation(items[1], inAniState, p, SpriteEffects.FlipHorizontally, Color.White, data));

                                                if (items[1] == "H")
                                                {
                                                    for (int p = 0; p < count; p++)
                                                        textures.Add(_renderAnimation.RenderAnimation(items[1], inAniState, p, SpriteEffects.None, Color.Red, data));

                                                    for (int p = 0; p < count; p++)
                                                        textures.Add(_renderAnimation.RenderAnimation(items[1], inAniState, p, SpriteEffects.FlipHorizontally, Color.Red, data));
                                                }

                                                AniState outAniState = (AniState)Enum.Parse(typeof(AniState), animationFields[0], true);
                                                data.AniTextures.Add(outAniState, textures);
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }


                            }
                            // The first row for a name wins; a later duplicate is still parsed and
                            // rendered but then dropped.
                            if (!DisplayManager.TextureData.ContainsKey(items[1]))
                                DisplayManager.TextureData.Add(items[1], data);
                        }
                    }
                }
            }
            catch (Exception)
            { }
            finally
            {
                reader = null;
            }
        }

        /// <summary>
        /// Reads the survival map, Content\LevelData\Survival\Map.csv: a grid like the level maps,
        /// one row per map row, top first, each cell the Objects.csv id of what stands there or
        /// nothing. Cell (col, row) is at world (0.42 * col, 2 - 0.42 * row, 0) and map location
        /// (col, row). The title H is the hero; coins and points become power-ups, wind (FIN too)
        /// and saws moving items, everything else a static tile, each with a new id and an entry
        /// in the collision tree. The hero's light goes into the light tree.
        /// </summary>
        public void ReadSurvivalMap(ref Camera camera, Vector3 cameraLookAt)
        {
            // Only the power-up dictionary is replaced here; GameItems and MovingGameItems entries
            // are added to whatever those collections already hold.
            DisplayManager.PowerUpItems = new Dictionary<int, IGameObject3D>();
            LevelReader.ReadGrid(DisplayManager.Content.RootDirectory + "\\LevelData\\Survival\\Map.csv", AddMapItem);
            // Runs after the grid so that Player is the hero created from the map's H cell.
            SurvivalLevelController.LightTree.Add(SurvivalLevelController.Player.HeroLight);
        }

        private void AddMapItem(string title, int col, int row)
        {
            Vector3 position = LevelReader.CellPosition(col, row);
            // Ids come from a pre-increment: MaxID 10 gives id 11 and leaves MaxID at 11. The hero
            // uses an id too but is not put into the collision tree.
            int id = ++SurvivalLevelController.MaxID;

            if (title == "H")
            {
                SurvivalLevelController.Player = new SurvivalHero();
                SurvivalLevelController.Player.HeroInit(position, id, title);
                return;
            }

            AGameObject item;
            GroupType group;
            // Every non-hero cell title must be a key in DisplayManager.Models.
            switch (DisplayManager.Models[title].Type)
            {
                case ObjectType.PowerUp:
                case ObjectType.RotateYPoints:
                    item = new PowerUpTile();
                    item.InitializeData(position, id, 1f, title);
                    DisplayManager.PowerUpItems.Add(id, item);
                    group = GroupType.PowerUps;
                    break;
                case ObjectType.Wind:
                case ObjectType.RotateKill:
                    ActionTile moving = new ActionTile();
                    moving.InitializeData(position, id, title, true);
                    DisplayManager.MovingGameItems.Add(id, moving);
                    item = moving;
                    group = GroupType.Moving;
                    break;
                default:
                    item = new TextureTile();
                    item.InitializeData(position, id, 1f, title);
                    DisplayManager.GameItems.Add(id, item);
                    group = GroupType.Normal;
                    break;
            }
            // Set after InitializeData, which ActionTile ends with a placeholder rectangle.
            item.MapLocation = new Vector2(col, row);
            // The group tags the collision entry with the collection that holds the object:
            // PowerUps, Moving or Normal.
            SurvivalLevelController.CollisionTree.Add(new IdObject { Id = id, Rect = item.Rect, Type = group, Title = title });
        }

        public void ReadBackgrounds()
        {
            
        }

        public void ReadForegrounds(string file)
        {
        }

        public void ReadObjects(string file)
        {
            CSVReader reader = null;
            try
            {
                using (reader = new CSVReader(file))
                {
                    string[] items;
                    while ((items = reader.GetCSVLine()) != null)
                    {
                        // Rows whose first column is already a Models key are skipped, so the
                        // first definition wins; new rows are stored under settings.MapId.
                        if (items != null && !DisplayManager.Models.ContainsKey(items[0]))
                        {
                            ModelSettings settings = new ModelSettings();
                            settings.Read(items);
                            DisplayManager.Models.Add(settings.MapId, settings);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                reader = null;
            }
        }

        /// <summary>
        /// Each cell of "up|down|left|right" replaces walkBoundaries, so only the last such cell
        /// read survives; a cell without four parts leaves it as it is.
        /// </summary>
        public void ReadBoundaries(ref WalkBoundaries walkBoundaries, string file)
        {
            CSVReader reader = null;
            try
            {

                using (reader = new CSVReader(file))
                {
                    string[] items;
                    while ((items = reader.GetCSVLine()) != null)
                    {
                        if (items != null)
                        {
                            for (int u = 0; u < items.Length; u++)
                            {
                                // For example, the cell 2|8|0|40 sets Up to 2, Down to 8, Left to
                                // 0 and Right to 40.
                                string[] values = items[u].Split('|');
                                if (values.Count() == 4)
                                {
                                    // A fresh object is assigned before parsing, so a bad number
                                    // partway through a cell leaves the caller with a partly
                                    // filled WalkBoundaries and ends the file through the catch.
                                    walkBoundaries = new WalkBoundaries();
                                    walkBoundaries.UpLimit = int.Parse(values[0]);
                                    walkBoundaries.DownLimit = int.Parse(values[1]);
                                    walkBoundaries.LeftLimit = int.Parse(values[2]);
                                    walkBoundaries.RightLimit = int.Parse(values[3]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                reader = null;
            }
        }

        #endregion
    }
}
