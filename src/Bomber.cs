/*
 * Builds and registers a playable survivor by cloning the game's Commando body and replacing its
 * model, stats, skins, hurtbox, ragdoll and state machines. It then wires up four custom skills, a
 * survivor entry and a monster master that uses the same body. Awake drives everything in a fixed
 * order: config binding, asset and unlockable loading, body construction in CreatePrefab,
 * entity-state registration, survivor and skill setup in RegisterCharacter, and finally the
 * doppelganger master and hooks. The static characterPrefab is the shared state: CreatePrefab
 * fills it, and the later steps read or extend it, so none of them can run before CreatePrefab.
 * Skill icons depend on a config value that is read while the skills are built.
 */
using BepInEx;
using BepInEx.Configuration;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using EntityStates.Commando;
using EntityStates.Treebot.Weapon;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using R2API.Utils;
using RoR2;
using RoR2.Skills;
using KinematicCharacterController;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.UI;


namespace Bomber
{
    /// <summary>
    /// R2API must load before this plugin, while the emote integration is only a soft dependency.
    /// The network attribute requires every player in a session to run this mod at the same
    /// version, because the body, states and skills must match on all machines.
    /// </summary>
    [BepInDependency(R2API.R2API.PluginGUID)]
    [BepInDependency("com.weliveinasociety.CustomEmotesAPI", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(MODUID, "Bomber", "1.3.0")]
    [R2APISubmoduleDependency(nameof(PrefabAPI), nameof(SoundAPI), nameof(LanguageAPI), nameof(LoadoutAPI), nameof(DamageAPI), nameof(RecalculateStatsAPI), nameof(ItemAPI))]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    
    public class Bomber : BaseUnityPlugin
    {
        /// <summary>
        /// The plugin identifier passed to BepInPlugin. BepInEx also names the plugin's config file
        /// after it, so changing it starts a fresh config.
        /// </summary>
        public const string MODUID = "com.Garterio.Bomber";

        public static GameObject characterPrefab; // The character prefab. Contains all other objects and must be registered with the game
        /// <summary>
        /// Set by RegisterCharacter to a networked clone of the body's model base, and used as the
        /// survivor's display prefab.
        /// </summary>
        public GameObject characterDisplay; // A second copy of the character for use in menus
        /// <summary>
        /// Set by CreateDoppelganger. It is a character master clone, not a body, and its
        /// bodyPrefab points at characterPrefab.
        /// </summary>
        public GameObject doppelganger; // The monster copy of the character

        // Config
        public static ConfigEntry<float> crosshairSize;
        /// <summary>
        /// When false, the default, SetSkillIcon returns the newer sprites. When true, it returns
        /// the older ones.
        /// </summary>
        public static ConfigEntry<bool> skillIconSprite;

        // Character color, used for the body and the survivor entry
        private static readonly Color characterColor = new Color(0.7f, 0.7f, 0.9f);

        /// <summary>
        /// The order here matters. The config entries must exist before SetSkillIcon reads them
        /// during RegisterCharacter. The asset bundle and unlockable defs must be loaded before
        /// CreatePrefab uses them for the model, skins and survivor entry. CreatePrefab must finish
        /// before RegisterCharacter clones the display and before CreateDoppelganger points the
        /// master at the body.
        /// </summary>
        private void Awake()
        {
            // Set config values
            crosshairSize = Config.Bind<float>(new ConfigDefinition("Crosshair Size", "Size"), 60f, new ConfigDescription("Changes the size of the crosshair."));
            // Each entry is stored under a section and key in the plugin's config file, with
            // defaults of 60 for the crosshair size and false for the old icons. Within this
            // class, only skillIconSprite is read back.
            skillIconSprite = Config.Bind<bool>(new ConfigDefinition("Enable Old Skill Icon Sprites", "Enable"), false, new ConfigDescription("Enable the old skill icon sprites."));

            // Must run before any LoadAsset call on Assets.MainAssetBundle below, and before
            // Assets.charPortrait is read for the body's portrait.
            Assets.PopulateAssets(); // Asset management

            // Runs before CreatePrefab and RegisterCharacter, which read bomberUnlockDef and
            // bomberMasteryDef for the skins and the survivor entry.
            Achievements.RegisterUnlockables();

            // Runs before CreatePrefab, which reads Prefabs.Crosshair for the body's default
            // crosshair.
            Prefabs.CreatePrefabs();
            Equipment.AddEquip();
            // Fills characterPrefab; every later step in Awake reads it.
            CreatePrefab();

            // Registers the entity state types that the skill defs and state machines name, so
            // they resolve when those serialized types are looked up.
            RegisterStates();

            // RegisterCharacter calls SkillSetup at its end, so the skills are built after the
            // survivor def is added.
            RegisterCharacter();

            // Must follow CreatePrefab, because the master's bodyPrefab is set to characterPrefab.
            CreateDoppelganger();

            Hook.Hooks();

            // Emote support is added only when ModCompat reports the soft dependency as present;
            // otherwise the character loads without it.
            if (ModCompat.EmoteAPIEnabled)
            {
                ModCompat.AddEmoteSupport();
            }
        }

        #region character
        /// <summary>
        /// Removes the three placeholder children the Commando clone carries, then returns the
        /// model loaded from the asset bundle. CreatePrefab then builds new ModelBase, CameraPivot
        /// and AimOrigin objects. Unity defers Destroy until the end of the frame, so the old
        /// children still exist for the rest of the current call.
        /// </summary>
        private static GameObject CreateModel(GameObject main)
        {
            GameObject.Destroy(main.transform.Find("ModelBase").gameObject);
            GameObject.Destroy(main.transform.Find("CameraPivot").gameObject);
            GameObject.Destroy(main.transform.Find("AimOrigin").gameObject);

            var model = Assets.MainAssetBundle.LoadAsset<GameObject>("bomber"); // grab our predone 3d model

            return model;
        }

        /// <summary>
        /// Builds the whole body prefab in place on the static characterPrefab: clone, hierarchy,
        /// stats, movement, skins, ragdoll, hurtbox, effects and state machines, then registers the
        /// body. The skin code indexes baseRendererInfos as 0 body, 1 Head, 2 Wheel and 3
        /// StickyBombs, so that order must be kept if renderers are added or moved.
        /// </summary>
        internal static void CreatePrefab()
        {
            // first, we clone the commando body prefab from the resource folder
            // the clone is necessary as changing the commando prefab directly would change the actual commando
            characterPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), "DragonBomberBody", true);

            // set the network identity for co-op
            characterPrefab.GetComponent<NetworkIdentity>().localPlayerAuthority = true;

            // Added on the root, so every spawned instance of the body carries it.
            characterPrefab.AddComponent<StickyBombController>();

            // Strips the cloned placeholders before the replacement objects are created below.
            var model = CreateModel(characterPrefab);

            var modelBase = new GameObject("ModelBase");
            modelBase.transform.parent = characterPrefab.transform;
            // The capsule set up further down is 1.9 tall and centred on the root, so its bottom
            // sits at -0.95. Lowering the model base by 0.94 puts the model's origin about 0.01
            // above the bottom of the capsule.
            modelBase.transform.localPosition = new Vector3(0f, -0.94f, 0f);
            modelBase.transform.localRotation = Quaternion.identity;
            modelBase.transform.localScale = new Vector3(1f, 1f, 1f);

            var cameraPivot = new GameObject("CameraPivot");
            cameraPivot.transform.parent = modelBase.transform;
            // Relative to the body root, this pivot sits at -0.94 + 1.6 = 0.66.
            cameraPivot.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            cameraPivot.transform.localRotation = Quaternion.identity;
            cameraPivot.transform.localScale = Vector3.one;

            var aimOrigin = new GameObject("AimOrigin");
            aimOrigin.transform.parent = modelBase.transform;
            // Relative to the root, the aim origin ends at -0.94 + 2 = 1.06.
            // characterBody.aimOriginTransform is pointed at this object further down.
            aimOrigin.transform.localPosition = new Vector3(0f, 2f, 0f);
            aimOrigin.transform.localRotation = Quaternion.identity;
            aimOrigin.transform.localScale = Vector3.one;

            Transform modelTransform = model.transform;

            // Parenting under modelBase makes the model follow the base's -0.94 offset and its
            // rotation, with the model itself sitting at the base's origin.
            modelTransform.parent = modelBase.transform;
            modelTransform.localPosition = Vector3.zero;
            modelTransform.localScale = new Vector3(1f, 1f, 1f);
            modelTransform.localRotation = Quaternion.identity;

            // CharacterDirection turns targetTransform, here modelBase, at a turn speed of 720.
            // Because the camera pivot and aim origin are children of modelBase, they turn with
            // the model.
            CharacterDirection cd = characterPrefab.GetComponent<CharacterDirection>();
            cd.moveVector = Vector3.zero;
            cd.targetTransform = modelBase.transform;
            cd.overrideAnimatorForwardTransform = null;
            cd.rootMotionAccumulator = null;
            cd.modelAnimator = model.GetComponentInChildren<Animator>();
            cd.driveFromRootRotation = false;
            cd.turnSpeed = 720f;

            // CharacterBody governs a lot of the base behavior from health to stamina
            CharacterBody characterBody = characterPrefab.GetComponent<CharacterBody>();
            // These tokens get their text in RegisterCharacter through LanguageAPI, so the key
            // strings must match exactly.
            characterBody.name = "DragonBomberBody";
            characterBody.baseNameToken = "BOMBER_NAME";
            characterBody.subtitleNameToken = "BOMBER_SUBTITLE";
            // The assignment replaces whatever flags the Commando clone had, rather than adding
            // ImmuneToExecutes to them.
            characterBody.bodyFlags = CharacterBody.BodyFlags.ImmuneToExecutes;

            characterBody.rootMotionInMainState = false;
            characterBody.mainRootSpeed = 0;

            // Level stats are added once per level beyond the first, so max health at level 3 is
            // 100 + 2 × 35 = 170. Regen and damage follow the same rule; for example, damage at
            // level 5 is 12 + 4 × 2.4 = 21.6.
            characterBody.baseMaxHealth = 100;
            characterBody.levelMaxHealth = 35;


            characterBody.baseRegen = 1;

            characterBody.levelRegen = 0.33f;


            characterBody.baseMaxShield = 0;
            characterBody.levelMaxShield = 0;

            // A level stat of 0 means move speed stays 7 at every level.
            characterBody.baseMoveSpeed = 7f;
            characterBody.levelMoveSpeed = 0f;

            characterBody.baseAcceleration = 110;
            characterBody.baseJumpPower = 15;
            characterBody.levelJumpPower = 0;
            characterBody.baseDamage = 12;

            characterBody.levelDamage = 2.4f;
            characterBody.baseAttackSpeed = 1f;
            characterBody.levelAttackSpeed = 0;

            characterBody.baseCrit = 1;

            characterBody.levelCrit = 0;
            characterBody.baseArmor = 0;

            characterBody.levelArmor = 0;
            characterBody.baseJumpCount = 1;
            // Sprinting multiplies the base move speed of 7 by 1.45, giving 10.15.
            characterBody.sprintingSpeedMultiplier = 1.45f;
            characterBody.wasLucky = false;

            // Prefabs.Crosshair comes from the Prefabs class, whose CreatePrefabs Awake calls just
            // before this method.
            characterBody._defaultCrosshairPrefab = Prefabs.Crosshair;
            characterBody.hideCrosshair = false;
            characterBody.aimOriginTransform = aimOrigin.transform;
            characterBody.hullClassification = HullClassification.Human;

            characterBody.portraitIcon = Assets.charPortrait;

            characterBody.isChampion = false;

            characterBody.currentVehicle = null;

            // Index 0 selects the first entry of the skins array built further down, which is the
            // default skin.
            characterBody.skinIndex = 0U;

            // The arrival pod is the game's robocratepod prefab instead of the Commando's pod.
            characterBody.preferredPodPrefab = LegacyResourcesAPI.Load<GameObject>("prefabs/networkedobjects/robocratepod");

            // Uses the same characterColor as the survivor entry, so both show the same tint.
            characterBody.bodyColor = characterColor;

            CharacterMotor characterMotor = characterPrefab.GetComponent<CharacterMotor>();
            characterMotor.walkSpeedPenaltyCoefficient = 1f;
            characterMotor.characterDirection = cd;
            characterMotor.muteWalkMotion = false;
            // Matches the Rigidbody mass set further down; both are 160.
            characterMotor.mass = 160f;
            characterMotor.airControl = 0.25f;
            characterMotor.disableAirControlUntilCollision = false;
            characterMotor.generateParametersOnAwake = true;

            InputBankTest inputBankTest = characterPrefab.GetComponent<InputBankTest>();
            inputBankTest.moveVector = Vector3.zero;

            CameraTargetParams cameraTargetParams = characterPrefab.GetComponent<CameraTargetParams>();
            // Copies the Commando's camera parameters, so the camera framing follows the stock
            // Commando values.
            cameraTargetParams.cameraParams = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponent<CameraTargetParams>().cameraParams;
            cameraTargetParams.cameraPivotTransform = null;
            cameraTargetParams.recoil = Vector2.zero;
            cameraTargetParams.dontRaycastToPivot = false;

            // Points the locator at the new model and base. RegisterCharacter later clones
            // modelBaseTransform from here to build the display prefab.
            ModelLocator modelLocator = characterPrefab.GetComponent<ModelLocator>();
            modelLocator.modelTransform = modelTransform;
            modelLocator.modelBaseTransform = modelBase.transform;
            modelLocator.dontReleaseModelOnDeath = false;
            modelLocator.autoUpdateModelTransform = true;
            modelLocator.dontDetatchFromParent = false;
            modelLocator.noCorpse = false;
            modelLocator.normalizeToFloor = false;
            modelLocator.preserveModel = false;

            // The model asset's ChildLocator must hold Head, Wheel and StickyBombs, plus the
            // ragdoll bone names used below. The FindChild lookups depend on those exact names.
            ChildLocator childLocator = model.GetComponent<ChildLocator>();

            // Slot order in baseRendererInfos is 0 body, 1 Head, 2 Wheel, 3 StickyBombs. The mesh
            // replacements and material swaps below address these slots by index.
            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            characterModel.body = characterBody;
            characterModel.baseRendererInfos = new CharacterModel.RendererInfo[]
            {
            new CharacterModel.RendererInfo
            {
                // The body slot takes the first SkinnedMeshRenderer found anywhere under the
                // model. The other three slots are looked up under their named children. Reading
                // .material gives each renderer its own material instance.
                defaultMaterial = model.GetComponentInChildren<SkinnedMeshRenderer>().material,
                renderer = model.GetComponentInChildren<SkinnedMeshRenderer>(),
                defaultShadowCastingMode = ShadowCastingMode.On,
                ignoreOverlays = false
            },
            new CharacterModel.RendererInfo
            {
                renderer = childLocator.FindChild("Head").GetComponentInChildren<SkinnedMeshRenderer>(),
                defaultMaterial = childLocator.FindChild("Head").GetComponentInChildren<SkinnedMeshRenderer>().material,
                defaultShadowCastingMode = ShadowCastingMode.On,
                ignoreOverlays = false
            },
           new CharacterModel.RendererInfo
            {
                renderer = childLocator.FindChild("Wheel").GetComponentInChildren<SkinnedMeshRenderer>(),
                defaultMaterial = childLocator.FindChild("Wheel").GetComponentInChildren<SkinnedMeshRenderer>().material,
                defaultShadowCastingMode = ShadowCastingMode.On,
                ignoreOverlays = false
            },
            new CharacterModel.RendererInfo
            {
                renderer = childLocator.FindChild("StickyBombs").GetComponentInChildren<SkinnedMeshRenderer>(),
                defaultMaterial = childLocator.FindChild("StickyBombs").GetComponentInChildren<SkinnedMeshRenderer>().material,
                defaultShadowCastingMode = ShadowCastingMode.On,
                ignoreOverlays = false
            }
            };
            characterModel.autoPopulateLightInfos = true;
            characterModel.invisibilityCount = 0;
            characterModel.temporaryOverlays = new List<TemporaryOverlay>();

            // Writes the private mainSkinnedMeshRenderer field by reflection. It is read back
            // below as the renderer for the first mesh replacement of both skins.
            Reflection.SetFieldValue(characterModel, "mainSkinnedMeshRenderer", characterModel.baseRendererInfos[0].renderer.gameObject.GetComponent<SkinnedMeshRenderer>());


            // This resolves to the same model object, because GetComponentInChildren also checks
            // the root, whose ModelLocator.modelTransform was set to the model above.
            // characterModel2 is therefore the CharacterModel configured just above.
            GameObject gameObject = characterPrefab.GetComponentInChildren<ModelLocator>().modelTransform.gameObject;

            CharacterModel characterModel2 = gameObject.GetComponent<CharacterModel>();

            var skinController = gameObject.AddComponent<ModelSkinController>();
            var model2ChildLocator = gameObject.GetComponent<ChildLocator>();

            // The body renderer stored a few lines earlier; both skins swap meshes on it.
            SkinnedMeshRenderer mainRenderer = Reflection.GetFieldValue<SkinnedMeshRenderer>(characterModel2, "mainSkinnedMeshRenderer");

            // Each key serves as both the skin's Name and its NameToken. The mastery key begins
            // with a T and is used exactly as spelled in both places.
            LanguageAPI.Add("BOMBERBODY_DEFAULT_SKIN_NAME", "Default");
            LanguageAPI.Add("TBOMBERBODY_MASTERY_SKIN_NAME", "Solus");

            // Default skin
            LoadoutAPI.SkinDefInfo skinDefInfo = new LoadoutAPI.SkinDefInfo
            {
                BaseSkins = System.Array.Empty<SkinDef>(),
                MinionSkinReplacements = new SkinDef.MinionSkinReplacement[0],
                ProjectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[0],
                GameObjectActivations = new SkinDef.GameObjectActivation[]
                {
                    new SkinDef.GameObjectActivation
                    {
                        // The default skin switches on the head, wheel and bomb parts, while the
                        // mastery skin lists no activations.
                        gameObject = model2ChildLocator.FindChild("Head").gameObject,
                        shouldActivate = true
                    },
                    new SkinDef.GameObjectActivation
                    {
                        gameObject = model2ChildLocator.FindChild("Wheel").gameObject,
                        shouldActivate = true
                    },
                    new SkinDef.GameObjectActivation
                    {
                        gameObject = model2ChildLocator.FindChild("StickyBombs").gameObject,
                        shouldActivate = true
                    }
                },
                Icon = LoadoutAPI.CreateSkinIcon(Color.white, new Color(0.5686275f, 0.6745098f, 0.8117647f), new Color(0.6784314f, 0.6666667f, 0.7098039f), new Color(0.1490196f, 0.172549f, 0.2352941f)),
                // We're just replacing the identical meshes here
                MeshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                    {
                        renderer = mainRenderer,
                        mesh = mainRenderer.sharedMesh
                    },
                    new SkinDef.MeshReplacement
                    {
                        renderer = characterModel2.baseRendererInfos[1].renderer,
                        mesh = model2ChildLocator.FindChild("Head").gameObject.GetComponent<SkinnedMeshRenderer>().sharedMesh
                    },
                    new SkinDef.MeshReplacement
                    {
                        renderer = characterModel2.baseRendererInfos[2].renderer,
                        mesh = model2ChildLocator.FindChild("Wheel").gameObject.GetComponent<SkinnedMeshRenderer>().sharedMesh
                    },
                    new SkinDef.MeshReplacement
                    {
                        renderer = characterModel2.baseRendererInfos[3].renderer,
                        mesh = model2ChildLocator.FindChild("StickyBombs").gameObject.GetComponent<SkinnedMeshRenderer>().sharedMesh
                    }
                },
                Name = "BOMBERBODY_DEFAULT_SKIN_NAME",
                NameToken = "BOMBERBODY_DEFAULT_SKIN_NAME",
                RendererInfos = characterModel2.baseRendererInfos,
                RootObject = gameObject,
                UnlockableDef = Achievements.bomberUnlockDef
            };

