/*
 * Spawns a stone projectile at stoneSlot's origin, aimed at the mammoth AI's target. It carries
 * physical damage built from the given damage, entity and hit power.
 */
using UnityEngine;

namespace EntityManager
{
    public class MammothStoneAttack : CustomActionEvent
    {
        public ThrowProjectile stonePrefab;
        public Transform stoneSlot;
        public MammothAI ai;

        public override void CustomAction(int damage, Entity entity, HitPower hitpower)
        {
            ThrowProjectile proj = Instantiate(stonePrefab, stoneSlot);
            proj.transform.localPosition = Vector3.zero;
            proj.target = ai.Target;
            proj.damageInfo = DamageInfoFactory.Create(damage, DamageType.Physical, entity, hitpower, null);
        }
    }
}
