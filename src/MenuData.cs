/*
 * Two plain data holders. MenuData pairs a menu label with a MenuStates value. LevelSelectData
 * records a level's map position, camera offset, completion and boss flags, and its score with
 * percent, rating and date.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Xml.Serialization;

namespace MysticMayhem
{
    public class MenuData
    {
        /// <summary>
        /// A public parameterless constructor, which XmlSerializer needs to create instances.
        /// </summary>
        public MenuData()
        {
        }

        public MenuData(string stateText, MenuStates state)
        {
            this.StateText = stateText;
            this.State = state;
        }

        public string StateText { get; set; }
        public MenuStates State { get; set; }
    }

    public class LevelSelectData
    {
        public Vector3 mapLocation { get; set; }
        public Vector3 eyeOffSet { get; set; }
        public int levelNumber { get; set; }
        public bool isCompleted { get; set; }
        public bool isBoss { get; set; }
        public string rating { get; set; }
        public float scorePercent { get; set; }
        public Decimal levelScore { get; set; }
        public DateTime scoreDate { get; set; }
    }
}
