using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace MysticMayhem
{
    /// <summary>
    /// The first screen: sets up the shared ContentManager, reads the texture and animation table
    /// into DisplayManager.TextureData, then hands over to the splash screen.
    /// </summary>
    public class TextureLoading : Screen
    {
        public TextureLoading(bool isPopup)
        {
            IsPopup = isPopup;
        }

        public override void LoadContent()
        {
            DisplayManager.Content = new ContentManager(DisplayManager.Game.Services, "Content");
            // The animation frames are rendered with DisplayManager.SpriteBatch, so this runs on
            // the game thread after DisplayManager has loaded.
            new LevelReader().ReadTextures(DisplayManager.Content.RootDirectory + "\\LevelData\\ModelData\\Textures.csv");
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            DisplayManager.AddScreen(new Initialize());
            DisplayManager.RemoveScreen(this);
        }
    }
}
