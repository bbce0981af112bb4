/*
 * Holds one game object's settings, which Read fills from a row of text fields; the properties
 * only expose the fields. Read takes columns by position: columns 0 to 12 are always indexed, so
 * the array needs at least 13 entries, while columns 13 to 16 are read only when present. An empty
 * column leaves its field as it was, so a reused instance keeps its earlier values. Numbers are
 * parsed with Settings.Culture's number format, and a HotLava row can also load an Effect into the
 * shared DisplayManager.EffectData.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Linq;

namespace MysticMayhem
{

    public class ModelSettings
    {
        private string _mapId;

        private string _modelName;
        private string _displayName;
        private int _health;
        private int _maxHealth;

        private ObjectType _type;
        private float _moveSpeed;
        private float _hitRange;
        private int _hitPoints;
        private float _idleRange;

        private bool _isVisible;
        private bool _is3D;
        private string _facing;
        private PlatformMoveType _platformMoveType;
        /// <summary>
        /// Min, Max and Speed come only from the optional columns 13 to 15. When those columns are
        /// missing, the fields keep their current value, which is 0 for a new instance.
        /// </summary>
        private float _min;
        private float _max;
        private float _speed;

        public string MapId
        {
            get { return _mapId; }
            set { _mapId = value; }
        }

        public string ModelName
        {
            get { return _modelName; }
            set { _modelName = value; }
        }
        
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public int Health
        {
            get { return _health; }
            set { _health = value; }
        }

        public int MaxHealth
        {
            get { return _maxHealth; }
            set { _maxHealth = value; }
        }

        public ObjectType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public float MoveSpeed
        {
            get { return _moveSpeed; }
            set { _moveSpeed = value; }
        }

        public float HitRange
        {
            get { return _hitRange; }
            set { _hitRange = value; }
        }

        public int HitPoints
        {
            get { return _hitPoints; }
            set { _hitPoints = value; }
        }

        public float IdleRange
        {
            get { return _idleRange; }
            set { _idleRange = value; }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        public bool Is3D
        {
            get { return _is3D; }
            set { _is3D = value; }
        }

        public string Facing
        {
            get { return _facing; }
            set { _facing = value; }
        }

        public PlatformMoveType PlatformMoveType
        {
            get { return _platformMoveType; }
            set { _platformMoveType = value; }
        }

        public float Min
        {
            get { return _min; }
            set { _min = value; }
        }

        public float Max
        {
            get { return _max; }
            set { _max = value; }
        }

        public float Speed
        {
            get { return _speed; }
            set { _speed = value; }
        }

        public void Read(string[] data)
        {
            // Text columns are trimmed before use. int.Parse, float.Parse and bool.Parse throw on
            // text they cannot read, and Read catches none of those, so one bad number stops the
            // rest of the row.
            if (!string.IsNullOrEmpty(data[0]))
            {
                this._mapId = data[0].Trim();
            }

            if (!string.IsNullOrEmpty(data[1]))
            {
                this._modelName = data[1].Trim();
            }

            if (!string.IsNullOrEmpty(data[2]))
            {
                this._displayName = data[2].Trim();
            }

            if (!string.IsNullOrEmpty(data[3]))
            {
                // Health and max health both start at the column 3 value; for example, "12" sets
                // each to 12.
                this._health = this._maxHealth = int.Parse(data[3].Trim(), Settings.Culture.NumberFormat);
            }

            if (!string.IsNullOrEmpty(data[4]))
            {
                try
                {
                    // Enum.IsDefined with a string needs an exact, case-sensitive name match, so
                    // text such as "staticshooter", or a name with surrounding spaces, leaves
                    // _type unchanged. The catch assigns StaticShooter only when one of these
                    // calls throws.
                    if (Enum.IsDefined(typeof(ObjectType), data[4]))
                    {
                        this._type = (ObjectType)Enum.Parse(typeof(ObjectType), data[4], true);
                    }
                }
                catch (Exception)
                {
                    this._type = ObjectType.StaticShooter;
                }
            }

            if (!string.IsNullOrEmpty(data[5]))
            {
                this._moveSpeed = float.Parse(data[5].Trim(), Settings.Culture.NumberFormat);
            }

            if (!string.IsNullOrEmpty(data[6]))
            {
                this._hitRange = float.Parse(data[6].Trim(), Settings.Culture.NumberFormat);
            }

            if (!string.IsNullOrEmpty(data[7]))
            {
                this._idleRange = float.Parse(data[7].Trim(), Settings.Culture.NumberFormat);
            }

            if (!string.IsNullOrEmpty(data[8]))
            {
                this._isVisible = bool.Parse(data[8].Trim());
            }

            if (!string.IsNullOrEmpty(data[9]))
            {
                this._hitPoints = int.Parse(data[9].Trim(), Settings.Culture.NumberFormat);
            }

            if (!string.IsNullOrEmpty(data[10]))
            {
                // Facing and Is3D use the raw column, without the trimming the earlier columns
                // get.
                this._facing = data[10];
            }

            if (!string.IsNullOrEmpty(data[11]))
            {
                this._is3D = bool.Parse(data[11]);
            }

            if (!string.IsNullOrEmpty(data[12]))
            {
                try
                {
                    // The same exact-name rule as the object type applies here. A call that throws
                    // falls back to PlatformMoveType.None.
                    if (Enum.IsDefined(typeof(PlatformMoveType), data[12]))
                    {
                        this._platformMoveType = (PlatformMoveType)Enum.Parse(typeof(PlatformMoveType), data[12], true);
                    }
                }
                catch (Exception)
                {
                    this._platformMoveType = PlatformMoveType.None;
                }
            }

            if (data.Count() > 13)
            {
                if (!string.IsNullOrEmpty(data[13]))
                {
                    this._min = float.Parse(data[13], Settings.Culture.NumberFormat);
                }
            }

            if (data.Count() > 14)
            {
                if (!string.IsNullOrEmpty(data[14]))
                {
                    this._max = float.Parse(data[14], Settings.Culture.NumberFormat);
                }
            }

            if (data.Count() > 15)
            {
                if (!string.IsNullOrEmpty(data[15]))
                {
                    this._speed = float.Parse(data[15], Settings.Culture.NumberFormat);
                }
            }

            if (data.Count() > 16)
            {
                // Column 16 matters only for HotLava. The platform type must already be set, from
                // column 12 of this Read or an earlier one, because it is checked here.
                if (this._platformMoveType == PlatformMoveType.HotLava)
                {
                    // Effects are cached per model name in the shared dictionary. The first
                    // HotLava row for a name loads its Effect, and later rows with that name keep
                    // it even if they name a different asset.
                    if (!string.IsNullOrEmpty(data[16]) && !DisplayManager.EffectData.ContainsKey(this._modelName))
                    {
                        DisplayManager.EffectData.Add(this._modelName, DisplayManager.Content.Load<Effect>(data[16]));
                    }
                }
            }
        }


    }
}
