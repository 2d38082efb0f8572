/*
 * Drives the plug-in as the game would, from a text script. The constructor loads the plug-in once
 * per process, prints the survivor's names, skills and skins, lays a stage box and spawns the
 * player. Run parses each line into Execute, which spawns bodies, builds walls, moves and aims the
 * player, changes level or skin, presses or holds skill keys and advances time. Every advance goes
 * through Step, which feeds the keys to the player's input bank, steps the world and prints new
 * states, stuns and deaths. Damage reaches the latest Host through one static subscription.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using UnityEngine;

namespace Skarner.Example
{
    /// <summary>
    /// The loader's and the game's part: loads the plug-in once, builds the stage, spawns bodies,
    /// presses keys, steps the world and prints what happens. The tests drive the plug-in through
    /// this class too.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// The damage event is subscribed once per process, so it forwards to whichever Host was
        /// built last through this field; earlier hosts stop receiving hits.
        /// </summary>
        static Host current;
        readonly TextWriter output;
        readonly string[] skillNames = { "primary", "secondary", "utility", "special" };
        /// <summary>
        /// One flag per skill slot, in skillNames order (primary 0 to special 3). held stays set
        /// for a whole hold command; pressed is cleared after the next step, so a press is down for
        /// one step.
        /// </summary>
        readonly bool[] held = new bool[4], pressed = new bool[4];
        /// <summary>
        /// The state last printed for each state machine; Step prints a machine only when its state
        /// object differs from this, so each entered state is reported once.
        /// </summary>
        readonly Dictionary<EntityStateMachine, EntityState> seen = new Dictionary<EntityStateMachine, EntityState>();
        /// <summary>
        /// Bodies whose death was already printed; HashSet.Add returning false keeps a death from
        /// printing twice.
        /// </summary>
        readonly HashSet<CharacterBody> dead = new HashSet<CharacterBody>();
        /// <summary>
        /// Every spawned body, allies and master bodies included; Spawned numbers names from its
        /// count.
        /// </summary>
        public readonly List<CharacterBody> enemies = new List<CharacterBody>();
        public CharacterBody player;
        public GameObject preview;
        NetworkUser user;
        /// <summary>
        /// Null until an aim command; then every step re-aims from the current aim origin to this
        /// world point, so the aim follows the player as it moves.
        /// </summary>
        Vector3? aimPoint;

        public Host(TextWriter output)
        {
            // While characterPrefab is still unset the plug-in is created here; once it is set,
            // later hosts skip this block, so the load and the damage subscription happen once per
            // process.
            if (!MainPlugin.characterPrefab)
            {
                // As the loader does: a GameObject with the plug-in, then the end of that frame.
                new GameObject("BepInEx_Manager").AddComponent<MainPlugin>();
                // Ends the frame, so anything the plug-in leaves for it has run before the
                // survivor lookup below.
                World.Step();
                // Goes through the static current so this single subscription serves every later
                // Host; the null check drops reports while no Host exists.
                GlobalEventManager.onServerDamageDealt += r => current?.OnDamage(r);
            }
            World.Clear();
            current = this;
            this.output = output;
            // First throws if no registered survivor uses the plug-in's body prefab; that
            // exception is not caught here.
            var survivor = SurvivorCatalog.allSurvivorDefs.First(s => s.bodyPrefab == MainPlugin.characterPrefab);
            var body = survivor.bodyPrefab.GetComponent<CharacterBody>();
            var skills = survivor.bodyPrefab.GetComponent<SkillLocator>();
            output.WriteLine($"survivor {Language.GetString(survivor.cachedName)}: {Language.GetString(body.subtitleNameToken)}");
            output.WriteLine($"passive {Language.GetString(skills.passiveSkill.skillNameToken)}");
            // Zip pairs each slot word with its skill in the same order as held and pressed.
            foreach (var (name, skill) in skillNames.Zip(new[] { skills.primary, skills.secondary, skills.utility, skills.special }))
                output.WriteLine($"{name} {Language.GetString(skill.skillDef.skillNameToken)}");
            var skins = body.modelLocator.modelTransform.GetComponent<ModelSkinController>().skins;
            output.WriteLine("skins " + string.Join(", ", skins.Select(s => Language.GetString(s.nameToken))));
            // A 1000 by 1000 box centred at y = -0.5 with height 1, so its top face is at y = 0
            // and bodies placed at y = 0 stand on it; it is on the world layer that ground checks
            // look for.
            Box("Stage", new Vector3(0f, -0.5f, 0f), new Vector3(1000f, 1f, 1000f)).AddComponent<MeshRenderer>().material = new Material((Shader)null);
            SpawnPlayer(0);
        }

        static GameObject Box(string name, Vector3 position, Vector3 scale)
        {
            var box = new GameObject(name) { layer = LayerIndex.world.intVal };
            box.AddComponent<BoxCollider>();
            box.transform.position = position;
            box.transform.localScale = scale;
            return box;
        }

        void SpawnPlayer(uint skin)
        {
            // Keeps the old body's position across a respawn; the first spawn goes to the origin.
            var position = player ? player.transform.position : Vector3.zero;
            if (player) UnityEngine.Object.Destroy(player.gameObject);
            player = UnityEngine.Object.Instantiate(MainPlugin.characterPrefab, position, Quaternion.identity).GetComponent<CharacterBody>();
            player.name = "Skarner";
            player.teamComponent.teamIndex = TeamIndex.Player;
            player.skinIndex = skin;
        }

        /// <summary>Runs one command line; a wrong one prints a one-line error.</summary>
        public void Run(string line, int number)
        {
            // Text after # is a comment and words split on spaces and tabs, so 'hold primary 0.5 #
            // charge' gives three words, and a blank or comment-only line does nothing.
            var words = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            try
            {
                Execute(words);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                output.WriteLine($"error: line {number}: {e.Message}");
            }
        }

        public void RunScript(string script)
        {
            int number = 0;
            // Numbers start at 1 and count blank lines too, so an error names the script's own
            // line.
            foreach (var line in script.Split('\n')) Run(line, ++number);
        }

        void Execute(string[] w)
        {
            // F reads word i as an invariant-culture float, so '0.5' parses under any locale; a
            // missing word throws FormatException, which Run prints.
            float F(int i) => i < w.Length ? float.Parse(w[i], CultureInfo.InvariantCulture) : throw new FormatException($"'{w[0]}' needs more numbers");
            // V reads three words starting at i, so 'move 1 0 5' gives (1, 0, 5).
            Vector3 V(int i) => new Vector3(F(i), F(i + 1), F(i + 2));
            // Skill maps a slot word to its index in skillNames, e.g. 'utility' to 2; a missing or
            // unknown word throws ArgumentException.
            int Skill(int i) => i < w.Length && Array.IndexOf(skillNames, w[i]) >= 0 ? Array.IndexOf(skillNames, w[i]) : throw new ArgumentException("unknown skill");
            switch (w[0])
            {
                case "spawn":
                    var kinds = new[] { "walker", "flyer", "champion" };
                    if (w.Length < 2 || !kinds.Contains(w[1])) throw new ArgumentException("unknown enemy");
                    // The kind becomes a prefab name by capitalising its first letter: 'walker'
                    // loads WalkerBody.prefab.
                    var prefab = (GameObject)GameCatalog.Load(char.ToUpper(w[1][0]) + w[1].Substring(1) + "Body.prefab");
                    var enemy = UnityEngine.Object.Instantiate(prefab, V(2), Quaternion.identity).GetComponent<CharacterBody>();
                    // An optional sixth word 'ally' after the position puts the body on the
                    // player's team, otherwise it is a monster; e.g. 'spawn flyer 0 5 10 ally'.
                    enemy.teamComponent.teamIndex = w.Length > 5 && w[5] == "ally" ? TeamIndex.Player : TeamIndex.Monster;
                    Spawned(enemy, w[1]);
                    break;
                case "master":
                    var master = UnityEngine.Object.Instantiate(MasterCatalog.FindMasterPrefab("SkarnerMaster")).GetComponent<CharacterMaster>();
                    // The body comes from the SkarnerMaster prefab's SpawnBody and is tracked and
                    // named like spawned enemies.
                    Spawned(master.SpawnBody(V(1), Quaternion.identity), "master");
                    break;
                // 'wall x y z sx sy sz': the first three numbers are the centre, the last three
                // the size.
                case "wall": Box("Wall", V(1), V(4)); break;
                case "move": player.characterMotor.Motor.SetPosition(V(1)); break;
                case "aim": aimPoint = V(1); break;
                case "level": player.level = F(1); break;
                case "skin":
                    // Rejects values outside 0 to 5 and fractions such as 1.5 before the uint
                    // cast.
                    if (F(1) < 0 || F(1) > 5 || F(1) % 1 != 0) throw new ArgumentException("skin must be 0 to 5");
                    // Respawns the player with that skin at the old position; key flags and the
                    // aim point carry over.
                    SpawnPlayer((uint)F(1));
                    break;
                // No time passes here; the next Step pushes the press and then clears it.
                case "press": pressed[Skill(1)] = true; break;
                case "hold":
                    int slot = Skill(1);
                    float seconds = F(2);
                    held[slot] = true;
                    // The key stays down for every step of the wait and is released after, so the
                    // following step sees it let go.
                    Wait(seconds);
                    held[slot] = false;
                    break;
                case "wait": Wait(F(1)); break;
                case "select": Select(F(1)); break;
                case "status": Status(); break;
                default: throw new ArgumentException($"unknown command '{w[0]}'");
            }
        }

        void Spawned(CharacterBody body, string kind)
        {
            enemies.Add(body);
            // Names use the list size after adding, so all kinds share one count: walker1, then
            // flyer2.
            body.name = kind + enemies.Count;
            output.WriteLine($"spawned {body.name} ({body.teamComponent.teamIndex}) at {body.transform.position}");
        }

        public void Wait(float seconds)
        {
            // The step count is seconds over the fixed time step, rounded half to even; with a
            // 0.02 s step, 'wait 0.5' runs 25 steps, and a wait under half a step runs none.
            for (int step = 0; step < Math.Round(seconds / Time.fixedDeltaTime); step++) Step();
        }

        void Step()
        {
            var bank = player.inputBank;
            // Keys go into the input bank before the world step, so skills read this step's keys;
            // PushState keeps the previous value, which lets justPressed fire only on the first
            // step a key is down.
            bank.skill1.PushState(held[0] || pressed[0]);
            bank.skill2.PushState(held[1] || pressed[1]);
            bank.skill3.PushState(held[2] || pressed[2]);
            bank.skill4.PushState(held[3] || pressed[3]);
            // Cleared only after being pushed, so a press is down for one step and up on the next.
            Array.Clear(pressed, 0, 4);
            // Re-aimed every step because the aim origin moves with the body.
            if (aimPoint.HasValue) bank.aimDirection = (aimPoint.Value - bank.aimOrigin).normalized;
            World.Step();
            // Checked after the step; the implicit bool skips destroyed bodies, such as a player
            // replaced by a skin change.
            foreach (var body in enemies.Append(player).Where(b => b))
                foreach (var machine in body.GetComponents<EntityStateMachine>())
                {
                    var state = machine.state;
                    // Compares state objects, not types, so entering a new state of the same type
                    // still prints.
                    if (state == null || (seen.TryGetValue(machine, out var last) && last == state)) continue;
                    seen[machine] = state;
                    // All of the player's machines are printed; for other bodies only a new
                    // StunState is, with its duration.
                    if (body == player) output.WriteLine($"state {machine.customName} {Describe(state)}");
                    else if (state is StunState stun) output.WriteLine($"stun {body.name} {stun.stunDuration:F2}s");
                }
            // dead.Add inside the filter both selects and records, so each death prints once even
            // though dead bodies stay in the list.
            foreach (var body in enemies.Append(player).Where(b => b && !b.healthComponent.alive && dead.Add(b)))
                output.WriteLine($"death {body.name}");
        }

        /// <summary>
        /// Primary states show their attack index, e.g. 'Primary 2', so combo steps can be told
        /// apart; other states show their type name.
        /// </summary>
        static string Describe(EntityState state) => state is Primary p ? $"Primary {p.attackIndex}" : state.GetType().Name;

        void OnDamage(DamageReport report)
        {
            // A hit with no attacker prints 'none'; ' quake' is appended when the hit carries the
            // Prefabs.quakeDMG modded damage type.
            output.WriteLine($"hit {(report.attacker ? report.attacker.name : "none")} -> {report.victim.name} {report.damageDealt:F2}"
                + (report.damageInfo.HasModdedDamageType(Prefabs.quakeDMG) ? " quake" : ""));
        }

        /// <summary>The character-select preview for a user whose loadout holds the skin; once open, a new loadout for that user.</summary>
        void Select(float skin)
        {
            // Same whole-number 0 to 5 check as the skin command, before the uint cast.
            if (skin < 0 || skin > 5 || skin % 1 != 0) throw new ArgumentException("skin must be 0 to 5");
            var loadout = Loadout.RequestInstance();
            // Only the skin for the SkarnerBody index is set on the requested loadout.
            loadout.bodyLoadoutManager.SetSkinIndex(BodyCatalog.FindBodyIndex("SkarnerBody"), (uint)skin);
            // The first call builds the user with a NetworkLoadout and the display prefab parented
            // under a preview controller that points at that user.
            if (!preview)
            {
                user = new GameObject("User").AddComponent<NetworkUser>();
                user.gameObject.AddComponent<NetworkLoadout>().SetLoadout(loadout);
                var controller = new GameObject("SurvivorPreview").AddComponent<CharacterSelectSurvivorPreviewDisplayController>();
                controller.networkUser = user;
                var display = SurvivorCatalog.allSurvivorDefs.First(s => s.bodyPrefab == MainPlugin.characterPrefab).displayPrefab;
                preview = UnityEngine.Object.Instantiate(display, Vector3.zero, Quaternion.identity, controller.transform);
                // One step so the new preview's components run before the model is read below.
                World.Step();
            }
            else user.networkLoadout.SetLoadout(loadout);
            // The first child of the model is reported as the armature; a missing animator
            // controller prints nothing after 'animator'.
            var model = preview.GetComponentInChildren<CharacterModel>();
            output.WriteLine($"preview armature {model.transform.GetChild(0).name} animator {model.GetComponent<Animator>().runtimeAnimatorController?.name}");
        }

        /// <summary>
        /// Prints a snapshot without advancing time: the player's position, health, stats, camera,
        /// state machines and stocks, the live effects, then every enemy not destroyed.
        /// </summary>
        void Status()
        {
            var p = player;
            var model = p.modelLocator.modelTransform;
            output.WriteLine($"player {p.name} at {p.transform.position} health {p.healthComponent.health:F2}/{p.healthComponent.fullHealth:F2} barrier {p.healthComponent.barrier:F2} damage {p.damage:F2}");
            output.WriteLine($"  scale {model.localScale.x:F2} camera {p.GetComponent<CameraTargetParams>().cameraParams.data.idealLocalCameraPos.value.z:F2} reach {p.GetComponent<Interactor>().maxInteractionDistance:F2} skin {p.skinIndex}"
                + $" mesh {string.Join(",", model.GetComponentsInChildren<SkinnedMeshRenderer>().Select(r => r.name))} armature {model.GetChild(0).name} animator {model.GetComponent<Animator>().runtimeAnimatorController?.name}");
            output.WriteLine("  machines " + string.Join(" ", p.GetComponents<EntityStateMachine>().Select(m => $"{m.customName}={(m.state == null ? "none" : Describe(m.state))}")));
            var s = p.skillLocator;
            output.WriteLine($"  stocks primary {s.primary.stock} secondary {s.secondary.stock} utility {s.utility.stock} special {s.special.stock}");
            // Effects are found by the 'Effect(Clone)' ending that Unity gives instantiated copies
            // of effect prefabs, and show their parent when attached to one.
            output.WriteLine("  effects " + string.Join(", ", World.LiveObjects().Where(g => g.name.EndsWith("Effect(Clone)"))
                .Select(g => $"{g.name} at {g.transform.position}" + (g.transform.parent ? " under " + g.transform.parent.name : ""))));
            foreach (var e in enemies.Where(e => e))
            {
                // Only the first EntityStateMachine on the enemy is checked for a stun.
                var stun = e.GetComponent<EntityStateMachine>().state as StunState;
                // Lists only the two plug-in buffs the enemy has, each as its name, 'x' and its
                // count.
                var buffs = new[] { Prefabs.quake, Prefabs.dmgBuff }.Where(e.HasBuff).Select(b => $"{b.name}x{e.GetBuffCount(b)}");
                output.WriteLine($"enemy {e.name} ({e.teamComponent.teamIndex}) at {e.transform.position} health {e.healthComponent.health:F2}/{e.healthComponent.fullHealth:F2}"
                    + $" buffs {(buffs.Any() ? string.Join(",", buffs) : "none")} stun {(stun != null ? (stun.stunDuration - stun.fixedAge).ToString("F2") + "s" : "no")}"
                    + $" overlays {e.modelLocator.modelTransform.GetComponent<CharacterModel>().temporaryOverlays.Count} parent {(e.transform.parent ? e.transform.parent.name : "none")}");
            }
        }
    }
}
