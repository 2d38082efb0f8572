// Stand-in for the generated On.* hooks (not their code): hooks around
// RoR2.HealthComponent.TakeDamage, each calling the next through orig.
namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        static hook_TakeDamage hooks;
        public static event hook_TakeDamage TakeDamage { add => hooks += value; remove => hooks -= value; }

        internal static void Run(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo)
        {
            orig_TakeDamage call = (s, d) => s.ApplyDamage(d);
            if (hooks != null)
                foreach (hook_TakeDamage hook in hooks.GetInvocationList())
                {
                    var next = call;
                    call = (s, d) => hook(next, s, d);
                }
            call(self, damageInfo);
        }
    }
}
