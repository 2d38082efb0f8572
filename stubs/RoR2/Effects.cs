// Stand-in for the game's effects and overlays (not the game's code): EffectManager copies an
// effect prefab at the EffectData's origin, scaled when its EffectComponent says so, and posts
// its sound; timed effects destroy themselves; overlays sit on a CharacterModel for their time.
using UnityEngine;

namespace RoR2
{
    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
    }

    public class EffectComponent : MonoBehaviour
    {
        public string soundName;
        public bool parentToReferencedTransform, positionAtReferencedTransform, applyScale;
    }

    public class VFXAttributes : MonoBehaviour { public bool DoNotPool; }
    public class AlignToNormal : MonoBehaviour { }
    public class ShakeEmitter : MonoBehaviour { }
    public class DisableParticleEmissionAndDestroyOnTimer : MonoBehaviour { }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        float age;
        void FixedUpdate()
        {
            if ((age += Time.fixedDeltaTime) >= duration) Destroy(gameObject);
        }
    }

    public class AnimateShaderAlpha : MonoBehaviour
    {
        public AnimationCurve alphaCurve;
        public float timeMax = 5f;
        public bool disableOnEnd, destroyOnEnd;
        float time;
        void FixedUpdate()
        {
            if ((time += Time.fixedDeltaTime) < timeMax) return;
            if (destroyOnEnd) Destroy(gameObject);
            else if (disableOnEnd) enabled = false;
        }
    }

    public static class EffectManager
    {
        /// <summary>
        /// The transmit argument is ignored and every call makes a new copy, while the game sends
        /// the effect to other clients when transmit is true and can reuse pooled copies unless
        /// VFXAttributes.DoNotPool is set.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) =>
            Spawn(effectPrefab, effectData, null);

        static GameObject Spawn(GameObject effectPrefab, EffectData data, Transform reference)
        {
            var ec = effectPrefab.GetComponent<EffectComponent>();
            var effect = Object.Instantiate(effectPrefab, data.origin, data.rotation, ec && ec.parentToReferencedTransform ? reference : null);
            if (ec && ec.applyScale) effect.transform.localScale = Vector3.one * data.scale;
            if (ec && !string.IsNullOrEmpty(ec.soundName)) AkSoundEngine.PostEvent(ec.soundName, effect);
            return effect;
        }

        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit) =>
            Spawn(effectPrefab, new EffectData { origin = position, rotation = rotation }, null);

        /// <summary>Spawns the effect at the model child named muzzleName of the object.</summary>
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            var model = obj.GetComponent<ModelLocator>()?.modelTransform;
            var muzzle = model ? model.GetComponent<ChildLocator>()?.FindChild(muzzleName) : null;
            if (muzzle) Spawn(effectPrefab, new EffectData { origin = muzzle.position, rotation = muzzle.rotation }, muzzle);
        }
    }

    public class TemporaryOverlayInstance
    {
        public float duration;
        public Material originalMaterial;
        public bool animateShaderAlpha, destroyComponentOnEnd;
        public AnimationCurve alphaCurve;
        CharacterModel model;
        float stopwatch;

        public void AddToCharacterModel(CharacterModel characterModel)
        {
            model = characterModel;
            model.temporaryOverlays.Add(this);
        }
        public void Destroy() => model?.temporaryOverlays.Remove(this);
        internal void Tick(float dt)
        {
            if ((stopwatch += dt) >= duration && destroyComponentOnEnd) Destroy();
        }
    }

    public static class TemporaryOverlayManager
    {
        public static TemporaryOverlayInstance AddOverlay(GameObject owner) => new TemporaryOverlayInstance();
    }
}
