namespace MysticMayhem
{
    /// <summary>
    /// Animation states. The texture table names them exactly (Enum.Parse), so each name is also
    /// a data-file word. The Gun states are the shooting variants that Util.SetGunState picks.
    /// </summary>
    public enum AniState
    {
        Idle,
        Walk,
        Jump,
        Fall,
        SkyFall,
        Climb,
        ClimbIdle,
        SleepIdle,
        Hit,
        Dead,
        Explode,
        Resurrect,
        Recieve,
        Intro,
        GunShoot,
        Smoke,
        OnFire,
        IdleGun,
        WalkGun,
        JumpGun,
        FallGun,
        SkyFallGun,
        ClimbGun,
        ClimbIdleGun,
        HitGun,
        ExplodeGun,
        armSide,
        armFPS,
        star,
        star2,
        star3
    }

    /// <summary>
    /// Collision behaviour of a map object, read from Objects.csv column 4. Other is the default
    /// for an unknown name.
    /// </summary>
    public enum ObjectType
    {
        Other,
        Player,
        Background,
        TextEffect,
        PowerUp,
        Ladder,
        Door,
        CheckPoint,
        Trigger,
        Lava,
        InvisibleLava,
        PlatformSpikes,
        PlatformSpikesLeft,
        PlatformSpikesRight,
        MovePlatformX,
        MovePlatformY,
        UserMovePlatformLeft,
        UserMovePlatformRight,
        Rotate,
        RotateKill,
        RotatePendKill,
        RotateYKey,
        RotateYPoints,
        MoveableLavaBall,
        Wind,
        StaticShooter
    }

    /// <summary>
    /// Movement handler of an object, read from Objects.csv column 12; None when absent.
    /// </summary>
    public enum PlatformMoveType
    {
        None,
        MoveHorizontal,
        MoveVertical,
        Smash,
        RotatePendKill,
        Rotate,
        RotateKill,
        RotateKillMoveOrbit,
        RotateKillMove,
        RotateKillMoveOrbitLarge,
        MoveableLavaBall,
        RotateY,
        Fall,
        Jump,
        VerticalShoot,
        LeftShoot,
        RightShoot,
        MoveAngleLeft,
        MoveAngleRight,
        HotLava,
        JumpingLava,
        ProjectileSlow,
        ProjectileFast,
        ProjectileExplode,
        ProjectileAngle,
        Type1,
        Type2,
        Type3,
        Heart,
        MoveHorizontalShoot,
        MoveWave,
        MoveFish,
        MoveFrog,
        Follower
    }

    /// <summary>
    /// Image movement of a map row (column 8); the maps leave it empty.
    /// </summary>
    public enum ImageMovement
    {
    }

    public enum MenuStates
    {
        Start,
        Resume,
        OnePlayerGame,
        TwoPlayerGame,
        SurvivalMode,
        Instructions,
        Credits,
        Options,
        Exit,
        AreYouSure,
        QuitCurrentGame,
        Purchase,
        Sorry,
        RestartLevel,
        MusicVolume,
        EffectVolume,
        ControllerVibrate,
        ClearMem
    }

    /// <summary>
    /// Only Begin and End have a video; the others start the level at once.
    /// </summary>
    public enum VideoType
    {
        None,
        Begin,
        End,
        Intro1,
        Intro2,
        Kip,
        Karma
    }

    /// <summary>
    /// Grade of a level; N is a level with no result yet.
    /// </summary>
    public enum Rating
    {
        N
    }

    public enum TextDisplayType
    {
    }

    public enum MovieActionType
    {
    }

    public enum TextAlignment
    {
    }

    public enum ImageAlignment
    {
    }
}
