/*
 * Loads level data from CSV files into the static collections of DisplayManager and
 * LevelController. ReadObjects fills DisplayManager.Models, keyed by map id. ReadMap looks up
 * every map cell's title in DisplayManager.Models, so a title missing from it ends the map read.
 * ReadTextures builds one ObjectTextureData per row, with rendered animation frames, into
 * DisplayManager.TextureData. ReadMap and ReadBackgrounds walk grid files through ReadGrid and
 * share the LevelController.MaxID counter for new ids. Every reader swallows exceptions, so a bad
 * row silently stops the rest of its file, and rows already read stay loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MysticMayhem.Misc;
using MysticMayhem.Objects;
using MysticMayhem.ObjectDataStorage;

namespace MysticMayhem
{
    //Class to read data from CSV Files
    public class LevelReader
    {
        /// <summary>
        /// Column layout per row: 0 the 3D flag, 1 the texture name used as key, 2 the model asset,
        /// 3 the model's texture, 4 the collision mesh, 5 and 6 the width and height, and 7 onward
        /// the animation entries. Any parse failure outside the per-entry try ends the whole file.
        /// </summary>
        public void ReadTextures(string file)
        {
            // One renderer serves every row and animation, and it is released when the method
            // ends.
            RenderTargetAnimation.RenderTargetAnimation renderTargetAnimation = new RenderTargetAnimation.RenderTargetAnimation();
            try
            {
                using (CSVReader reader = new CSVReader(file))
                {
                    string[] fields;

                    while ((fields = reader.GetCSVLine()) != null)
                    {
                        if (fields != null)
                        {
                            //Create texture data struct to hold info
                            ObjectTextureData textureInfo = new ObjectTextureData();
                            // bool.Parse accepts only "true" or "false" in any case; anything else
                            // throws and ends the read.
                            textureInfo.Is3D = bool.Parse(fields[0]);
                            textureInfo.TextureName = fields[1];
                            textureInfo.AniTextures = new Dictionary<AniState, List<Texture2D>>();
                            textureInfo.TextureInfo = new Dictionary<AniState, int[]>();
                            //If 3D, create model
                            if (!string.IsNullOrEmpty(fields[2]))
                            {
                                // The model loads only when column 2 is filled. Its texture goes
                                // into the shared TextureItems once per name, so later rows naming
                                // the same texture reuse that entry.
                                textureInfo.Model = DisplayManager.Content.Load<Model>(fields[2]);
                                textureInfo.ModelName = fields[2];
                                //Show model texture if not empty
                                if (fields.Count() > 3 && !string.IsNullOrEmpty(fields[3]))
                                {
                                    if (!DisplayManager.TextureItems.ContainsKey(fields[3]))
                                    {
                                        DisplayManager.TextureItems.Add(fields[3], DisplayManager.Content.Load<Texture2D>(fields[3]));
                                    }
                                    textureInfo.Texture = fields[3];
                                }
                            }
                            //Add Collision Mesh for this texture
                            if (fields.Count() > 4 && !string.IsNullOrEmpty(fields[4].Trim()) && !DisplayManager.CollisionMeshes.ContainsKey(fields[1]))
                            {
                                // The collision mesh is keyed by texture name, not model name, and
                                // the first row with a given name keeps its mesh.
                                DisplayManager.CollisionMeshes.Add(fields[1], DisplayManager.Content.Load<Model>(fields[4]));
                            }
                            //Used for setting model width, height for editor
                            if (fields.Count() > 6 && !string.IsNullOrEmpty(fields[5]) && !string.IsNullOrEmpty(fields[6]))
                            {
                                // Parsing uses Settings.Culture's number format, so the decimal
                                // separator follows that culture rather than the machine's.
                                textureInfo.Dimensions = new Vector2(float.Parse(fields[5], Settings.Culture.NumberFormat), float.Parse(fields[6], Settings.Culture.NumberFormat));
                            }
                            //Texture Animation Info
                            if (fields.Count() > 7)
                            {
                                // First pass: each entry is "State=a=b" or "State=a=b=c".
                                // "Walk=4=2" stores {4, 2, 0}, and "Walk=4=2=1" stores {4, 2, 1}.
                                // A repeated state keeps its first numbers. An entry with five or
                                // more parts has its state parsed but stores nothing. An unknown
                                // state name throws here, outside any inner try, and ends the
                                // whole file.
                                for (int i = 7; i < fields.Count(); i++)
                                {
                                    string[] animationFields = fields[i].Split('=');
                                    //Check if vertical for sprite sheet
                                    if (animationFields.Count() >= 3)
                                    {
                                        AniState animationState = (AniState)Enum.Parse(typeof(AniState), animationFields[0]);
                                        if (!textureInfo.TextureInfo.ContainsKey(animationState))
                                        {
                                            //Vertical image
                                            if (animationFields.Count() == 3)
                                            {
                                                int[] imageInfo = new int[3];
                                                imageInfo[0] = int.Parse(animationFields[1]);
                                                imageInfo[1] = int.Parse(animationFields[2]);
                                                textureInfo.TextureInfo.Add(animationState, imageInfo);
                                            }
                                            //Horizontal image
                                            if (animationFields.Count() == 4)
                                            {
                                                int[] ImageInfo = new int[] { int.Parse(animationFields[1]), int.Parse(animationFields[2]), int.Parse(animationFields[3]) };
                                                textureInfo.TextureInfo.Add(animationState, ImageInfo);
                                            }
                                        }
                                    }

                                }
                                //Load Animations for each texture type
                                for (int i = 7; i < fields.Count(); i++)
                                {
                                    // Second pass must follow the first, because it reads the row
                                    // count from TextureInfo. Errors here, such as a repeated
                                    // state's second Add, are caught per entry, and the remaining
                                    // entries still load.
                                    string[] animationFields = fields[i].Split('=');
                                    try
                                    {
                                        if (animationFields.Count() == 3 || animationFields.Count() == 4)
                                        {
                                            List<Texture2D> animationTextures = new List<Texture2D>();
                                            AniState animationState = (AniState)Enum.Parse(typeof(AniState), animationFields[0]);
                                            // Index 1 is the second number of the entry. It is the
                                            // count of frames rendered per direction.
                                            int rows = textureInfo.TextureInfo[animationState][1];
                                            //Player one animation textures
                                            for (int j = 0; j < rows; j++)
                                            {
                                                // Each row is rendered twice, unflipped in this loop
                                                // and flipped in the next. With rows = 2 the list is
                                                // [normal0, normal1, flipped0, flipped1], twice the
                                                // row count.
                                                animationTextures.Add(renderTargetAnimation.RenderAnimation(fields[1], animationState, j, SpriteEffects.None,Color.White, textureInfo));
                                            }
                                            //Player two animation textures                          
                                            for (int j = 0; j < rows; j++)
                                            {
                                                animationTextures.Add(renderTargetAnimation.RenderAnimation(fields[1], animationState, j, SpriteEffects.FlipHorizontally, Color.White, textureInfo));
                                            }

                                            textureInfo.AniTextures.Add(animationState, animationTextures);
                                        }
                                    }
                                    catch (Exception) { }


                                }
                            }
                            // A later row with the same texture name is still fully built and
                            // rendered, then dropped, so the first definition stays.
                            if (!DisplayManager.TextureData.ContainsKey(fields[1]))
                            {
                                DisplayManager.TextureData.Add(fields[1], textureInfo);
                            }
                        }

                    }
                }
                   
            }
            catch (Exception) { }
            renderTargetAnimation = null;
        }
        public void ReadForegrounds(string file)
        {
        }

        /// <summary>
        /// Reads the level map. The map is a grid: one row per map row, top first, and in each cell
        /// the Objects.csv id of what stands there, or nothing. Cell (col, row) is at world
        /// (0.42 * col, 2 - 0.42 * row, 0) and map location (col, row). The hero title H is the
        /// hero and his start, the checkpoint; each other title is built by its object type and
        /// move type, given a new id, and added to its item dictionary and collision tree.
        /// </summary>
        public void ReadMap(ref Camera camera, Vector3 cameraLookAt, string file)
        {
            // Power-ups, bad guys and the point total start empty for the new map. GameItems, the
            // collision trees and MaxID are not cleared here.
            DisplayManager.PowerUpItems = new Dictionary<int, IGameObject3D>();
            DisplayManager.BadGuys = new Dictionary<int, IGameObject3D>();
            DisplayManager.TotalPossiblePoints = 0;
            ReadGrid(file, AddMapItem);
        }

        /// <summary>
        /// Reads a map grid and hands each filled cell's trimmed title, column and row to addCell.
        /// A failure ends the read, as in the other tables.
        /// </summary>
        public static void ReadGrid(string file, Action<string, int, int> addCell)
        {
            try
            {
                using (CSVReader reader = new CSVReader(file))
                {
                    string[] fields;
                    // Row counts every line, and col counts every field, including empty ones.
                    // Blank lines and empty cells keep the spacing: in the line ",,H" the hero
                    // sits at column 2. An exception thrown by addCell also ends the read, and
                    // cells already added stay.
                    for (int row = 0; (fields = reader.GetCSVLine()) != null; row++)
                    {
                        for (int col = 0; col < fields.Length; col++)
                        {
                            if (!string.IsNullOrEmpty(fields[col]))
                                addCell(fields[col].Trim(), col, row);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        public static Vector3 CellPosition(int col, int row)
        {
            // Cells are 0.42 world units apart, and row 0 sits at y = 2 with y falling downward.
            // Column 3, row 5 gives (1.26, -0.1, 0).
            return new Vector3(0.42f * col, 2f - 0.42f * row, 0f);
        }

        private void AddMapItem(string title, int col, int row)
        {
            Vector3 position = CellPosition(col, row);
            // The id is taken before the lookup. Every cell uses one up, including the hero and a
            // title that then fails the lookup.
            int id = ++LevelController.MaxID;
            // The lookup comes before the hero check, so "H" must have a Models entry too.
            ModelSettings model = DisplayManager.Models[title];

            if (title == "H")
            {
                // The hero goes into no dictionary or collision tree; it is kept only in
                // LevelController.Player.
                LevelController.Player = new Hero();
                LevelController.Player.HeroInit(position, id, title);
                DisplayManager.CheckPoint = position;
                return;
            }

            // The boss title B1 is the level's boss; its death gives 100000 points.
            if (title == "B1")
            {
                LevelController.Boss = new Boss1();
                LevelController.Boss.MapLocation = new Vector2(col, row);
                LevelController.Boss.InitializeData(position, id, 1f, title);
                DisplayManager.TotalPossiblePoints += 100000;
                return;
            }

            switch (model.Type)
            {
                // Power-up types go into PowerUpItems under GroupType.PowerUps. A key records
                // KeyLocation and adds no points. A heart adds none either. Every other power-up
                // adds its Health, read after Place has initialized the tile.
                case ObjectType.PowerUp:
                case ObjectType.RotateYKey:
                case ObjectType.RotateYPoints:
                    PowerUpTile powerUp = new PowerUpTile();
                    Place(powerUp, title, col, row, id, DisplayManager.PowerUpItems, LevelController.CollisionTree, GroupType.PowerUps);
                    if (model.Type == ObjectType.RotateYKey)
                        DisplayManager.KeyLocation = position;
                    else if (model.PlatformMoveType != PlatformMoveType.Heart)
                        DisplayManager.TotalPossiblePoints += (int)powerUp.Health;
                    return;
            }

            switch (model.PlatformMoveType)
            {
                case PlatformMoveType.MoveHorizontal:
                case PlatformMoveType.MoveWave:
                case PlatformMoveType.MoveFish:
                case PlatformMoveType.MoveFrog:
                case PlatformMoveType.Follower:
                case PlatformMoveType.MoveHorizontalShoot:
                case PlatformMoveType.MoveVertical:
                    // A moving type counts as an enemy only when its object type is Other.
                    // Otherwise break falls through to the static tile below: a MoveHorizontal row
                    // typed Door becomes a TextureTile and sets DoorLocation.
                    if (model.Type != ObjectType.Other)
                        break;
                    // Walkers give 100 points when killed, shooters 200.
                    AGameObject enemy;
                    if (model.PlatformMoveType == PlatformMoveType.MoveHorizontalShoot || model.PlatformMoveType == PlatformMoveType.MoveVertical)
                    {
                        enemy = new ShooterBadGuy();
                        DisplayManager.TotalPossiblePoints += 200;
                    }
                    else
                    {
                        enemy = new BadGuyWalk();
                        DisplayManager.TotalPossiblePoints += 100;
                    }
                    // Enemies get their own dictionary and collision tree, apart from static items
                    // and power-ups.
                    Place(enemy, title, col, row, id, DisplayManager.BadGuys, LevelController.BadGuyCollisionTree, GroupType.Moving);
                    return;
            }

            // Every title not handled above becomes a static TextureTile under GroupType.Normal.
            Place(new TextureTile(), title, col, row, id, DisplayManager.GameItems, LevelController.CollisionTree, GroupType.Normal);
            if (model.Type == ObjectType.Door)
                DisplayManager.DoorLocation = position;
        }

        /// <summary>
        /// Builds item in its cell and adds it to its dictionary and collision tree. The map
        /// location comes first, since Initialize makes the rectangle from it.
        /// </summary>
        private static void Place(AGameObject item, string title, int col, int row, int id, Dictionary<int, IGameObject3D> items, QuadTree<IdObject> tree, GroupType group)
        {
            item.MapLocation = new Vector2(col, row);
            item.InitializeData(CellPosition(col, row), id, 1f, title);
            // Dictionary.Add throws on an existing id, which ReadGrid catches, ending the read.
            items.Add(id, item);
            // The tree entry carries the same id as the dictionary entry, which links a collision
            // hit back to its item.
            tree.Add(new IdObject { Id = id, Rect = item.Rect, Type = group, Title = title });
        }

        /// <summary>
        /// Reads the background map, a grid laid out as the level map, into
        /// DisplayManager.BackgroundGameItems.
        /// </summary>
        public void ReadBackgrounds(string file, int level)
        {
            ReadGrid(file, (title, col, row) =>
            {
                BackgroundTextureTile background = new BackgroundTextureTile();
                background.MapLocation = new Vector2(col, row);
                // MaxID is incremented before InitializeData and read again as the key, so the
                // tile's id and its key match. Background ids come from the same counter as map
                // items. Backgrounds get no collision tree entry.
                background.InitializeData(CellPosition(col, row), ++LevelController.MaxID, 1f, title);
                DisplayManager.BackgroundGameItems.Add(LevelController.MaxID, background);
            });
        }

        /// <summary>
        /// Each row is handed whole to ModelSettings.Read. The result is stored under its MapId,
        /// and later map cells look titles up by that key.
        /// </summary>
        public void ReadObjects(string file)
        {
            try
            {
                using (CSVReader reader = new CSVReader(file))
                {
                    string[] fields;
                    while ((fields = reader.GetCSVLine()) != null)
                    {
                        // A row whose first column is already a key is skipped, so the first
                        // definition stays. An Add whose MapId already exists throws and ends the
                        // read.
                        if (fields != null && !DisplayManager.Models.ContainsKey(fields[0]))
                        {
                            ModelSettings settings = new ModelSettings();
                            settings.Read(fields);
                            DisplayManager.Models.Add(settings.MapId, settings);
                        }
                    }

                }
            }
            catch (Exception) { }

        }

        /// <summary>
        /// walkBoundaries is replaced by every field of exactly four '|' parts, so the last such
        /// field counts; other fields leave it as it is.
        /// </summary>
        public void ReadBoundaries(ref WalkBoundaries walkBoundaries,string file)
        {
            try
            {
                using (CSVReader reader = new CSVReader(file))
                {
                    string[] fields;
                    while ((fields = reader.GetCSVLine()) != null)
                    {
                        if (fields != null)
                        {
                            for (int i = 0; i < fields.Length; i++)
                            {
                                // "0|10|-5|20" gives up 0, down 10, left -5 and right 20. Fields
                                // without exactly four parts are ignored.
                                string[] boundaryFields = fields[i].Split('|');

                                if (boundaryFields.Count() == 4)
                                {
                                    // Limits are written straight into the caller's variable. If a
                                    // later int.Parse fails, the caller keeps a partly set value,
                                    // with the earlier limits filled in.
                                    walkBoundaries = new WalkBoundaries();
                                    walkBoundaries.UpLimit = int.Parse(boundaryFields[0]);
                                    walkBoundaries.DownLimit = int.Parse(boundaryFields[1]);
                                    walkBoundaries.LeftLimit = int.Parse(boundaryFields[2]);
                                    walkBoundaries.RightLimit = int.Parse(boundaryFields[3]);
                                }
                            }
                        }
                    }
                    
                }
            }
            catch (Exception) { }
        }
    }
}