            // The material edits below go into this copy, which later replaces the default skin's
            // RendererInfos. This keeps them in a separate array from
            // characterModel2.baseRendererInfos.
            CharacterModel.RendererInfo[] defaultRenderers2 = skinDefInfo.RendererInfos;
            CharacterModel.RendererInfo[] dwRenderersVanilla2 = new CharacterModel.RendererInfo[defaultRenderers2.Length];

            defaultRenderers2.CopyTo(dwRenderersVanilla2, 0);

            Material dwMat = dwRenderersVanilla2[0].defaultMaterial;
            // Unity's implicit bool is true when the body slot has a live material. The same flag
            // also gates the mastery skin's material swaps further down.
            bool hasDefaultMaterial = dwMat;

            if (hasDefaultMaterial)
            {
                // A single material, built from the main texture of the bundle's "bomber"
                // material, is shared by the body, head and wheel (slots 0 to 2).
                dwMat = Utils.InstantiateMaterial(Color.white, Assets.MainAssetBundle.LoadAsset<Material>("bomber").GetTexture("_MainTex"), Color.black, 0f, null, 1f, null);
                dwRenderersVanilla2[0].defaultMaterial = dwMat;
                dwRenderersVanilla2[1].defaultMaterial = dwMat;
                dwRenderersVanilla2[2].defaultMaterial = dwMat;
            }

