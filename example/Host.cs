/*
 * Runs the Bomber plug-in in a small simulated game and reports what happens as text. Load
 * registers the plug-in once through the chainloader and prints everything it added to the content
 * lists. StartGame builds a floor, a player body, an enemy from the plug-in's doppelganger master
 * and a crosshair HUD. Run turns each text action into button states or direct game changes,
 * advances frames through Step or Wait, and returns Status. Status reports only what the global
 * logs gained since the previous line, so Load must come first, then StartGame, then any number of
 * Run calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using EmotesAPI;
using R2API;
using RoR2;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The host's part: loads the plug-in as BepInEx does, sets up a small game around it and plays
    /// actions frame by frame, reporting what happened.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// The one instance per process; a second Load returns it as is, ignoring its arguments and
        /// printing nothing.
        /// </summary>
        static Host loaded;
        readonly bool emotes;
        public Bomber.Bomber plugin;
        public CharacterMaster playerMaster, enemyMaster;
        public CharacterBody player, enemy;
        public CrosshairManager hud;
        /// <summary>
        /// The default aim points slightly downward; Step normalizes it, so any length works.
        /// </summary>
        Vector3 aim = new Vector3(0f, -0.2f, 1f), move;
        /// <summary>
        /// Button name to the Time.time until which it counts as down.
        /// </summary>
        readonly Dictionary<string, float> held = new Dictionary<string, float>();
        /// <summary>
        /// Buttons that are down for the next Step only; Step clears this set.
        /// </summary>
        readonly HashSet<string> pressed = new HashSet<string>();
        /// <summary>
        /// How many entries of each global log have already been reported, so Status can list only
        /// the newer ones.
        /// </summary>
        int soundsSeen, effectsSeen, stunsSeen, unlocksSeen;
        /// <summary>
        /// Per health component, how many of its taken entries have already been reported.
        /// </summary>
        readonly Dictionary<HealthComponent, int> hitsSeen = new Dictionary<HealthComponent, int>();
        static readonly string[] buttons = { "primary", "secondary", "utility", "special", "equipment" };

        Host(bool emotes) { this.emotes = emotes; }

        /// <summary>Loads the plug-in once per process, with R2API (and the emote API if asked) in the plug-in list, and prints what it registered.</summary>
        public static Host Load(bool emotes, TextWriter output)
        {
            if (loaded != null) return loaded;
            // These are listed before LoadPlugin, so they are already in PluginInfos when the
            // plug-in's Awake runs inside it.
            Chainloader.AddPlugin(R2API.R2API.PluginGUID, "R2API");
            if (emotes) Chainloader.AddPlugin("com.weliveinasociety.CustomEmotesAPI", "Custom Emotes API");
            loaded = new Host(emotes) { plugin = (Bomber.Bomber)Chainloader.LoadPlugin(typeof(Bomber.Bomber)) };
            AchievementManager.Install(typeof(Bomber.Bomber).Assembly);
            Loop.Flush();
            output?.WriteLine(loaded.Registration());
            return loaded;
        }

        /// <summary>
        /// Reads a static field, public or not, of a type in the Bomber namespace;
        /// Internal&lt;GameObject&gt;("Prefabs", "flashbombCrosshair") reads
        /// Bomber.Prefabs.flashbombCrosshair. A missing type or field yields null, and the call
        /// chain then throws NullReferenceException.
        /// </summary>
        static T Internal<T>(string type, string field) =>
            (T)typeof(Bomber.Bomber).Assembly.GetType("Bomber." + type).GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);

        /// <summary>
        /// Width by height with up to two decimals, such as "32x16.5"; empty for a plain Transform.
        /// </summary>
        static string Size(Transform t) => t is RectTransform r ? $"{r.sizeDelta.x:0.##}x{r.sizeDelta.y:0.##}" : "";

        /// <summary>
        /// One entry per direct child: its name, its image's sprite name (blank if it has none) and
        /// its size. The Where drops destroyed children through Unity's bool conversion.
        /// </summary>
        static string Images(GameObject crosshair) => string.Join(", ", crosshair.transform.Cast<Transform>().Where(t => t)
            .Select(t => $"{t.gameObject.name} {t.GetComponent<UnityEngine.UI.Image>()?.sprite?.name} {Size(t)}"));

        public string Registration()
        {
            var w = new StringWriter();
            // Takes the last survivor added, which must be the plug-in's own.
            SurvivorDef survivor = ContentAddition.survivorDefs.Last();
            CharacterBody body = Bomber.Bomber.characterPrefab.GetComponent<CharacterBody>();
            w.WriteLine($"Survivor: {Language.GetString(survivor.cachedName)} - {Language.GetString(body.subtitleNameToken)}");
            // Only the first line of the description, split at either CR or LF.
            w.WriteLine($"Description: {Language.GetString(survivor.descriptionToken).Split('\r', '\n')[0]}");
            w.WriteLine($"Body: {body.gameObject.name} ({Language.GetString(body.baseNameToken)}) health {body.baseMaxHealth} +{body.levelMaxHealth}/level, regen {body.baseRegen} +{body.levelRegen}/level, damage {body.baseDamage} +{body.levelDamage}/level, move speed {body.baseMoveSpeed}, armor {body.baseArmor}, crit {body.baseCrit}, flags {body.bodyFlags}");
            w.WriteLine($"Display: {survivor.displayPrefab.name}, skins {string.Join(", ", survivor.displayPrefab.GetComponentInChildren<ModelSkinController>().skins.Select(s => Language.GetString(s.nameToken)))}");
            SkillLocator skills = Bomber.Bomber.characterPrefab.GetComponent<SkillLocator>();
            w.WriteLine($"Passive: {Language.GetString(skills.passiveSkill.skillNameToken)} icon {skills.passiveSkill.icon?.name}");
            foreach (var (slot, skill) in new[] { ("Primary", skills.primary), ("Secondary", skills.secondary), ("Utility", skills.utility), ("Special", skills.special) })
            {
                SkillDef def = skill.skillFamily.defaultSkillDef;
                w.WriteLine($"{slot}: {Language.GetString(def.skillNameToken)} icon {def.icon?.name}, state {def.activationState.stateType.Name} on {def.activationStateMachineName}, stock {def.baseMaxStock}, recharge {def.baseRechargeInterval}s");
            }
            w.WriteLine($"Crosshair: {body.defaultCrosshairPrefab.name}: {Images(body.defaultCrosshairPrefab)}");
            GameObject flash = Internal<GameObject>("Prefabs", "flashbombCrosshair");
            w.WriteLine($"Flash bomb crosshair: {flash.name}: {Images(flash)}");
            foreach (SkinDef skin in Bomber.Bomber.characterPrefab.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins)
                w.WriteLine($"Skin: {Language.GetString(skin.nameToken)}, unlock {skin.unlockableDef?.cachedName}, meshes {string.Join(" ", skin.meshReplacements.Select(m => m.mesh.name))}, materials {string.Join(" ", skin.rendererInfos.Select(r => r.defaultMaterial.GetTexture("_MainTex")?.name))}");
            foreach (EquipmentDef def in EquipmentCatalog.equipmentDefs)
                w.WriteLine($"Equipment: {def.name} {Language.GetString(def.nameToken)}, cooldown {def.cooldown}s: {Language.GetString(def.pickupToken)}");
            foreach (BuffDef def in BuffCatalog.buffDefs) w.WriteLine($"Buff: {def.name} icon {def.iconSprite?.name}, stacks {def.canStack}");
            w.WriteLine($"Projectiles: {string.Join(", ", ContentAddition.projectiles.Select(p => $"{p.name} (ghost {p.GetComponent<RoR2.Projectile.ProjectileController>().ghostPrefab?.name})"))}");
            w.WriteLine($"Effects: {string.Join(", ", ContentAddition.effects.Select(e => e.name))}");
            foreach (UnlockableDef def in UnlockableCatalog.unlockableDefs) w.WriteLine($"Unlockable: {def.cachedName}: {def.getHowToUnlockString()}");
            foreach (GameObject master in ContentAddition.masters) w.WriteLine($"Master: {master.name} spawns {master.GetComponent<CharacterMaster>().bodyPrefab.name}");
            w.WriteLine($"States: {string.Join(", ", ContentAddition.entityStates.Select(t => t.Name))}");
            // Inactive children are searched too; "none" means the prefab carries no BoneMapper.
            w.Write($"Emote armature: {Bomber.Bomber.characterPrefab.GetComponentInChildren<BoneMapper>(true)?.name ?? "none"}");
            return w.ToString();
        }

        /// <summary>A floor, the player's Bomber at the origin facing +z, a BomberMaster enemy 10 ahead, and the HUD.</summary>
        public void StartGame()
        {
            Loop.Clear();
            // Reporting starts over: hit counts are dropped, and on the next line each log counter
            // is set to that log's current length, so the first Status reports only this game.
            hitsSeen.Clear();
            (soundsSeen, effectsSeen, stunsSeen, unlocksSeen) = (AkSoundEngine.posted.Count, EffectManager.spawned.Count, SetStateOnHurt.stuns.Count, AchievementManager.unlocked.Count);
            // A 400 by 400 box on the world layer whose top face is at y = 0.
            var floor = new GameObject("Floor") { layer = LayerIndex.world.intVal };
            floor.AddComponent<BoxCollider>().size = new Vector3(400f, 1f, 400f);
            floor.transform.position = new Vector3(0f, -0.5f, 0f);

            var playerObject = new GameObject("PlayerMaster");
            playerObject.AddComponent<Inventory>();
            playerObject.AddComponent<PlayerCharacterMasterController>();
            playerMaster = playerObject.AddComponent<CharacterMaster>();
            playerMaster.bodyPrefab = Bomber.Bomber.characterPrefab;
            playerMaster.teamIndex = TeamIndex.Player;
            AchievementManager.localUser.cachedMaster = playerMaster;
            player = playerMaster.SpawnBody(new Vector3(0f, 0.95f, 0f), Quaternion.identity);

            // The enemy comes from a copy of the plug-in's doppelganger master.
            enemyMaster = UnityEngine.Object.Instantiate(plugin.doppelganger).GetComponent<CharacterMaster>();
            enemyMaster.teamIndex = TeamIndex.Monster;
            // Ten units ahead on z, facing and aiming back toward the player at the origin.
            enemy = enemyMaster.SpawnBody(new Vector3(0f, 0.95f, 10f), Quaternion.LookRotation(new Vector3(0f, 0f, -1f)));
            enemy.inputBank.aimDirection = new Vector3(0f, 0f, -1f);

            hud = new GameObject("HUD", typeof(RectTransform)).AddComponent<CrosshairManager>();
            hud.targetCharacterBody = player;
            (aim, move) = (new Vector3(0f, -0.2f, 1f), Vector3.zero);
            // Held buttons, aim and move are reset, so nothing carries over from an earlier game.
            held.Clear();
            // A first frame with no buttons down.
            Step();
        }

        /// <summary>One frame: the buttons held or pressed go into the player's input bank, then the game updates.</summary>
        public void Step()
        {
            InputBankTest input = player.inputBank;
            // A button is down if it was pressed for this step, or if it is held until a later
            // time: "hold=primary,0.5" at t = 2 keeps it down while Time.time < 2.5.
            bool Down(string b) => pressed.Contains(b) || (held.TryGetValue(b, out float until) && until > Time.time);
            // Every button gets a state every frame, so a one-step press is followed by a released
            // state on the next Step.
            input.skill1.PushState(Down("primary"));
            input.skill2.PushState(Down("secondary"));
            input.skill3.PushState(Down("utility"));
            input.skill4.PushState(Down("special"));
            input.activateEquipment.PushState(Down("equipment"));
            input.moveVector = move;
            input.aimDirection = aim.normalized;
            // Cleared after the states are pushed, so a plain press lasts exactly one frame.
            pressed.Clear();
            Loop.Frame();
        }

        public void Wait(float seconds)
        {
            // One Step per fixed time step. The 1e-4 margin keeps float drift from adding a step:
            // with a step of 0.02 and 0.1 seconds, t ends near 0.0999999, which would otherwise
            // run a sixth frame. Zero or negative seconds run no frame.
            for (float t = 0f; t < seconds - 1e-4f; t += Time.fixedDeltaTime) Step();
        }

        static Vector3 ParseVector(string s)
        {
            // "x,y,z" in invariant culture; fewer than three numbers throws
            // IndexOutOfRangeException, which Run reports as mistyped, and extra numbers are
            // ignored.
            float[] v = s.Split(',').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }

        /// <summary>Carries out one action and returns the status line after it; a mistyped action is reported.</summary>
        public string Run(string action)
        {
            // Splits at the first '=' only, so the argument may itself contain '='.
            string[] parts = action.Split(new[] { '=' }, 2);
            string name = parts[0], arg = parts.Length > 1 ? parts[1] : null;
            string note = "";
            try
            {
                switch (name)
                {
                    // A bare button name presses it for one frame; with an argument, such as
                    // "primary=1", it matches no case and is reported as mistyped.
                    case var b when buttons.Contains(b) && arg == null:
                        pressed.Add(b);
                        Step();
                        break;
                    // "name,seconds": the button stays down until now plus seconds, and Wait runs
                    // exactly those frames, so "hold=secondary,1" at t = 3 holds until t = 4.
                    case "hold":
                        string[] h = arg.Split(',');
                        if (!buttons.Contains(h[0])) throw new FormatException();
                        float seconds = float.Parse(h[1], CultureInfo.InvariantCulture);
                        held[h[0]] = Time.time + seconds;
                        Wait(seconds);
                        break;
                    case "wait": Wait(float.Parse(arg, CultureInfo.InvariantCulture)); break;
                    case "aim": aim = ParseVector(arg); Step(); break;
                    case "move": move = ParseVector(arg); Step(); break;
                    case "level":
                        float oldMax = player.maxHealth;
                        player.level = float.Parse(arg, CultureInfo.InvariantCulture);
                        player.RecalculateStats();
                        // Damage already taken is kept: if max health rises from 110 to 143,
                        // health 80 becomes 113.
                        player.healthComponent.health += player.maxHealth - oldMax;
                        Step();
                        break;
                    case "give":
                        string[] g = arg.Split(',');
                        // An item name that is not found is reported as mistyped; the count must
                        // be an integer.
                        ItemDef item = RoR2Content.Items.Find(g[0]) ?? throw new FormatException();
                        playerMaster.inventory.GiveItem(item, int.Parse(g[1]));
                        Step();
                        break;
                    case "equip" when arg == null:
                        // Equips the plug-in's equipment, found by its def name.
                        playerMaster.inventory.SetEquipmentIndex(EquipmentCatalog.equipmentDefs.First(e => e.name == "DragonBomberAAEquip").equipmentIndex);
                        Step();
                        break;
                    case "unequip" when arg == null:
                        playerMaster.inventory.SetEquipmentIndex(EquipmentIndex.None);
                        Step();
                        break;
                    case "fly" when arg == null:
                        enemy.characterMotor.isFlying = true;
                        Step();
                        break;
                    case "skin":
                        player.modelLocator.modelTransform.GetComponent<ModelSkinController>().ApplySkin(int.Parse(arg));
                        Step();
                        note = " | model: " + Model(player);
                        break;
                    case "emote":
                        BoneMapper mapper = player.GetComponentInChildren<BoneMapper>(true);
                        // Returns without running a frame when the emote API was not loaded or the
                        // model has no mapper.
                        if (!emotes || !mapper) return $"emote unavailable: the emote API is not loaded | {Status()}";
                        CustomEmotesAPI.PlayAnimation(arg, mapper);
                        Step();
                        // Shows whether the StickyBombs child of each model is active after the
                        // emote started.
                        note = $" | emote {arg}: player StickyBombs {Active(player, "StickyBombs")}, enemy StickyBombs {Active(enemy, "StickyBombs")}";
                        break;
                    case "win":
                        // Accepts either a DifficultyIndex name or a number; names are
                        // case-sensitive.
                        if (!Enum.TryParse(arg, out DifficultyIndex difficulty)) throw new FormatException();
                        RoR2.Run.Win(difficulty, player);
                        Step();
                        break;
                    default: throw new FormatException();
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is OverflowException || e is NullReferenceException && arg == null)
            {
                // Parse failures, bad indexes, bad arguments and overflow are reported as
                // mistyped, and a NullReferenceException is too, but only when no argument was
                // given, as with "hold" and no '=', where arg.Split throws; other exceptions
                // propagate.
                return $"unknown or mistyped action: {action} | {Status()}";
            }
            return Status() + note;
        }

        /// <summary>
        /// Whether the named child of the model is active; a child that is not found throws.
        /// </summary>
        static string Active(CharacterBody body, string child) =>
            body.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild(child).gameObject.activeSelf ? "shown" : "hidden";

        /// <summary>Each renderer of the model with its mesh and its material's main texture.</summary>
        public static string Model(CharacterBody body) =>
            string.Join(", ", body.modelLocator.modelTransform.GetComponentsInChildren<SkinnedMeshRenderer>(true).Where(r => r.gameObject.name != "Hurtbox")
                .Select(r => $"{r.gameObject.name} mesh {r.sharedMesh?.name} material {r.sharedMaterial?.GetTexture("_MainTex")?.name ?? r.sharedMaterial?.name}{(r.gameObject.activeSelf ? "" : " (hidden)")}"));

        /// <summary>
        /// One body's health, position, each state machine as customName=state type, optionally
        /// each skill's state type, icon and stock, its buffs with remaining time, its flags, its
        /// speed and its wheelbone rotation.
        /// </summary>
        static string Body(CharacterBody body, bool skillsShown)
        {
            HealthComponent health = body.healthComponent;
            string machines = string.Join(" ", body.GetComponents<EntityStateMachine>().Select(m => $"{m.customName}={m.state?.GetType().Name}"));
            SkillLocator s = body.skillLocator;
            string skills = string.Join(" ", new[] { ("primary", s.primary), ("secondary", s.secondary), ("utility", s.utility), ("special", s.special) }
                .Select(p => $"{p.Item1}={p.Item2.skillDef?.activationState.stateType?.Name}({p.Item2.skillDef?.icon?.name}):{p.Item2.stock}"));
            string buffs = string.Join(",", body.activeBuffs.Select(b => $"{b.buff.name}({b.timer:0.0}s)"));
            Transform wheel = body.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("wheelbone");
            return $"{health.health:0.#}/{health.fullHealth:0.#} at {body.transform.position} [{machines}]{(skillsShown ? $" [{skills}]" : "")} buffs:{(buffs == "" ? "none" : buffs)} flags:{body.bodyFlags} speed:{body.moveSpeed:0.##} wheel:{wheel.localRotation}";
        }

        /// <summary>
        /// Returns the entries added since the last call and moves the counter to the list's end; a
        /// list of 5 with seen = 3 gives items 3 and 4 and leaves seen at 5. The items are copied
        /// first because a lazy query cannot use the ref parameter. A list that shrank gives
        /// nothing and lowers seen to its new length.
        /// </summary>
        static IEnumerable<T> Since<T>(List<T> list, ref int seen)
        {
            T[] items = list.Skip(seen).ToArray();
            seen = list.Count;
            return items;
        }

        /// <summary>
        /// Same scheme as Since, kept per health component; each new hit is its damage, with "!"
        /// for a crit, as in "12.5,30!".
        /// </summary>
        string Hits(CharacterBody body)
        {
            HealthComponent health = body.healthComponent;
            hitsSeen.TryGetValue(health, out int seen);
            hitsSeen[health] = health.taken.Count;
            return string.Join(",", health.taken.Skip(seen).Select(d => $"{d.damage:0.##}{(d.crit ? "!" : "")}"));
        }

        /// <summary>
        /// Maps each public static value of Bomber.Sounds, as a string, to its field name, so
        /// posted events show readable names.
        /// </summary>
        static readonly Dictionary<string, string> soundNames = typeof(Bomber.Sounds).GetFields(BindingFlags.Public | BindingFlags.Static)
            .ToDictionary(f => f.GetValue(null).ToString(), f => f.Name);

        /// <summary>The status line: both bodies, bombs, crosshair, equipment, and what happened since the last line.</summary>
        public string Status()
        {
            // Counted by name prefix, since instantiated copies carry a suffix such as "(Clone)".
            int bombs = Loop.SceneObjects.Count(o => o.name.StartsWith("BomberStickyBombPrefab"));
            GameObject crosshair = hud.crosshairInstance;
            // Active children whose names start with BomberCrosshairStack; 0 when there is no
            // crosshair.
            int pips = crosshair ? crosshair.transform.Cast<Transform>().Count(t => t.gameObject.name.StartsWith("BomberCrosshairStack") && t.gameObject.activeSelf) : 0;
            EquipmentSlot slot = player.equipmentSlot;
            EquipmentDef equipment = EquipmentCatalog.GetEquipmentDef(slot.equipmentIndex);
            // Entries read "event@object"; the event part is replaced by its Sounds field name
            // when it is known.
            string sounds = string.Join(",", Since(AkSoundEngine.posted, ref soundsSeen).Select(p => soundNames.TryGetValue(p.Split('@')[0], out string n) ? n + "@" + p.Split('@')[1] : p));
            string effects = string.Join(",", Since(EffectManager.spawned, ref effectsSeen));
            string stuns = string.Join(",", Since(SetStateOnHurt.stuns, ref stunsSeen).Select(s => $"{(s.target == enemy.gameObject ? "enemy" : s.target == player.gameObject ? "player" : s.target.name)} {s.duration}s"));
            string unlocks = string.Join(",", Since(AchievementManager.unlocked, ref unlocksSeen));
            // Building this line advances every counter, including hits, so a second Status with
            // no frame between lists no events.
            return $"t={Time.time:0.00} | player {Body(player, true)} hits:{Hits(player)} | enemy {Body(enemy, false)} hits:{Hits(enemy)} | bombs:{bombs} | crosshair:{(crosshair ? crosshair.name : "none")} pips:{pips} | equipment:{(equipment ? equipment.name : "none")} stock:{slot.stock} | sounds:{sounds} | effects:{effects} | stuns:{stuns} | unlocks:{unlocks}";
        }
    }
}
