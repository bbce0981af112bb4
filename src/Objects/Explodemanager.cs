/*
 * Keeps up to 20 bursts in a fixed ring. AddItem writes into the next slot and wraps to slot 0
 * after the last, overwriting the oldest burst. Update and Draw walk every slot and skip empty
 * ones; Update also skips bursts flagged IsFinallyDead, but Draw still draws them.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MysticMayhem;

namespace MysticMayhem.Objects
{
    public class ExplodeManager : Explode
    {
        public Explode[] Childs;

        /// <summary>
        /// Slot the next AddItem writes; after slot 19 it wraps back to 0.
        /// </summary>
        private int currentPosition;

        public ExplodeManager()
        {
            currentPosition = 0;
            Childs = new Explode[20];
        }
        public void Update(GameTime gameTime, Camera camera)
        {
            for (int i = 0; i < Childs.Count(); i++)
            {
                if (Childs[i] != null && !Childs[i].IsFinallyDead)
                {
                    Childs[i].Update(gameTime,camera,true);
                }
            }
        }

        public void Draw(GameTime gameTime, Camera camera)
        {
            for (int i = 0; i < Childs.Count(); i++)
            {
                if (Childs[i] != null)
                {
                    Childs[i].Draw(gameTime, camera);
                }
            }
        }

        /// <summary>
        /// Reports the array length, 20, not how many slots are filled.
        /// </summary>
        public int Count
        {
            get
            {
                return Childs.Count();
            }
        }

        public void AddItem(Explode explodeItem)
        {
                if (currentPosition > Childs.Count() - 1)
                {
                    currentPosition = 0;
                }

                Childs[currentPosition] = explodeItem;

                currentPosition++;
        }

    }
}
