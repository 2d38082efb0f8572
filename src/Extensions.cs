/*
 * Chaining helpers for sphere searches, prefab materials, tooltips and numbers. Most return their
 * receiver so calls can be strung together, as CollectEnemies does with FilterOutGameObject.
 */
using RoR2;
using UnityEngine;

namespace Skarner {
    internal static class Extensions{

		public static SphereSearch FilterOutGameObject(this SphereSearch s, GameObject g)
		{
			// Walks the candidates from the end and stops after the first one whose health
			// component sits on g, so at most one candidate is removed per call.
			for (int i = s.searchData.candidatesCount - 1; i >= 0; i--)
			{
				ref var candidate = ref s.searchData.GetCandidate(i);
				if (candidate.hurtBox && candidate.hurtBox.healthComponent && candidate.hurtBox.healthComponent.gameObject == g)
				{
					s.searchData.RemoveCandidate(i);
					break;
				}
			}
			return s;
		}

		public static GameObject NewSyringe(this GameObject g, params Material[] m)
		{
			// Needs at least three materials: m[0] goes to the first active child mesh renderer,
			// m[1] to the trail and m[2] to the particle renderer.
			g.GetComponentsInChildren<MeshRenderer>(false)[0].material = m[0];
			g.GetComponent<TrailRenderer>().material = m[1];
			g.GetComponent<ParticleSystemRenderer>().material = m[2];
			return g;
		}
		public static Material SwapTexture(this Material m, Texture2D t)
		{
			m.mainTexture = t;
			return m;
		}

		public static GameObject SwapMaterials(this GameObject g, Material[] m)
		{
			var renders = g.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < renders.Length; i++)
			{
				// Renderer i takes m[i], and a null entry leaves that renderer's material as it
				// was.
				if (m[i])
				{
					renders[i].material = m[i];
				}
			}
			return g;
		}

		public static float Mult(this float f, float mult = 100f)
		{
			return f * mult;
		}

		public static Color ToRGB255(this Color c, string title, string body)
		{
			return new Color(c.r / 255f, c.g / 255f, c.b / 255f);
		}

		public static void SetStrings(this global::RoR2.UI.TooltipProvider t, string title, string body)
		{
			t.overrideTitleText = title;
			t.overrideBodyText = body;
		}
	}
}
