namespace EntityManager
{
    /// <summary>
    /// What the active controller wants the body to show; the Spine bridges map each state to an
    /// animation.
    /// </summary>
    public enum AnimationState
    {
        None,
        Idle,
        Walk,
        BackWalk,
        Run,
        BackRun,
        Sprint,
        Slide,
        Jump,
        Airborne,
        Fall,
        FallEnd,
        ShortFallImpact,
        LongFallImpact,
        Crouch,
        Sleep,
        Sit,
        Stand,
        Hurt,
        Knockback,
        KnockbackEnd,
        Death,
        Attack,
        Mine,
        Plowing,
        Watering,
        HarvestUp,
        HarvestDown,
        Backstep,
        BackStepEnd,
        Frontstep,
        Preparation,
        Graze,
        Peck,
        Fly,
        FlyUp,
        FlapWings
    }
}
