/*
 * Builds the static prefabs, materials, buffs and damage type that the skill states reach through
 * "using static Skarner.Prefabs". CreatePrefabs clones game assets loaded by Addressables path,
 * and mod assets loaded with Assets.Load, then edits and registers the clones. It works in order:
 * later prefabs are cloned from earlier ones. The three ground decals come from
 * jumpImpactDecalEffect, and boulderMuzzleEffect comes from quakeEffect. quakeDMG is reserved
 * before the boulder's damage combo uses it. Every field stays null until CreatePrefabs has run,
 * so it must finish before Primary, RockThrow or Secondary read any of them.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

using RoR2;
using R2API;
using UnityEngine.Networking;
using ThreeEyedGames;
using Rewired.ComponentControls.Effects;
using RoR2.Audio;
using RoR2.Projectile;

namespace Skarner
{
    class Prefabs
    {
        /// <summary>
        /// Filled only by CreatePrefabs; the skill states read these fields directly, so none may
        /// be used before it runs.
        /// </summary>
        public static GameObject boulderProjectileGhost;
        public static GameObject boulderProjectile;
        public static GameObject clawHitEffect;
        public static GameObject quakeHitEffect;
        public static GameObject quakeEffect;
        public static GameObject dashEffect;
        public static GameObject boulderMuzzleEffect;
        public static GameObject jumpImpactDecalEffect;
        public static GameObject boulderPickupDecalEffect;
        public static GameObject impactDecalEffect;
        public static GameObject shieldEffect;
        public static GameObject slashFXR;
        public static GameObject slashFXL;
        public static GameObject impaleEffect;
        public static GameObject slamEffect;

        public static Material impaledInner;
        public static Material impaledOuter;

        public static BuffDef quake;
        public static BuffDef dmgBuff;
        public static RuntimeAnimatorController baseAnimator;
        public static RuntimeAnimatorController skinAnimator;

        /// <summary>
        /// Reserved once in CreatePrefabs; it is added to the boulder projectile's damage combo and
        /// to the blast in Secondary.
        /// </summary>
        public static DamageAPI.ModdedDamageType quakeDMG;

        internal static void CreatePrefabs()
        {
            baseAnimator = Assets.Load<RuntimeAnimatorController>("animator");
            skinAnimator = Assets.Load<RuntimeAnimatorController>("skin03Animator");

            quake = Utils.NewBuffDef("Quake", true, false, Assets.Load<Sprite>("passive"), Color.white);
            dmgBuff = Utils.NewBuffDef("Impale", false, false, Assets.Load<Sprite>("special"), Color.white);

            // The Material copy constructor gives a separate material, so the tint and alpha
            // changes below leave the game's shared revealed-effect material untouched.
            impaledInner = new Material(Load<Material>("RoR2/Base/Common/matRevealedEffect.mat"));
            impaledInner.SetColor("_TintColor", new Color32(255, 82, 42, 255));
            impaledInner.SetTexture("_RemapTex", null);
            impaledInner.SetFloat("_AlphaBias", 1.65f);

            // Also a copy, so clearing _MainTex and boosting the tint affects only this mod's
            // material.
            impaledOuter = new Material(Load<Material>("RoR2/Base/BurnNearby/matOnHelfire.mat"));
            impaledOuter.SetTexture("_MainTex", null);
            impaledOuter.SetColor("_TintColor", Color.red);
            impaledOuter.SetFloat("_Boost", 12f);
            impaledOuter.SetFloat("_AlphaBias", 1);

            slamEffect = Instantiate(Load<GameObject>("RoR2/Base/Parent/ParentSlamEffect.prefab"), "SlamEffect", false);
            // Hierarchy scaling makes each particle system follow its parents' transform scale, so
            // the scale passed in EffectData (mult in Secondary) resizes the whole slam.
            foreach (ParticleSystem ps in slamEffect.GetComponentsInChildren<ParticleSystem>())
            {
                ParticleSystem.MainModule main = ps.main;
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }
            Utils.RegisterEffect(slamEffect, 0.4f, "", true, true, true);

            impaleEffect = Instantiate(Assets.Load<GameObject>("ImpaleEffect"), "ImpaleEffect", false);
            Utils.RegisterEffect(impaleEffect, 0.4f, "", false, true, true);

            shieldEffect = Instantiate(Assets.Load<GameObject>("ReflectShield"), "ShieldEffect", false);
            // Instantiated as a copy, so the tint, ramp and cloud texture below do not change the
            // game's own defense matrix material.
            Material shieldMat = UnityEngine.Object.Instantiate<Material>(Load<Material>("RoR2/Base/Engi/matDefenseMatrix.mat"));
            shieldMat.SetColor("_TintColor", new Color32(255, 204, 120, 255));
            shieldMat.SetTexture("_RemapTex", Assets.Load<Texture2D>("shieldRamp"));
            shieldMat.SetTexture("_Cloud1Tex", Load<Texture2D>("RoR2/Base/Imp/texImpSwipeMask.png"));
            // A scale of 22 on both axes tiles the cloud texture 22 times across the shield
            // surface.
            shieldMat.SetTextureScale("_Cloud1Tex", Vector2.one * 22f);
            shieldMat.SetFloat("_SoftPower", 0);
            shieldMat.SetFloat("_Boost", 0.6f);
            shieldMat.SetFloat("_RimPower", 2.4f);
            shieldEffect.GetComponentInChildren<ParticleSystemRenderer>().material = shieldMat;
            // The shield is not registered as an effect. Secondary instantiates it directly, and
            // uses the ShieldEffectBehaviour instances in InstanceTracker to keep one shield per
            // body.
            shieldEffect.AddComponent<ShieldEffectBehaviour>();

            slashFXR = Instantiate(Assets.Load<GameObject>("SlashFXR"), "SlashFXR", false);
            Utils.RegisterEffect(slashFXR, 0.45f, "", true, true, true);
            slashFXL = Instantiate(Assets.Load<GameObject>("SlashFXL"), "SlashFXL", false);
            Utils.RegisterEffect(slashFXL, 0.45f, "", true, true, true);

            // A single material is built from the deferred decal shader and then copied for each
            // crater variant. The blend factors SrcAlpha and OneMinusSrcAlpha give ordinary alpha
            // blending.
            Material jumpDecalMat = new Material(Load<Shader>("Decalicious/DecaliciousDeferredDecal.shader"))
            {
                name = "SkarnerGroundDecal"
            };
            jumpDecalMat.SetFloat("_DecalLayer", 1);
            jumpDecalMat.SetFloat("_DecalBlendMode", 0);
            jumpDecalMat.SetFloat("_DecalSrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            jumpDecalMat.SetFloat("_DecalDstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            jumpDecalMat.SetFloat("_NormalBlendMode", 0);

            jumpDecalMat.SetTexture("_MaskTex", Assets.Load<Texture2D>("groundcrack_mask"));
            jumpDecalMat.SetTexture("_MainTex", Assets.Load<Texture2D>("groundcrack"));
            // The clay boss spawn effect serves as the base object for all three ground decals;
            // the two later decals are cloned from this one after it is set up.
            jumpImpactDecalEffect = Instantiate("RoR2/Base/ClayBoss/ClayBossSpawnEffect.prefab", "JumpImpactDecalEffect");
            jumpImpactDecalEffect.transform.localScale = Vector3.one * 4.5f;
            // AlignToNormal is removed so that component no longer sets the decal's orientation.
            UnityEngine.Object.Destroy(jumpImpactDecalEffect.GetComponent<AlignToNormal>());

            AnimateShaderAlpha alphaAnimation = jumpImpactDecalEffect.GetComponent<AnimateShaderAlpha>();
            // With timeMax 6, the EaseInOut curve goes from alpha 1 at 0 to 0 at 1. The extra key
            // at 0.85 holds the decal opaque until 5.1 and fades it only over the last 0.9, after
            // which destroyOnEnd removes it.
            alphaAnimation.timeMax = 6;
            alphaAnimation.disableOnEnd = false;
            alphaAnimation.destroyOnEnd = true;
            alphaAnimation.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
            alphaAnimation.alphaCurve.AddKey(0.85f, 1);

            // The clay boss particles are switched off so only the decal shows.
            foreach (ParticleSystem particle in jumpImpactDecalEffect.GetComponentsInChildren<ParticleSystem>())
            {
                particle.gameObject.SetActive(false);
            }
            Decal decal = jumpImpactDecalEffect.GetComponentInChildren<Decal>();
            decal.Material = jumpDecalMat;
            Utils.RegisterEffect(jumpImpactDecalEffect, -1f, "", true, true, true);
            // DoNotPool is set on this object before it is cloned, so the pickup and impact decals
            // below inherit the same setting.
            jumpImpactDecalEffect.GetComponent<VFXAttributes>().DoNotPool = true;

            // Its scale resets to 1 from the 4.5 inherited from the jump decal; RockThrow then
            // sizes it with mult through EffectData.
            boulderPickupDecalEffect = Instantiate(jumpImpactDecalEffect, "BoulderPickupDecalEffect", false);
            boulderPickupDecalEffect.transform.localScale = Vector3.one;
            // Copying the material before swapping textures keeps the jump decal showing its
            // ground crack.
            jumpDecalMat = new Material(jumpDecalMat);
            jumpDecalMat.SetTexture("_MaskTex", Assets.Load<Texture2D>("halfcrater_mask"));
            jumpDecalMat.SetTexture("_MainTex", Assets.Load<Texture2D>("halfcrater"));
            boulderPickupDecalEffect.GetComponentInChildren<Decal>().Material = jumpDecalMat;
            Utils.RegisterEffect(boulderPickupDecalEffect, -1f, "", true, true, true);

            // Unlike the pickup decal, this clone keeps the 4.5 scale of the jump decal.
            impactDecalEffect = Instantiate(jumpImpactDecalEffect, "ImpactDecalEffect", false);
            // This copies the half-crater material, and both textures are then overwritten with
            // the crater pair.
            jumpDecalMat = new Material(jumpDecalMat);
            jumpDecalMat.SetTexture("_MaskTex", Assets.Load<Texture2D>("crater_mask"));
            jumpDecalMat.SetTexture("_MainTex", Assets.Load<Texture2D>("crater"));
            impactDecalEffect.GetComponentInChildren<Decal>().Material = jumpDecalMat;
            Utils.RegisterEffect(impactDecalEffect, -1f, "", true, true, true);

            quakeDMG = DamageAPI.ReserveDamageType();
            dashEffect = Instantiate(Assets.Load<GameObject>("dashEffect"), "DashEffect", false);

            // The sunder ghost is stripped of its ghost controller, timer, VFX attributes, shake
            // and sound components. DestroyImmediate removes them at once, so the clone made from
            // it below never has them. Each GetComponent<AkEvent> returns the first one still
            // present, so the two calls remove two AkEvent components.
            quakeEffect = Instantiate("RoR2/Base/BeetleGuard/SunderGhost.prefab", "QuakeEffect", false);
            UnityEngine.Object.DestroyImmediate(quakeEffect.GetComponent<ProjectileGhostController>());
            UnityEngine.Object.DestroyImmediate(quakeEffect.GetComponent<DisableParticleEmissionAndDestroyOnTimer>());
            UnityEngine.Object.DestroyImmediate(quakeEffect.GetComponent<VFXAttributes>());
            UnityEngine.Object.DestroyImmediate(quakeEffect.GetComponent<ShakeEmitter>());
            UnityEngine.Object.DestroyImmediate(quakeEffect.GetComponent<AkEvent>());
            UnityEngine.Object.DestroyImmediate(quakeEffect.GetComponent<AkEvent>());
            UnityEngine.Object.DestroyImmediate(quakeEffect.GetComponent<AkGameObj>());
            quakeEffect.AddComponent<QuakeEffectBehaviour>();

            // Because its VFXAttributes was removed, quakeEffect is registered as a network prefab
            // with its own NetworkIdentity instead of as an effect.
            quakeEffect.AddComponent<NetworkIdentity>();
            PrefabAPI.RegisterNetworkPrefab(quakeEffect);

            // The clone inherits the stripped component set and the NetworkIdentity; only
            // QuakeEffectBehaviour is removed again before it is registered as an effect.
            boulderMuzzleEffect = Instantiate(quakeEffect, "BoulderMuzzleEffect", false);
            UnityEngine.Object.DestroyImmediate(boulderMuzzleEffect.GetComponent<QuakeEffectBehaviour>());
            boulderMuzzleEffect.transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
            // Every particle renderer in the muzzle clone is shrunk to 0.45 of its size.
            foreach (ParticleSystemRenderer r in boulderMuzzleEffect.GetComponentsInChildren<ParticleSystemRenderer>())
            {
                r.transform.localScale = Vector3.one * 0.45f;
            }
            Utils.RegisterEffect(boulderMuzzleEffect, 0.6f, "", true, true, true);

            boulderProjectileGhost = Instantiate("RoR2/Base/Grandparent/GrandparentBoulderGhost.prefab", "BoulderProjectileGhost");
            boulderProjectileGhost.GetComponent<VFXAttributes>().DoNotPool = true;
            // The first child holds the boulder model. It is shrunk to 0.35, given a fixed
            // rotation, and its RotateAroundAxis is removed so that rotation is not driven by that
            // component.
            Transform tr = boulderProjectileGhost.transform.GetChild(0);
            tr.localScale = Vector3.one * 0.35f;
            tr.localRotation = UnityEngine.Quaternion.Euler(325, 75, 90);
            UnityEngine.Object.Destroy(tr.GetComponent<Rewired.ComponentControls.Effects.RotateAroundAxis>());

            // The fireball is cloned with network registration (the true argument), as projectiles
            // must spawn on all clients.
            boulderProjectile = Instantiate("RoR2/Base/LemurianBruiser/LemurianBigFireball.prefab", "BoulderProjectile", true);

            // The combo is built on a local copy passed by ref, then assigned, so the projectile's
            // damage carries both GenericPrimary and quakeDMG.
            DamageTypeCombo combo = DamageTypeCombo.GenericPrimary;
            DamageAPI.AddModdedDamageType(ref combo, quakeDMG);
            boulderProjectile.GetComponent<ProjectileDamage>().damageType = combo;
            boulderProjectile.AddComponent<ProjectileScale>();
            // Gravity is turned on, so the boulder falls once it moves freely.
            boulderProjectile.GetComponent<Rigidbody>().useGravity = true;

            // The forward speed of 85 is stored while ProjectileSimple and the collider start
            // disabled. RockThrow obtains the BoulderProjectile through SBehaviour.boulder and
            // calls its Fire method later.
            ProjectileSimple simp = boulderProjectile.GetComponent<ProjectileSimple>();
            simp.enabled = false;
            simp.desiredForwardSpeed = 85;
            boulderProjectile.GetComponent<Collider>().enabled = false;
            boulderProjectile.AddComponent<BoulderProjectile>();

            ProjectileController con = boulderProjectile.GetComponent<ProjectileController>();
            con.ghostPrefab = boulderProjectileGhost;
            // The address is cleared so the ghost prefab assigned just above is the only ghost
            // reference left on the controller.
            con.ghostPrefabAddress = null;
            con.flightSoundLoop = Load<LoopSoundDef>("RoR2/Base/Grandparent/lsdGrandparentBoulderFlight.asset");

            ProjectileImpactExplosion ex = boulderProjectile.GetComponent<ProjectileImpactExplosion>();
            ex.blastProcCoefficient = 1.2f;
            // The impact effect is the game's original slam prefab, not the rescaled slamEffect
            // clone made earlier.
            ex.impactEffect = Load<GameObject>("RoR2/Base/Parent/ParentSlamEffect.prefab");
            ex.lifetime = 10;

            // The projectile is added to the content set so that it can be fired.
            ContentAddition.AddProjectile(boulderProjectile);

            clawHitEffect = Instantiate("RoR2/Base/Common/VFX/OmniImpactVFX.prefab", "ClawHitEffect", false);
            Utils.RegisterEffect(clawHitEffect, -1f, "Play_sfx_SkarnerQClawAttack_OnHit", false, true, true);

            // An empty object is cloned for this effect; it only plays its hit sound through
            // RegisterEffect.
            quakeHitEffect = Instantiate(new GameObject(), "QuakeHitEffect", false);
            Utils.RegisterEffect(quakeHitEffect, -1f, "Play_sfx_SkarnerPassiveAttack_OnHit", false, true, true);
        }
        /// <summary>
        /// Blocks on WaitForCompletion, so every caller gets the loaded asset synchronously during
        /// setup.
        /// </summary>
        internal static T Load<T>(string path)
        {
            return Addressables.LoadAssetAsync<T>(path).WaitForCompletion();
        }
        /// <summary>
        /// Loads the asset at the path and clones it under the new name; registerNetwork is passed
        /// straight to InstantiateClone and defaults to false.
        /// </summary>
        internal static GameObject Instantiate(string path, string name, bool registerNetwork = false)
        {
            return PrefabAPI.InstantiateClone(Load<GameObject>(path), name, registerNetwork);
        }
        internal static GameObject Instantiate(GameObject obj, string name, bool registerNetwork = false)
        {
            return PrefabAPI.InstantiateClone(obj, name, registerNetwork);
        }
    }
}