            dwMat = dwRenderersVanilla2[1].defaultMaterial;
            dwMat = dwRenderersVanilla2[2].defaultMaterial;

            // The check reads slot 2's material, which the block above has just replaced whenever
            // the body material existed, so in that case the bomb material is applied too.
            if (dwMat)
            {
                // The bomb slot (3) gets an emissive material built from the sticky bomb texture
                // and its emission map.
                dwMat = Utils.InstantiateMaterial(Color.white, Assets.MainAssetBundle.LoadAsset<Material>("stickybomb").GetTexture("_MainTex"), new Color(0f, 2f, 0.9960784f), 1f, Assets.MainAssetBundle.LoadAsset<Material>("stickybomb").GetTexture("_EmissionMap"), 1f, null);
                dwRenderersVanilla2[3].defaultMaterial = dwMat;
            }

            dwMat = dwRenderersVanilla2[3].defaultMaterial;

            // Swaps the initializer's renderer infos for the edited copy before the skin def is
            // created.
            skinDefInfo.RendererInfos = dwRenderersVanilla2;

            SkinDef defaultSkin = LoadoutAPI.CreateNewSkinDef(skinDefInfo);


            // Master skin
            LoadoutAPI.SkinDefInfo skinDefInfo2 = new LoadoutAPI.SkinDefInfo
            {
                BaseSkins = System.Array.Empty<SkinDef>(),
                MinionSkinReplacements = new SkinDef.MinionSkinReplacement[0],
                ProjectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[0],
                GameObjectActivations = new SkinDef.GameObjectActivation[0],
                Icon = LoadoutAPI.CreateSkinIcon(Color.white, new Color(0.4941176f, 0.509804f, 0.5568628f), new Color(0.1803922f, 0.2196078f, 0.2117647f), new Color(0.03529412f, 0.09019608f, 0.1803922f)),
                MeshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                    {
                        // The mastery skin swaps only the body and head meshes, to mBomber and
                        // mHead; the wheel and bombs keep their default meshes.
                        renderer = mainRenderer,
                        mesh = Assets.MainAssetBundle.LoadAsset<Mesh>("mBomber")
                    },
                    new SkinDef.MeshReplacement
                    {
                        renderer = dwRenderersVanilla2[1].renderer,
                        mesh = Assets.MainAssetBundle.LoadAsset<Mesh>("mHead")
                    }
                },
                Name = "TBOMBERBODY_MASTERY_SKIN_NAME",
                NameToken = "TBOMBERBODY_MASTERY_SKIN_NAME",
                RendererInfos = characterModel2.baseRendererInfos,
                RootObject = gameObject,
                UnlockableDef = Achievements.bomberMasteryDef
            };

            // skinDefInfo.RendererInfos now holds the default skin's edited array. The mastery
            // copy therefore starts from the default skin's materials, and slot 3 keeps the
            // emissive sticky bomb material.
            CharacterModel.RendererInfo[] defaultRenderers = skinDefInfo.RendererInfos;
            CharacterModel.RendererInfo[] dwRenderersVanilla = new CharacterModel.RendererInfo[defaultRenderers.Length];

            defaultRenderers.CopyTo(dwRenderersVanilla, 0);

            dwMat = dwRenderersVanilla[0].defaultMaterial;

            // The body and wheel (slots 0 and 2) get a material built from the mastery texture,
            // and the head gets its own material next.
            if (hasDefaultMaterial)
            {
                dwMat = Utils.InstantiateMaterial(Color.white, Assets.MainAssetBundle.LoadAsset<Material>("masterybomber").GetTexture("_MainTex"), Color.black, 0f, null, 1f, null);
                dwRenderersVanilla[0].defaultMaterial = dwMat;
                dwRenderersVanilla[2].defaultMaterial = dwMat;
            }

            dwMat = dwRenderersVanilla[0].defaultMaterial;

            if (hasDefaultMaterial)
            {
                // Uses the bundle's head material directly instead of building a new one.
                dwMat = Assets.MainAssetBundle.LoadAsset<Material>("masterybomberhead");
                dwRenderersVanilla[1].defaultMaterial = dwMat;
            }

            dwMat = dwRenderersVanilla[1].defaultMaterial;

            // Replaces the initializer's RendererInfos, which pointed at
            // characterModel2.baseRendererInfos, with the edited copy.
            skinDefInfo2.RendererInfos = dwRenderersVanilla;

            // In the skins array assigned next, position is the skin index: default is 0 and
            // mastery is 1. This matches skinIndex 0 on the body.
            SkinDef mastery = LoadoutAPI.CreateNewSkinDef(skinDefInfo2);

            // done last so both skins can be added at once
            skinController.skins = new SkinDef[]
            {
            defaultSkin,
            mastery
            };

            // Ragdoll bones share the commando's ragdoll physics material
            PhysicMaterial ragdollMaterial = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponentInChildren<RagdollController>().bones[1].GetComponent<Collider>().material;

            // Added to the model. Its bones get the physics material taken from the second ragdoll
            // bone collider of the Commando body.
            var ragdollController = model.AddComponent<RagdollController>();

            // FindChild returns null for any name the ChildLocator lacks, so this array can hold
            // nulls; the loop below skips them.
            ragdollController.bones = new UnityEngine.Transform[]
            {
                model2ChildLocator.FindChild("stomach"),
                model2ChildLocator.FindChild("chest"),
                model2ChildLocator.FindChild("head"),
                model2ChildLocator.FindChild("bomb.r"),
                model2ChildLocator.FindChild("bomb.l"),
                model2ChildLocator.FindChild("lower_arm.r"),
                model2ChildLocator.FindChild("upper_arm.r"),
                model2ChildLocator.FindChild("upper_arm.l"),
                model2ChildLocator.FindChild("lower_arm.l"),
                model2ChildLocator.FindChild("wheelbone")
            };

            // Each bone that was found moves to the ragdoll layer and, if it has a collider, takes
            // the Commando ragdoll material on both material properties.
            foreach (Transform bone in ragdollController.bones)
            {
                if (bone)
                {
                    bone.gameObject.layer = LayerIndex.ragdoll.intVal;
                    Collider boneCollider = bone.GetComponent<Collider>();
                    if (boneCollider)
                    {
                        boneCollider.material = ragdollMaterial;
                        boneCollider.sharedMaterial = ragdollMaterial;
                    }
                }
            }

            TeamComponent teamComponent = characterPrefab.GetComponent<TeamComponent>();

            teamComponent.hideAllyCardDisplay = false;
            teamComponent.teamIndex = TeamIndex.None;

            // Here's our health component
            HealthComponent healthComponent = characterPrefab.GetComponent<HealthComponent>();
            healthComponent.health = 110f;
            healthComponent.shield = 0f;
            healthComponent.barrier = 0f;
            healthComponent.magnetiCharge = 0f;
            healthComponent.body = null;
            healthComponent.dontShowHealthbar = false;
            healthComponent.globalDeathEventChanceCoefficient = 1f;

            // Sets the interaction reach to 3 units.
            characterPrefab.GetComponent<Interactor>().maxInteractionDistance = 3f;
            characterPrefab.GetComponent<InteractionDriver>().highlightInteractor = true;

            SfxLocator sfxLocator = characterPrefab.GetComponent<SfxLocator>();
            // Death, landing and fall damage reuse the game's generic character sound events; the
            // bark, open and alive-loop events are set to empty strings.
            sfxLocator.deathSound = "Play_ui_player_death";
            sfxLocator.barkSound = "";
            sfxLocator.openSound = "";
            sfxLocator.landingSound = "Play_char_land";
            sfxLocator.fallDamageSound = "Play_char_land_fall_damage";
            sfxLocator.aliveLoopStart = "";
            sfxLocator.aliveLoopStop = "";

            // The Rigidbody is kinematic with gravity off, so physics does not move it;
            // KinematicCharacterMotor drives it. Its mass matches CharacterMotor's 160.
            Rigidbody rigidbody = characterPrefab.GetComponent<Rigidbody>();
            rigidbody.mass = 160f;
            rigidbody.drag = 0f;
            rigidbody.angularDrag = 0f;
            rigidbody.useGravity = false;
            rigidbody.isKinematic = true;
            rigidbody.interpolation = RigidbodyInterpolation.None;
            rigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            rigidbody.constraints = RigidbodyConstraints.None;

            // This bit here is to allow for proper movements
            CapsuleCollider capsuleCollider = characterPrefab.GetComponent<CapsuleCollider>();
            capsuleCollider.isTrigger = false;
            capsuleCollider.material = null;
            capsuleCollider.center = new Vector3(0f, 0f, 0f);
            capsuleCollider.radius = 0.7f;
            capsuleCollider.height = 1.9f;
            // A direction of 1 aligns the capsule with the Y axis, so the 1.9 height is vertical.
            // With a radius of 0.7, the body is 1.4 wide.
            capsuleCollider.direction = 1;

            // KinematicCharacterMotor is our base physics, it tells the body how tall and wide it should be, how easily it can traverse, etc.
            KinematicCharacterMotor kinematicCharacterMotor = characterPrefab.GetComponent<KinematicCharacterMotor>();
            // Links the motor to the CharacterMotor, capsule and Rigidbody configured above.
            kinematicCharacterMotor.CharacterController = characterMotor;
            kinematicCharacterMotor.Capsule = capsuleCollider;
            kinematicCharacterMotor.Rigidbody = rigidbody;

            capsuleCollider.radius = 0.7f;
            capsuleCollider.height = 1.9f;
            capsuleCollider.center = new Vector3(0f, 0f, 0f);
            capsuleCollider.material = null;

            kinematicCharacterMotor.DetectDiscreteCollisions = false;
            kinematicCharacterMotor.GroundDetectionExtraDistance = 0f;
            kinematicCharacterMotor.MaxStepHeight = 0.2f;
            kinematicCharacterMotor.MinRequiredStepDepth = 0.1f;
            // Slopes up to 55 degrees count as stable ground, and ledge handling stays on.
            kinematicCharacterMotor.MaxStableSlopeAngle = 55f;
            kinematicCharacterMotor.MaxStableDistanceFromLedge = 0.5f;
            kinematicCharacterMotor.PreventSnappingOnLedges = false;
            kinematicCharacterMotor.MaxStableDenivelationAngle = 55f;
            kinematicCharacterMotor.RigidbodyInteractionType = RigidbodyInteractionType.None;
            kinematicCharacterMotor.PreserveAttachedRigidbodyMomentum = true;
            kinematicCharacterMotor.HasPlanarConstraint = false;
            kinematicCharacterMotor.PlanarConstraintAxis = Vector3.up;
            kinematicCharacterMotor.StepHandling = StepHandlingMethod.None;
            kinematicCharacterMotor.LedgeHandling = true;
            kinematicCharacterMotor.InteractiveRigidbodyHandling = true;
            kinematicCharacterMotor.SafeMovement = false;

            // this is how the game groups the hurtboxes of the model
            var hurtboxGroup = model.AddComponent<HurtBoxGroup>();

            // this hurtbox governs all incoming damage. You'll want to make sure it has health component set for it
            var mainHurtbox = model.GetComponentInChildren<CapsuleCollider>().gameObject.AddComponent<HurtBox>();
            // The hurtbox sits on the entityPrecise layer, is marked as the bullseye, and takes
            // index 0 in its group.
            mainHurtbox.gameObject.layer = LayerIndex.entityPrecise.intVal;
            mainHurtbox.healthComponent = healthComponent;
            mainHurtbox.isBullseye = true;
            mainHurtbox.damageModifier = HurtBox.DamageModifier.Normal;
            mainHurtbox.hurtBoxGroup = hurtboxGroup;
            mainHurtbox.indexInGroup = 0;

            // The group must agree with the hurtbox set above: one hurtbox at index 0, which is
            // also the main hurtbox, and a bullseye count of 1.
            hurtboxGroup.hurtBoxes = new HurtBox[]
            {
            mainHurtbox
            };
            hurtboxGroup.mainHurtBox = mainHurtbox;
            hurtboxGroup.bullseyeCount = 1;

            // Grab the engineer's SprintEffectController
            var loadedSprinteffectController = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/EngiBody").GetComponentInChildren<SprintEffectController>();

            // Copy and rename the SprintSound game object, from the engineer's character body model
            var characterSprintSoundComponent = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/EngiBody").transform.Find("ModelBase").Find("mdlEngi").Find("SprintSoundFX").gameObject, "BomberSprintSoundFX");
            // Copy and rename the dust Particle System effect for sprinting, from the engineer's character body model
            var characterSprintDustEffect = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/EngiBody").transform.Find("ModelBase").Find("mdlEngi").Find("SprintDust").gameObject, "BomberSprintDust");
            // Add these GameObjects to the model 
            characterSprintSoundComponent.AddComponent<NetworkIdentity>();
            // Both clones of the Engineer's sprint objects get a NetworkIdentity and are parented
            // at the model's local origin, so they travel with the model.
            characterSprintDustEffect.AddComponent<NetworkIdentity>();
            characterSprintSoundComponent.transform.SetParent(model.transform);
            characterSprintDustEffect.transform.SetParent(model.transform);
            characterSprintSoundComponent.transform.localPosition = Vector3.zero;
            characterSprintDustEffect.transform.localPosition = Vector3.zero;

            // Looping sound when it's walking around. 
            var characterLoopSoundMovementComponent = characterPrefab.AddComponent<LoopSoundWhileCharacterMoving>();
            characterLoopSoundMovementComponent.startSoundName = "Play_MULT_move_loop";
            characterLoopSoundMovementComponent.stopSoundName = "Stop_MULT_move_loop";
            characterLoopSoundMovementComponent.minSpeed = 3.0f;
            characterLoopSoundMovementComponent.requireGrounded = false;
            characterLoopSoundMovementComponent.disableWhileSprinting = false;
            characterLoopSoundMovementComponent.applyScale = true;

            // Skating sparks and particles when it's moving fast
            var skateSparks = model.AddComponent<SkateSparks>();
            skateSparks.maxStress = 16;
            skateSparks.minStressForEmission = 4;
            skateSparks.overspeedStressCoefficient = 40;
            skateSparks.accelerationStressCoefficient = 8;
            skateSparks.perpendicularTravelStressCoefficient = 22;
            skateSparks.maxEmissionRate = 400;
            skateSparks.landingStress = 4;
            skateSparks.leftParticleSystem = characterSprintDustEffect.GetComponent<ParticleSystem>();


            // Reads aim from the input bank and facing from CharacterDirection. Pitch is limited
            // to -50 to 55 and yaw to ±44, with the give-up ranges and an 8 second give-up
            // duration.
            AimAnimator aimAnimator = model.AddComponent<AimAnimator>();
            aimAnimator.inputBank = inputBankTest;
            aimAnimator.directionComponent = cd;
            aimAnimator.pitchRangeMax = 55f;
            aimAnimator.pitchRangeMin = -50f;
            aimAnimator.yawRangeMin = -44f;
            aimAnimator.yawRangeMax = 44f;
            aimAnimator.pitchGiveupRange = 30f;
            aimAnimator.yawGiveupRange = 10f;
            aimAnimator.giveupDuration = 8f;

            #region EntityStates
            // GetComponent returns the first EntityStateMachine, which the Commando clone already
            // carried. The two machines added below are appended after it, so this lookup and the
            // death behaviour still get the original machine.
            EntityStateMachine entityStateMachine = characterBody.GetComponent<EntityStateMachine>();
            entityStateMachine.mainStateType = new SerializableEntityStateType(typeof(BomberMain));

            CharacterDeathBehavior characterDeathBehavior = characterPrefab.GetComponent<CharacterDeathBehavior>();
            characterDeathBehavior.deathStateMachine = characterPrefab.GetComponent<EntityStateMachine>();
            characterDeathBehavior.deathState = new SerializableEntityStateType(typeof(DeathState));

            // Both added machines idle until a skill puts a state on them. The utility skill names
            // "PoppyBomb" as its activation machine, so that customName must match exactly.
            var poppy = characterPrefab.AddComponent<EntityStateMachine>();
            poppy.customName = "PoppyBomb";
            poppy.initialStateType = new SerializableEntityStateType(typeof(Idle));
            poppy.mainStateType = new SerializableEntityStateType(typeof(Idle));
            var poppydetonate = characterPrefab.AddComponent<EntityStateMachine>();
            poppydetonate.customName = "PoppyBombDetonate";
            poppydetonate.initialStateType = new SerializableEntityStateType(typeof(Idle));
            poppydetonate.mainStateType = new SerializableEntityStateType(typeof(Idle));

            var network = characterBody.GetComponent<NetworkStateMachine>();

            // Appending the two machines to NetworkStateMachine's list lets their states be
            // synchronised for other players. They go after the machines inherited from the clone.
            var stateMachines = network.stateMachines.ToList();
            stateMachines.Add(poppy);
            stateMachines.Add(poppydetonate);
            network.stateMachines = stateMachines.ToArray();


            #endregion
            // Registers the finished body with the content system, so every change to
            // characterPrefab must be made before this call.
            ContentAddition.AddBody(characterPrefab);
        }

        private void RegisterCharacter()
        {
            // Clones the model base, including the model, skin controller and renderers, as the
            // character-select display. It relies on CreatePrefab having run.
            characterDisplay = PrefabAPI.InstantiateClone(characterPrefab.GetComponent<ModelLocator>().modelBaseTransform.gameObject, "BomberDisplay", true);
            characterDisplay.AddComponent<NetworkIdentity>();

            // Clear shader keywords on cloned commando materials so they don't render transparent
            var skins = characterDisplay.GetComponentInChildren<ModelSkinController>().skins;
            foreach (var skin in skins)
            {
                var renderinfo = skin.rendererInfos;

                for (int i = 0; i < renderinfo.Length; i++)
                {
                    // The match is a substring test on the material's name, so any skin material
                    // whose name contains that clone name has its keywords cleared.
                    if (renderinfo[i].defaultMaterial.name.Contains("matCommandoDualies(Clone)"))
                    {
                        renderinfo[i].defaultMaterial.shaderKeywords = null;
                    }
                }
            }

            // Text for BOMBER_DESCRIPTION. The style tags are the game's rich-text classes, and
            // lines are joined with both \r\n and Environment.NewLine.
            var desc = "Bomber is a great mid-range AOE damage dealer with great damage and Crowd Control output." +
             "<style=cSub>" +
             "\r\n\r\n< ! > Sticky Bomb excels at mid-range, good placement, positioning and specially good active bomb count management is required for the best damage output and wave clearing. A good aim and enemy movement prediction is also required to get the bonus damage output." + System.Environment.NewLine +
             "<style=cSub>\r\n\r\n< ! > Detonate has no cooldown, so it can be spammed with no negative consequences. For short-range encounters, it can be used immediately after the first bomb is active, for quick damage output." + System.Environment.NewLine +
             "<style=cSub>\r\n\r\n< ! > Poppy Bomb is a great utility to keep Bomber out of danger, it's low cd ensures you're constantly in the air. Additionally it can be used aggressively to blast your enemies away from battle for a while." + System.Environment.NewLine +
             "<style=cSub>\r\n\r\n< ! > Flash Bomb is a great source of AOE damage and Crowd Control. With very low cd, it's possible to take control of enemy waves and ensure they'll stay where you want them to be, while also giving you a good time frame to get your Sticky Bombs placed right in their faces.";
            // Text for BOMBER_OUTRO and BOMBER_FAIL, which the survivor def uses as its escape and
            // escape-failure ending lines.
            var outro = "..and so he left, seeking the destruction of his next target.";
            var outroFailure = "..and so he vanished, saddened by the missed opportunities.";
            // Registered below as BOMBER_LORE.
            var loreDesc =
"\"Sure you ain't gonna help 'em?\"\r\n" +
"\r\n" +
"The prosthetic globe's induction motors chitter here and there in brief electrical whirs, keeping her client perfectly poised as he turns his head to reply.\r\n" +
"\r\n" +
"\"Am I not paying you enough yet, miss?\"\r\n" +
"\r\n" +
"\"No, no, I just- Look, man, money's good. All I'm sayin' is, you got arms like you bench-press boulders for a livin', and I reckon we'd be better off wrappin' this thing up sooner rather'n later.\"\r\n" +
"\r\n" +
"Beside him, her weary colleague suppresses a grunt as they heave their full body weight onto the wedged crowbar, coaxing a strained groan out of the crate's plasteel rivets. The softly humming sphere makes no moves to bear its rider any closer.\r\n" +
"\r\n" +
"\"This loading bay is slated for a colony ship, yes?\"\r\n" +
"\r\n" +
"\"Yeah, n' I get that, but we seen a couple more'a them UAS boys-in-blue on our way in here'n we shoulda, don't'cha think, big man?\"\r\n" +
"\r\n" +
"\"By the crew's quarters. Here, we have three sets of eyes, three sets of ears, plenty of time to work with... and your friend, who could use the exercise.\"\r\n" +
"\r\n" +
"She takes a second to draft up a suitably pointed retort before the thought is cut by the sharp crack of a popped rivet, giving her accomplice just a moment to steady their grip on the crowbar as the rest start to shear away in rapid-fire. They barely manage to get their footing and step aside from the freed panel while it falls forwards on its remaining hinges, prompting a curse under the woman's breath at the loud clap of its collision with the floor. Wordlessly, the man glides ahead.\r\n" +
"\r\n" +
"\"...Ain't no way someone didn't hear that.\"\r\n" +
"\r\n" +
"He rolls up onto the fallen plate, unfazed by her insistent tapping on his arm, and runs his gaze over the crate's contents. An old MUL-T unit; outdated, speckled all over with paint chips and rust. Newer models had already made circulation all the way out to Solus. They won't miss this one too badly.\r\n" +
"\r\n" +
"\"You listenin' to me? Wrap this shit up n' let's go, man. C'mon!\"\r\n" +
"\r\n" +
"Her client pulls a fist-sized parcel from his vest, wedging it into the robot's memory bay before tearing one of a pair of oblong plastic tags off of the package's side. A little indicator light set on the token's edge flickers softly as he tosses it over to the freight-runner with the crowbar, leaving them stumbling to catch it without dropping the tool in the process. Still adjusting the parcel's position with one hand, he idly brushes at his shoulder, shooing away the woman's attempts to prod him along with the same sort of graceful empathy one might set aside for a particularly tenacious mosquito.\r\n" +
"\r\n" +
"\"You can leave at any time, miss.\"\r\n" +
"\r\n" +
"\"I can-! Ohhhhh-ho-ho-ho, this motherfucker. Alright, you look HERE, mister funny man, all high-up on your fuckin' CLOWN-ass circus ball-\"\r\n" +
"\r\n" +
"The double-handed shove she throws at his back is met by a clean forwards pivot atop the sphere, putting him just beyond her reach. He swivels at the waist on the spot, catching her by a wrist as she tries to fight her own momentum, and sends her footing wildly off-kilter with one sharp tug. Adrenaline surges, muscles tense, eyes shut - she knows the counterattack is coming, and she knows there's no way she can stop it.\r\n" +
"\r\n" +
"A plastic card is soundly pressed into her palm.\r\n" +
"\r\n" +
"Her accomplice, mid-windup to take a swing with the crowbar, pauses in tension.\r\n" +
"\r\n" +
"Again, he speaks.\r\n" +
"\r\n" +
"\"You are free to go.\"\r\n" +
"\r\n" +
"Still half-sensing a blow to come, it takes her a second to gather her wits. The grip on her arm is gradually eased as she regains her balance, leaving her free to pull herself away from his reach, and she breaks off to slither brusquely away, inspecting the card once she's gotten a few sour sideways glances out of her system.\r\n" +
"\r\n" +
"It's a credit card.\r\n" +
"\r\n" +
"A CORPORATE ACCESS credit card.\r\n" +
"\r\n" +
"In a rush, she seizes up in frantic gestures for her partner to hurry over, leaving their client to pull the stored robot from its crate.\r\n" +
"\r\n" +
"\"You- You're seein' this, right? Ain't jus' me?\"\r\n" +
"\r\n" +
"Dropping the lookout routine, they can only take a couple steps before the faint huff of a far-off pneumatic door ripples out over the sprawling maze of waiting cargo, stopping them in their tracks. Delicately, they dip to a crouch and set down the crowbar, their voice falling to an urgent hiss as they slink to her in measured silence.\r\n" +
"\r\n" +
"\"Man said go. We walk away now.\"\r\n" +
"\r\n" +
"\"With that freak-show still rollin' around!? If this uppity fuck gets caught n' rats us out, then this card gets shut down on the spot, AND we get the UES tailin' our asses all the way off to Tahiti and back. If we ain't around keepin' his head down on the way out, then big ol' mister fuckin' bowling-ball over there's gonna be stickin' out like-\"\r\n" +
"\r\n" +
"KA-CHUNK.\r\n" +
"\r\n" +
"The MUL-T beats a fresh rivet into the crate at full tilt, very nearly ending the conversation on a double cardiac arrest. The far-off shouts for identification which follow immediately afterwards seem awfully intent on finishing what the rivet gun started.\r\n" +
"\r\n" +
"Siezing her wrist so tightly that she feels something pop, the freight-runner takes off in a dire sprint, leaving the robot behind as it reels back to knock in another rivet. She hardly has a moment to look around before she's swept up in their escape, but it's long enough for her to tell that their client has either ditched them completely or evaporated on the spot, and as far as she cares at the moment, that makes it a big fat load of not-her-problem.\r\n" +
"\r\n" +
"The rolling thunder of combat boots over concrete ebbs at a snail's pace as the smugglers barrel across the aisles, diving through a heady mix of fight-or-flight and runner's high to distance themselves from the rhythmic clang of the machine at work. Skidding around a corner to find a mercifully barren corridor, grasping at just enough hope of escape for her racing mind to move on to another source of looming horror, one spares a ragged breath to speak.\r\n" +
"\r\n" +
"\"Where's the fuckin'- Where did'e-\"\r\n" +
"\r\n" +
"Her companion doesn't respond, their eyes still wild. She tugs back the arm they're holding onto, but they only drive even harder, and in desperation, she throws her heels down, using herself as dead weight to force a stop and pull them aside into an unlit office. Legs on fire, gasping for breath, almost collapsing beneath the lost momentum - for a brief moment, the two can only listen.\r\n" +
"\r\n" +
"Silence.\r\n" +
"\r\n" +
"Pure, beautiful, intoxicating silence.\r\n" +
"\r\n" +
"She gets a good five seconds of unparalleled bliss - she'd have laughed, if she had the breath for it - before that horrid notion floats gently back in to re-spoil the placidity of her thoughts. The urge to ignore it crosses her mind - to just bury it, and to move on to... well, to move on to what?\r\n" +
"\r\n" +
"\"Is- Is th'...\"\r\n" +
"\r\n" +
"A ragged cough shoves up and out of her lungs, with all the tender love and care of a plastic bag full of fillet knives. She's left sputtering, cursing the pain with absent breath, but they knew the question long before she tried to ask it.\r\n" +
"\r\n" +
"\"He did not... come with us.\"\r\n" +
"\r\n" +
"\"Fff-fuck.\"\r\n" +
"\r\n" +
"They grunt in numb acknowledgement.\r\n" +
"\r\n" +
"She lets her back slide down the wall, clutching at the stitch in her side, just trying to corral some good air into her system.\r\n" +
"\r\n" +
"It takes a while.\r\n" +
"\r\n" +
"A few seconds.\r\n" +
"\r\n" +
"A minute,\r\n" +
"\r\n" +
"Then two,\r\n" +
"\r\n" +
"Until even time seems to waver.\r\n" +
"\r\n" +
"Just waiting, in the placid dread of idleness amidst uncertainty.\r\n" +
"\r\n" +
"But, eventually, finally, something beyond the pained panting pricks at her ears. Smoothly up the peaceful hall, rolling gently as the wind, comes the soft, mechanical whirr of muffled servos. In an instant, a new form of relief surges through her, and the woman bolts upright, eyes wide, hissing across the room.\r\n" +
"\r\n" +
"\"Tell him he can go fuck himself. We ain't bringin' him here again.\"\r\n" +
"\r\n" +
"Her colleague glances up at her from the rhythmic flash of the little plastic stub resting in their palm, if only to shake out a gentle \"no,\" as the incoming glare of the hallway bulbs momentarily dims. Wheels humming, a rusty old MUL-T trundles past the office door. It never turns to look.\r\n" +
"\r\n" +
"\"I do not think he will ask.\"\r\n" +
"\r\n" +
"The tag sails across the room from their hold to hers, the modest glow of its cherry-red indicator returning her inquisitive blinks, pulsing in lockstep with its twin still stuck to the errant robot's carefully-stashed package. In the dark as they are, the soft, rosy light offers just enough clarity to spot the tangled scrawl across its glossy surface, one half-second at a time.\r\n" +
"\r\n" +
"Letter by letter,\r\n" +
"\r\n" +
"Measure by measure,\r\n" +
"\r\n" +
"She sees to the march of the flickering crimson heartbeat.\r\n" +
"\r\n" +
"<style=cMono>DET. DIST: 1 KM\r\n" +
"DISPOSAL CHARGE</style>";


            // Gives text to the tokens used by the body and survivor def; each key must match
            // those strings exactly.
            LanguageAPI.Add("BOMBER_NAME", "Bomber");
            LanguageAPI.Add("BOMBER_DESCRIPTION", desc);
            LanguageAPI.Add("BOMBER_SUBTITLE", "The Demolitioner");
            LanguageAPI.Add("BOMBER_LORE", loreDesc);
            LanguageAPI.Add("BOMBER_OUTRO", outro);
            LanguageAPI.Add("BOMBER_FAIL", outroFailure);

            // Connects the body, display prefab, description and ending tokens. The survivor is
            // gated by the same unlockable as the default skin.
            SurvivorDef characterSurvivor = ScriptableObject.CreateInstance<SurvivorDef>();
            characterSurvivor.cachedName = "BOMBER_NAME";
            characterSurvivor.unlockableDef = Achievements.bomberUnlockDef;
            characterSurvivor.descriptionToken = "BOMBER_DESCRIPTION";
            characterSurvivor.primaryColor = characterColor;
            characterSurvivor.bodyPrefab = characterPrefab;
            characterSurvivor.displayPrefab = characterDisplay;
            characterSurvivor.outroFlavorToken = "BOMBER_OUTRO";
            // A sort position of 0.2 sets where the survivor appears in the selection list
            // relative to the others.
            characterSurvivor.desiredSortPosition = 0.2f;
            characterSurvivor.mainEndingEscapeFailureFlavorToken = "BOMBER_FAIL";


            ContentAddition.AddSurvivorDef(characterSurvivor);
            // The skills are built last, after the survivor def has been added.
            SkillSetup();
        }

        /// <summary>
        /// Registers every state class the skill defs and state machines name. A new skill state
        /// would also need a line here.
        /// </summary>
        private void RegisterStates()
        {
            ContentAddition.AddEntityState<StickyBomb>(out _);
            ContentAddition.AddEntityState<Detonate>(out _);
            ContentAddition.AddEntityState<PoppyBomb>(out _);
            ContentAddition.AddEntityState<PoppyBombBase>(out _);
            ContentAddition.AddEntityState<FlashBomb>(out _);
            ContentAddition.AddEntityState<FlashBombBase>(out _);
            ContentAddition.AddEntityState<BomberMain>(out _);
            ContentAddition.AddEntityState<BomberDeathMain>(out _);
            ContentAddition.AddEntityState<FlashBombMainStateExit>(out _);
            ContentAddition.AddEntityState<FlashbombEntryState>(out _);
            ContentAddition.AddEntityState<FlashBombHitGroundState>(out _);
        }

        #region Skills
        /// <summary>
        /// DestroyImmediate removes the Commando's GenericSkill components right away. After that,
        /// the four GenericSkills added by the setups below are the only ones on the body.
        /// </summary>
        private void SkillSetup()
        {
            foreach (GenericSkill obj in characterPrefab.GetComponentsInChildren<GenericSkill>())
            {
                Object.DestroyImmediate(obj);
            }

            PassiveSetup();
            PrimarySetup();
            SecondarySetup();
            UtilitySetup();
            SpecialSetup();
        }
        /// <summary>
        /// Swaps Bomber's skill icons between the old and new theme.<br></br>
        ///<br></br>
        ///<br></br>
        /// <b>Input, e.g.:</b><br></br>
        ///<br></br>
        /// [string]  skillFamily - The target skill icon family. <br></br>
        /// [bool] skillOverride - Does the skill have a unique sprite? Intended use is for Poppy Bomb's Lightweight upgrade. <br></br>
        ///<br></br>
        /// <br></br>
        /// <b>Possible skill icon families:</b><br></br>
        ///<br></br>
        /// <i><b>primary</b></i><br></br>
        /// - m1<br></br>
        /// - m1new<br></br>
        ///<br></br>
        /// <i><b>secondary</b></i><br></br>
        /// - m2<br></br>
        /// - m2new<br></br>
        ///<br></br>
        /// <i><b>utility</b></i><br></br>
        /// - util<br></br>
        /// - utilnew<br></br>
        /// - util2<br></br>
        /// - util2new<br></br>
        ///<br></br>
        /// <i><b>special</b></i><br></br>
        /// - spec<br></br>
        /// - specnew<br></br>
        /// </summary>
        public static UnityEngine.Sprite SetSkillIcon(string skillFamily, bool skillOverride)
        {
            // The switch keys are "primary", "secondary", "utility" and "special"; any other value
            // returns null. For example, "utility" with skillOverride true returns Util2New when
            // the config is off and util2 when it is on. The config is read on each call, so the
            // icons reflect its value when the skills were built.
            switch (skillFamily)
            {
                case "primary":
                    if (!skillIconSprite.Value)
                        return Assets.MainAssetBundle.LoadAsset<Sprite>("M1New");
                    else
                        return Assets.MainAssetBundle.LoadAsset<Sprite>("m1");
                case "secondary":
                    if (!skillIconSprite.Value)
                        return Assets.MainAssetBundle.LoadAsset<Sprite>("M2New");
                    else
                        return Assets.MainAssetBundle.LoadAsset<Sprite>("m2");
                case "utility":
                    // The inner if/else pair forms the body of the outer if. skillOverride picks
                    // between the util and util2 pairs, and the config then picks new or old
                    // within the chosen pair. skillOverride has no effect for other families.
                    if (!skillOverride)
                        if (!skillIconSprite.Value)
                            return Assets.MainAssetBundle.LoadAsset<Sprite>("UtilNew");
                        else
                            return Assets.MainAssetBundle.LoadAsset<Sprite>("util");
                    else
                        if (!skillIconSprite.Value)
                        return Assets.MainAssetBundle.LoadAsset<Sprite>("Util2New");
                    else
                        return Assets.MainAssetBundle.LoadAsset<Sprite>("util2");
                case "special":
                    if (!skillIconSprite.Value)
                        return Assets.MainAssetBundle.LoadAsset<Sprite>("SpecialNew");
                    else
                        return Assets.MainAssetBundle.LoadAsset<Sprite>("spec");
                default:
                    return null;
            }

        }

        /// <summary>
        /// The passive's text and icon go straight onto the SkillLocator's passive slot, with no
        /// GenericSkill involved. Its icon is passiveNew whatever the config says.
        /// </summary>
        private void PassiveSetup()
        {
            SkillLocator component = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("BOMBER_PASSIVE_NAME", "Galvanized Coating");
            LanguageAPI.Add("BOMBER_PASSIVE_DESCRIPTION", "Bomber resists <style=cIsUtility>70% + level</style> damage from explosions and getting hit by them grants <style=cKeywordName>Lightweight</style><style=cSub>");
            component.passiveSkill.enabled = true;
            component.passiveSkill.skillNameToken = "BOMBER_PASSIVE_NAME";
            component.passiveSkill.skillDescriptionToken = "BOMBER_PASSIVE_DESCRIPTION";
            component.passiveSkill.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("passiveNew");
        }

        /// <summary>
        /// Each setup follows the same steps: create and register a SkillDef, add a GenericSkill,
        /// give it a new one-variant SkillFamily through the private _skillFamily field, fill that
        /// variant and register the family.
        /// </summary>
        private void PrimarySetup()
        {
            SkillLocator component = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("BOMBER_M1", "Sticky Bomb");
            LanguageAPI.Add("BOMBER_M1_DESCRIPTION", "Throw Sticky Bombs that attach to any surface or enemy. Up to 6 Sticky Bombs can be active at all times.");
            SkillDef mySkillDef = ScriptableObject.CreateInstance<SkillDef>();
            // StickyBomb runs on the "Weapon" machine inherited from the Commando clone.
            mySkillDef.activationState = new SerializableEntityStateType(typeof(StickyBomb));
            mySkillDef.activationStateMachineName = "Weapon";
            // With no stock required or consumed and no recharge, the skill never waits on stock.
            // Because mustKeyPress is false, holding the button keeps triggering it.
            mySkillDef.baseMaxStock = 0;
            mySkillDef.baseRechargeInterval = 0;
            mySkillDef.beginSkillCooldownOnSkillEnd = true;
            mySkillDef.canceledFromSprinting = false;
            mySkillDef.fullRestockOnAssign = true;
            mySkillDef.interruptPriority = InterruptPriority.Any;
            mySkillDef.isCombatSkill = true;
            mySkillDef.mustKeyPress = false;
            mySkillDef.cancelSprintingOnActivation = true;
            mySkillDef.rechargeStock = 0;
            mySkillDef.requiredStock = 0;
            mySkillDef.stockToConsume = 0;
            mySkillDef.icon = SetSkillIcon("primary", false);
            mySkillDef.skillDescriptionToken = "BOMBER_M1_DESCRIPTION";
            mySkillDef.skillName = "BOMBER_M1";
            mySkillDef.skillNameToken = "BOMBER_M1";
            ContentAddition.AddSkillDef(mySkillDef);

            component.primary = characterPrefab.AddComponent<GenericSkill>();
            SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();
            newFamily.variants = new SkillFamily.Variant[1];
            // The family is written by reflection into _skillFamily and read back through
            // skillFamily, so variants[0] is filled on that same instance.
            Reflection.SetFieldValue(component.primary, "_skillFamily", newFamily);
            SkillFamily skillFamily = component.primary.skillFamily;
            skillFamily.variants[0] = new SkillFamily.Variant
            {
                skillDef = mySkillDef,
                viewableNode = new ViewablesCatalog.Node(mySkillDef.skillNameToken, false, null)
            };
            ContentAddition.AddSkillFamily(skillFamily);
        }

        private void SecondarySetup()
        {
            SkillLocator component = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("BOMBER_M2", "Detonate");
            LanguageAPI.Add("BOMBER_M2_DESCRIPTION", "Detonate all active Sticky Bombs for <style=cIsDamage>260% damage</style> each. For each Sticky Bomb attached to an enemy, deal bonus <style=cIsDamage>2.5% max hp damage</style> based on the attached enemy health.");
            SkillDef mySkillDef = ScriptableObject.CreateInstance<SkillDef>();
            // Detonate runs on the "Slide" machine, which the special also uses, so the two states
            // never run at the same time.
            mySkillDef.activationState = new SerializableEntityStateType(typeof(Detonate));
            mySkillDef.activationStateMachineName = "Slide";
            mySkillDef.baseMaxStock = 0;
            mySkillDef.baseRechargeInterval = 0;
            mySkillDef.beginSkillCooldownOnSkillEnd = true;
            mySkillDef.canceledFromSprinting = false;
            mySkillDef.fullRestockOnAssign = false;
            mySkillDef.interruptPriority = InterruptPriority.Any;
            mySkillDef.isCombatSkill = true;
            // mustKeyPress true means each press activates it once. The zero stock settings mean
            // there is no cooldown between presses.
            mySkillDef.mustKeyPress = true;
            mySkillDef.cancelSprintingOnActivation = false;
            mySkillDef.rechargeStock = 0;
            mySkillDef.requiredStock = 0;
            mySkillDef.stockToConsume = 0;
            mySkillDef.icon = SetSkillIcon("secondary", false);
            mySkillDef.skillDescriptionToken = "BOMBER_M2_DESCRIPTION";
            mySkillDef.skillName = "BOMBER_M2";
            mySkillDef.skillNameToken = "BOMBER_M2";
            ContentAddition.AddSkillDef(mySkillDef);

            component.secondary = characterPrefab.AddComponent<GenericSkill>();
            SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();
            newFamily.variants = new SkillFamily.Variant[1];
            Reflection.SetFieldValue(component.secondary, "_skillFamily", newFamily);
            SkillFamily skillFamily = component.secondary.skillFamily;
            skillFamily.variants[0] = new SkillFamily.Variant
            {
                skillDef = mySkillDef,
                viewableNode = new ViewablesCatalog.Node(mySkillDef.skillNameToken, false, null)
            };
            ContentAddition.AddSkillFamily(skillFamily);
        }

        private void UtilitySetup()
        {
            SkillLocator component = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("BOMBER_UTIL", "Pulse Bomb");
            LanguageAPI.Add("BOMBER_UTIL_DESCRIPTION", "Throw a Pulse Bomb that attaches to the environment. Activate again to detonate, dealing <style=cIsDamage>400% damage</style> and pushing away anything near it.");
            LanguageAPI.Add("BOMBER_LIGHTWEIGHT", "<style=cKeywordName>Lightweight</style><style=cSub>");
            LanguageAPI.Add("BOMBER_LIGHTWEIGHT_DESCRIPTION", "Gain <style=cIsDamage>fall damage immunity</style>. <style=cIsDamage>+20% movement speed</style>.");
            
            SkillDef mySkillDef = ScriptableObject.CreateInstance<SkillDef>();
            // PoppyBombBase runs on the "PoppyBomb" machine added in CreatePrefab, separate from
            // the Weapon and Slide machines.
            mySkillDef.activationState = new SerializableEntityStateType(typeof(PoppyBombBase));
            mySkillDef.activationStateMachineName = "PoppyBomb";
            // One charge that recharges one stock every 5 seconds. beginSkillCooldownOnSkillEnd
            // starts the timer only when the state ends.
            mySkillDef.baseMaxStock = 1;
            mySkillDef.baseRechargeInterval = 5;
            mySkillDef.beginSkillCooldownOnSkillEnd = true;
            mySkillDef.canceledFromSprinting = false;
            mySkillDef.fullRestockOnAssign = false;
            mySkillDef.interruptPriority = InterruptPriority.Any;
            mySkillDef.isCombatSkill = false;
            mySkillDef.mustKeyPress = true;
            mySkillDef.cancelSprintingOnActivation = false;
            mySkillDef.rechargeStock = 1;
            mySkillDef.requiredStock = 1;
            mySkillDef.stockToConsume = 1;
            mySkillDef.icon = SetSkillIcon("utility", false);
            mySkillDef.skillDescriptionToken = "BOMBER_UTIL_DESCRIPTION";
            mySkillDef.skillName = "BOMBER_UTIL";
            mySkillDef.skillNameToken = "BOMBER_UTIL";
            // The keyword tokens add the Lightweight entry to the skill's tooltip; both keys are
            // registered just above.
            mySkillDef.keywordTokens = new string[] { "BOMBER_LIGHTWEIGHT", "BOMBER_LIGHTWEIGHT_DESCRIPTION" };
            ContentAddition.AddSkillDef(mySkillDef);

            component.utility = characterPrefab.AddComponent<GenericSkill>();
            SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();
            newFamily.variants = new SkillFamily.Variant[1];
            Reflection.SetFieldValue(component.utility, "_skillFamily", newFamily);
            SkillFamily skillFamily = component.utility.skillFamily;
            skillFamily.variants[0] = new SkillFamily.Variant
            {
                skillDef = mySkillDef,
                viewableNode = new ViewablesCatalog.Node(mySkillDef.skillNameToken, false, null)
            };
            ContentAddition.AddSkillFamily(skillFamily);
        }

        private void SpecialSetup()
        {
            SkillLocator component = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("BOMBER_SPEC", "Flash Bomb");
            LanguageAPI.Add("BOMBER_SPEC_USE", "Flash Bomb");
            LanguageAPI.Add("BOMBER_SPEC_DESCRIPTION", "Target an area to launch a massive Flash Bomb that detonates 2 seconds after impact, dealing <style=cIsDamage>800% damage</style> and <style=cIsDamage>stuns</style> nearby enemies for <style=cIsDamage>3 seconds</style>.");
            
            SkillDef mySkillDef = ScriptableObject.CreateInstance<SkillDef>();
            // FlashBombBase runs on the "Slide" machine, shared with Detonate.
            mySkillDef.activationState = new SerializableEntityStateType(typeof(FlashBombBase));
            mySkillDef.activationStateMachineName = "Slide";
            // One charge with an 8 second recharge, counted from the end of the state.
            mySkillDef.baseMaxStock = 1;
            mySkillDef.baseRechargeInterval = 8;
            mySkillDef.beginSkillCooldownOnSkillEnd = true;
            mySkillDef.canceledFromSprinting = false;
            mySkillDef.fullRestockOnAssign = false;
            mySkillDef.interruptPriority = InterruptPriority.Any;
            mySkillDef.isCombatSkill = true;
            mySkillDef.mustKeyPress = true;
            mySkillDef.cancelSprintingOnActivation = false;
            mySkillDef.rechargeStock = 1;
            mySkillDef.requiredStock = 1;
            mySkillDef.stockToConsume = 1;
            mySkillDef.icon = SetSkillIcon("special", false);
            mySkillDef.skillDescriptionToken = "BOMBER_SPEC_DESCRIPTION";
            mySkillDef.skillName = "BOMBER_SPEC";
            mySkillDef.skillNameToken = "BOMBER_SPEC";
            ContentAddition.AddSkillDef(mySkillDef);

            component.special = characterPrefab.AddComponent<GenericSkill>();
            SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();
            newFamily.variants = new SkillFamily.Variant[1];
            Reflection.SetFieldValue(component.special, "_skillFamily", newFamily);
            SkillFamily skillFamily = component.special.skillFamily;
            skillFamily.variants[0] = new SkillFamily.Variant
            {
                skillDef = mySkillDef,
                viewableNode = new ViewablesCatalog.Node(mySkillDef.skillNameToken, false, null)
            };
            ContentAddition.AddSkillFamily(skillFamily);
        }
        #endregion

        /// <summary>
        /// Clones the Commando monster master and points it at characterPrefab, so AI-controlled
        /// copies spawn with this body. It must run after CreatePrefab.
        /// </summary>
        private void CreateDoppelganger()
        {
            doppelganger = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster"), "BomberMaster", true);

            ContentAddition.AddMaster(doppelganger);

            CharacterMaster component = doppelganger.GetComponent<CharacterMaster>();

            // Assigned on the same clone that was just passed to AddMaster.
            component.bodyPrefab = characterPrefab;
        }
        #endregion
    }
}
