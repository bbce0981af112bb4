/*
 * Keeps up to twenty floating text labels in a fixed ring of slots and drives them each frame.
 * AddItem writes into the next slot and wraps to the first, so the oldest label is overwritten.
 * Update and Draw walk every slot and forward only to labels that are present and not finally
 * dead. The enumerators and GetArray expose this same array, empty slots included.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MysticMayhem.Objects
{
    public class TextManager : TextItem, IEnumerable<TextItem>
    {
        public TextItem[] Childs;
        private int currentPosition;

        public TextManager()
        {
            currentPosition = 0;
            Childs = new TextItem[20];
        }

        public void Update(Microsoft.Xna.Framework.GameTime gameTime, Camera camera)
        {
            for (int i = 0; i < Childs.Count(); i++)
            {
                if (Childs[i] != null)
                {
                    if (!Childs[i].IsFinallyDead)
                    {
                        Childs[i].Update(gameTime, camera, true);
                    }
                }
            }
        }

        public void Draw(Microsoft.Xna.Framework.GameTime gameTime, Camera camera)
        {
            for (int i = 0; i < Childs.Count(); i++)
            {
                if (Childs[i] != null)
                {
                    if (!Childs[i].IsFinallyDead)
                    {
                        Childs[i].Draw(gameTime, camera);
                    }
                }
            }
        }

        /// <summary>
        /// Reports the slot count, twenty, not the number of labels held.
        /// </summary>
        public int Count
        {
            get { return Childs.Count(); }
        }

        /// <summary>
        /// Past the last index the cursor wraps to zero, so the twenty-first item replaces slot 0
        /// whether or not that label has finished.
        /// </summary>
        public void AddItem(TextItem textItem)
        {
            if (currentPosition > (Childs.Count() - 1))
                currentPosition = 0;

            Childs[currentPosition] = textItem;
            currentPosition++;
        }

        public IEnumerator<TextItem> GetEnumerator()
        {
            return ((IEnumerable<TextItem>)Childs).GetEnumerator();
        }

        public TextItem[] GetArray()
        {
            return Childs;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Childs.GetEnumerator();
        }
    }
}
