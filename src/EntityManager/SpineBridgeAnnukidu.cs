/*
 * Drives the Annukidu's Spine skeleton from entity events. The state machine sets base motion on
 * track 0, while PlayAnimation, the hit flash and RemoveAnimation use track 1 above it. Start
 * hooks the animation-state, Spine event, damage and death handlers, after the base Awake has
 * found the skeleton. The intro energy effect, SetEffectStrength and the death dissolve write
 * _Blend, _DissolveBlend and _Alpha on the first renderer only. Once HP is zero, state changes are
 * ignored so the death pose is kept.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager {
public class SpineBridgeAnnukidu : SpineBridge, IVisibleRefresh {
    public MobAttackController attackController;
    public SFX footstep;
    public ParticleSystem aura;

    /// <summary>
    /// A separate block from the base class's private one, used only by this class's first-renderer
    /// effects.
    /// </summary>
    private MaterialPropertyBlock propBlock;

    protected override void Awake() {
        base.Awake();
        propBlock = new MaterialPropertyBlock();
    }

    protected void Start() {
        entity.ChangeAnimationState += AnimationStateChanged;
        skeleton.state.Event += OnEvent;
        entity.Damaged += Damaged;
        entity.Death += Death;
        entity.RegisterVisibleRefresh(this);
    }

    public void Refresh() {
        skeleton.skeleton.SetBonesToSetupPose();
        // Flips when the last faced direction is positive with an inverted direction, or negative
        // without one; a zero direction never flips.
        if (entity.invertedDirection? (entity.LastFacedDirection > 0) : (entity.LastFacedDirection < 0)) {
        	skeleton.skeleton.FlipX = true;
        	return;
        }
        skeleton.skeleton.FlipX = false;
    }

    /// <summary>
    /// Defaults time to 0 rather than -1 and treats negative times as 0. For a non-looping clip
    /// with time 0, the empty entry is queued after duration plus 0.05: a 1.2 s clip clears at 1.25
    /// s and returns 1.25. A looping clip with time 0 queues the empty entry 100000 s out and
    /// returns 0. With a positive time the empty entry waits that long, yet the return is still the
    /// duration plus 0.05.
    /// </summary>
    public override float PlayAnimation(string animName, bool hideMainHand = false, bool loop = false, float time = 0f) {
    	float deltaT = 0;
    	if (time < 0)
    		time = 0;
    	// If 'time' == 0 => Infinity (computed as 100000f), else time
    	if (time == 0)
    		deltaT = 100000;
    	else
    		deltaT = time;

      	Spine.TrackEntry trackEntry = skeleton.state.SetAnimation(1, animName, loop);
        skeleton.state.AddEmptyAnimation(1, 0.001f, loop ? deltaT : (time == 0) ? trackEntry.animation.duration + 0.05f : deltaT);
        
        if (loop && time == 0)
        	return 0; 

        return trackEntry.animation.duration + 0.05f;
    }

    private void OnEvent(Spine.TrackEntry trackEntry, Spine.Event e) {
		// Distance is measured for every Spine event but used only by footsteps, where it is
		// passed to the shake with 5 added.
		float distanceToPlayer = Vector3.Distance(transform.position, GameManager.Instance.player.transform.position);
        if (e.Data.Name.Equals("footstep", System.StringComparison.OrdinalIgnoreCase)) {
            GameManager.Instance.CamTrack.ShakeBigFootstep(distanceToPlayer + 5);
            AudioManager.Instance.SpawnAndPlay(footstep, transform);
        }
    }

    public override bool IsExecutingAnimation() {
        return skeleton.state.GetCurrent(1) != null;
    }

    public void PlayIntro() {
        // The intro plays once on track 0 and then idle loops, while the coroutine animates the
        // shader alongside it.
        skeleton.state.SetAnimation(0, "intro", false);
        skeleton.state.AddAnimation(0, "idle", true, 0);
        StartCoroutine(CosmicEnergyIntro());
    }

    public void SetEffectStrength(float value) {
        // Sets _Blend on the first renderer only, overwriting whatever the intro coroutine last
        // wrote.
        renderers[0].GetPropertyBlock(propBlock);
        propBlock.SetFloat("_Blend", value);
        renderers[0].SetPropertyBlock(propBlock);
    }

    IEnumerator CosmicEnergyIntro() {
        renderers[0].GetPropertyBlock(propBlock);
        float blend = 15f;
        propBlock.SetFloat("_Blend", blend);
        renderers[0].SetPropertyBlock(propBlock);
        float speed = 6f;
        // Blend falls from 15 at a speed that starts at 6 and shrinks by 30% of itself per second.
        // Speed is floored at 0.2 and pinned to 0.2 once blend is at or below 1. The loop stops
        // below 0.35, and the lines after it write exactly 0.35.
        while (blend > 0.35f) {
            yield return null;
            blend -= Time.deltaTime * speed;
            speed -= Time.deltaTime * speed * 0.3f;
            if (speed < 0.2f || blend <= 1) speed = 0.2f;
            propBlock.SetFloat("_Blend", blend);
            renderers[0].SetPropertyBlock(propBlock);
        }

        propBlock.SetFloat("_Blend", 0.35f);
        renderers[0].SetPropertyBlock(propBlock);
    }

    public override void RemoveAnimation() {
        skeleton.state.SetEmptyAnimation(1, 0.2f);
    }

    protected void Damaged(object sender, DamageInfoEventArgs args) {
        Spine.TrackEntry trackEntry = skeleton.state.SetAnimation(1, "hit bright", false);
        // Track 1 is cleared outright once the flash's duration has elapsed, whatever entry it
        // holds at that moment.
        StartCoroutine(DoRemoveAnimation(trackEntry.animation.duration));
    }

    IEnumerator DoRemoveAnimation(float delay) {
    	yield return new WaitForSeconds(delay);
    	skeleton.state.ClearTrack(1);
    }

    protected void Death(object sender, DamageInfoEventArgs args) {
        skeleton.state.SetAnimation(0, "idle", false);

        aura.Stop();
        
        StartCoroutine(DeathBlend());
    }

    IEnumerator DeathBlend() {
    	float blend = 0f;
        float dissolveBlend = 24f;
        float alpha = 1;
        // Runs for 15 seconds. _Blend climbs 1 per second to 15, _DissolveBlend drops 8 per second
        // from 24 to about -96, and alpha falls 0.1 per second, reaching 0 after 10 s. The final
        // write sets alpha to exactly 0.
        while (blend < 15f) {
            renderers[0].GetPropertyBlock(propBlock);
            propBlock.SetFloat("_Blend", blend);
            propBlock.SetFloat("_DissolveBlend", dissolveBlend);
            propBlock.SetFloat("_Alpha", alpha);
            renderers[0].SetPropertyBlock(propBlock);
            blend += Time.deltaTime;
            dissolveBlend -= Time.deltaTime * 8f;
            alpha -= Time.deltaTime * 0.1f;
            if (alpha < 0) alpha = 0;
            yield return null;
        }

        renderers[0].GetPropertyBlock(propBlock);
        propBlock.SetFloat("_Alpha", 0);
        renderers[0].SetPropertyBlock(propBlock);
    }
    
    protected void AnimationStateChanged(object sender, AnimationEventArgs args) {
        // Skipped after death so that state events do not replace the pose set by Death.
        if (entity.EntityInfo.CurrentHp <= 0)
            return;
        switch (args.State) {
        case AnimationState.Idle:
            skeleton.state.SetAnimation(0, "idle", true);
            return;
        case AnimationState.Walk:
        // Run has no clip of its own and reuses the walk loop; states not listed leave track 0
        // unchanged.
        case AnimationState.Run:
            skeleton.state.SetAnimation(0, "walk", true);
            return;
        case AnimationState.Jump:
            skeleton.state.SetAnimation(0, "jump", false);
            return;
        case AnimationState.Attack:
            skeleton.state.SetAnimation(0, attackController.CurrentMobAttack.animationName, false);
            return;
        }
    }
}
}
