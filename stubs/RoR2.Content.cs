// Stand-in for the game's own content: the prefabs, materials and shaders the plug-in loads by path or address, and the statics it reads.
using System;
using System.Collections.Generic;
using EntityStates;
using EntityStates.CaptainSupplyDrop;
using EntityStates.GolemMonster;
using EntityStates.Huntress;
using KinematicCharacterController;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace RoR2
{
    /// <summary>Loads the game's content by path, case-insensitively; each asset is built once, under an inactive parent.</summary>
    public static class LegacyResourcesAPI
    {
        static GameObject holder;
        static readonly Dictionary<string, UnityEngine.Object> loaded = new Dictionary<string, UnityEngine.Object>(StringComparer.OrdinalIgnoreCase);

        static readonly Dictionary<string, Func<UnityEngine.Object>> content = new Dictionary<string, Func<UnityEngine.Object>>(StringComparer.OrdinalIgnoreCase)
        {
            ["Prefabs/CharacterBodies/CommandoBody"] = () => Body("CommandoBody", "mdlCommandoDualies", "matCommandoDualies"),
            ["Prefabs/CharacterBodies/EngiBody"] = EngiBody,
            ["Prefabs/CharacterMasters/CommandoMonsterMaster"] = () => Make("CommandoMonsterMaster", null, typeof(CharacterMaster), typeof(Inventory), typeof(NetworkIdentity)),
            ["prefabs/networkedobjects/robocratepod"] = () => Make("RoboCratePod", null, typeof(NetworkIdentity)),
            ["prefabs/projectileghosts/commandogrenadeghost"] = CommandoGrenadeGhost,
            ["prefabs/projectiles/CommandoGrenadeProjectile"] = CommandoGrenadeProjectile,
            ["prefabs/effects/omnieffect/omniexplosionvfxtoolbotquick"] = () => Effect("OmniExplosionVFXToolbotQuick", "Metal Chunks, Billboards", "ScaledSmokeRing, Mesh", "AreaIndicatorRing, Random Billboard"),
            ["prefabs/effects/muzzleflashes/muzzleflashengigrenade"] = () => Effect("MuzzleflashEngiGrenade"),
            ["prefabs/projectileghosts/captainairstrikeghost1"] = () => AirstrikeGhost("CaptainAirstrikeGhost1"),
            ["prefabs/projectileghosts/CaptainAirstrikeAltGhost"] = () => AirstrikeGhost("CaptainAirstrikeAltGhost"),
            ["prefabs/projectiles/captainairstrikeprojectile1"] = AirstrikeProjectile,
            ["prefabs/networkedobjects/captainsupplydrops/captainsupplydrop, healing"] = SupplyDrop,
            ["RoR2/Base/Common/VFX/matOmniHitspark3Generic.mat"] = () => Mat("matOmniHitspark3Generic"),
            ["RoR2/Base/Toolbot/matRebarTrail.mat"] = () => Mat("matRebarTrail"),
            ["RoR2/Base/Shaders/HGStandard.shader"] = () => new Shader { name = "Hopoo Games/Deferred/Standard" },
            ["RoR2/Base/Commando/CommandoDashJets.prefab"] = CommandoDashJets,
            ["RoR2/Base/RoboBallBoss/RoboBallBossDelayKnockupEffect.prefab"] = () => Effect("RoboBallBossDelayKnockupEffect"),
            ["RoR2/Base/Engi/EngiMineGhost.prefab"] = EngiMineGhost,
            ["RoR2/Base/Captain/CaptainAirstrikeImpact1.prefab"] = AirstrikeImpact,
        };

        /// <summary>
        /// Only the paths listed in the table above resolve; any other path gives null. The game
        /// can load any of its assets this way.
        /// </summary>
        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            if (!loaded.TryGetValue(path, out UnityEngine.Object asset) && content.TryGetValue(path, out Func<UnityEngine.Object> build))
                loaded[path] = asset = build();
            return asset as T;
        }

        /// <summary>The statics of game states that the plug-in reads.</summary>
        static LegacyResourcesAPI()
        {
            ChargeLaser.laserPrefab = Make("LaserGolem", null, typeof(LineRenderer));
            ArrowRain.areaIndicatorPrefab = Make("HuntressArrowRainIndicator", null, typeof(MeshRenderer));
            HitGroundState.effectPrefab = Effect("CaptainSupplyDropImpact");
        }

        internal static GameObject Make(string name, Transform parent, params Type[] components)
        {
            holder = holder ?? Engine.Holder("GameContentHolder");
            var go = new GameObject(name);
            go.transform.SetParent(parent ? parent : holder.transform, false);
            foreach (Type type in components)
            {
                Component c = go.AddComponent(type);
                if (c is Renderer r) r.sharedMaterial = Mat("mat" + name);
            }
            return go;
        }

        static Material Mat(string name) => new Material(new Shader { name = "Standard" }) { name = name };

        static GameObject Body(string name, string modelName, string materialName)
        {
            GameObject body = Make(name, null, typeof(NetworkIdentity), typeof(CharacterBody), typeof(CharacterDirection), typeof(CharacterMotor),
                typeof(InputBankTest), typeof(CameraTargetParams), typeof(ModelLocator), typeof(TeamComponent), typeof(HealthComponent), typeof(Interactor),
                typeof(InteractionDriver), typeof(SfxLocator), typeof(Rigidbody), typeof(CapsuleCollider), typeof(KinematicCharacterMotor),
                typeof(EntityStateMachine), typeof(EntityStateMachine), typeof(EntityStateMachine), typeof(NetworkStateMachine), typeof(CharacterDeathBehavior),
                typeof(SkillLocator), typeof(SetStateOnHurt), typeof(EquipmentSlot));
            EntityStateMachine[] machines = body.GetComponents<EntityStateMachine>();
            machines[0].customName = "Body";
            machines[0].initialStateType = new SerializableEntityStateType(typeof(SpawnTeleporterState));
            machines[0].mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            machines[1].customName = "Weapon";
            machines[2].customName = "Slide";
            for (int i = 1; i < 3; i++) machines[i].initialStateType = machines[i].mainStateType = new SerializableEntityStateType(typeof(Idle));
            body.GetComponent<NetworkStateMachine>().stateMachines = machines;
            body.GetComponent<SetStateOnHurt>().targetStateMachine = machines[0];
            body.GetComponent<CameraTargetParams>().cameraParams = new CharacterCameraParams { name = "ccpStandard" };
            body.GetComponent<CharacterBody>()._defaultCrosshairPrefab = Crosshair();
            var skills = body.GetComponent<SkillLocator>();
            GenericSkill[] slots = new GenericSkill[4];
            for (int i = 0; i < 4; i++)
            {
                slots[i] = body.AddComponent<GenericSkill>();
                var family = ScriptableObject.CreateInstance<SkillFamily>();
                var def = ScriptableObject.CreateInstance<SkillDef>();
                def.activationStateMachineName = "Weapon";
                def.activationState = new SerializableEntityStateType(typeof(Idle));
                family.variants = new[] { new SkillFamily.Variant { skillDef = def } };
                R2API.Utils.Reflection.SetFieldValue(slots[i], "_skillFamily", family);
            }
            (skills.primary, skills.secondary, skills.utility, skills.special) = (slots[0], slots[1], slots[2], slots[3]);

            GameObject modelBase = Make("ModelBase", body.transform);
            Make("CameraPivot", body.transform);
            Make("AimOrigin", body.transform);
            GameObject model = Make(modelName, modelBase.transform, typeof(Animator), typeof(ChildLocator), typeof(CharacterModel), typeof(HurtBoxGroup));
            GameObject mesh = Make(modelName + "Mesh", model.transform, typeof(SkinnedMeshRenderer));
            mesh.GetComponent<Renderer>().sharedMaterial = Mat(materialName);
            model.GetComponent<CharacterModel>().baseRendererInfos = new[] { new CharacterModel.RendererInfo { renderer = mesh.GetComponent<Renderer>(), defaultMaterial = mesh.GetComponent<Renderer>().sharedMaterial } };
            var ragdoll = model.AddComponent<RagdollController>();
            ragdoll.bones = new Transform[2];
            for (int i = 0; i < 2; i++)
            {
                ragdoll.bones[i] = Make("bone" + i, model.transform, typeof(CapsuleCollider)).transform;
                ragdoll.bones[i].GetComponent<Collider>().material = new PhysicMaterial { name = "physmatRagdoll" };
            }
            body.GetComponent<ModelLocator>().modelTransform = model.transform;
            body.GetComponent<ModelLocator>().modelBaseTransform = modelBase.transform;
            return body;
        }

        static GameObject Crosshair()
        {
            GameObject crosshair = new GameObject("StandardCrosshair", typeof(RectTransform));
            crosshair.transform.SetParent(Make("CrosshairHolder", null).transform, false);
            crosshair.AddComponent<RawImage>();
            crosshair.AddComponent<HudElement>();
            var controller = crosshair.AddComponent<CrosshairController>();
            var positions = new List<CrosshairController.SpritePosition>();
            foreach (string side in new[] { "Left", "Right" })
            {
                var bracket = new GameObject("Bracket" + side, typeof(RectTransform));
                bracket.transform.SetParent(crosshair.transform, false);
                bracket.AddComponent<Image>();
                positions.Add(new CrosshairController.SpritePosition { target = (RectTransform)bracket.transform });
            }
            controller.spriteSpreadPositions = positions.ToArray();
            return crosshair;
        }

        static GameObject EngiBody()
        {
            GameObject body = Make("EngiBody", null, typeof(CharacterBody));
            GameObject model = Make("mdlEngi", Make("ModelBase", body.transform).transform, typeof(SprintEffectController));
            Make("SprintSoundFX", model.transform);
            Make("SprintDust", model.transform, typeof(ParticleSystem), typeof(ParticleSystemRenderer));
            return body;
        }

        static GameObject CommandoGrenadeGhost()
        {
            GameObject ghost = Make("CommandoGrenadeGhost", null, typeof(ProjectileGhostController));
            Make("mdlCommandoGrenade", ghost.transform, typeof(MeshRenderer));
            Make("Point Light", ghost.transform, typeof(Light), typeof(FlickerLight));
            Make("Trail", ghost.transform, typeof(TrailRenderer));
            return ghost;
        }

        static GameObject CommandoGrenadeProjectile()
        {
            GameObject projectile = Make("CommandoGrenadeProjectile", null, typeof(NetworkIdentity), typeof(ProjectileController), typeof(ProjectileDamage),
                typeof(TeamFilter), typeof(ProjectileSimple), typeof(ProjectileDeployToOwner), typeof(ProjectileImpactExplosion), typeof(SphereCollider));
            projectile.layer = LayerIndex.projectile.intVal;
            projectile.GetComponent<ProjectileController>().ghostPrefab = CommandoGrenadeGhost();
            var explosion = projectile.GetComponent<ProjectileImpactExplosion>();
            (explosion.lifetime, explosion.blastRadius, explosion.destroyOnWorld, explosion.destroyOnEnemy) = (5f, 11f, true, true);
            return projectile;
        }

        static GameObject Effect(string name, params string[] children)
        {
            GameObject effect = Make(name, null, typeof(EffectComponent), typeof(DestroyOnTimer));
            effect.GetComponent<EffectComponent>().applyScale = true;
            effect.GetComponent<DestroyOnTimer>().duration = 2f;
            foreach (string child in children) Make(child, effect.transform, typeof(ParticleSystem)).SetActive(false);
            return effect;
        }

        static GameObject AirstrikeGhost(string name)
        {
            GameObject ghost = Make(name, null, typeof(ProjectileGhostController));
            GameObject expander = Make("Expander", ghost.transform);
            Make("Sphere, Inner Expanding", expander.transform, typeof(MeshRenderer));
            Make("Sphere, Outer", expander.transform, typeof(MeshRenderer));
            Make("AirstrikeOrientation", ghost.transform);
            return ghost;
        }

        static GameObject AirstrikeProjectile()
        {
            GameObject projectile = Make("CaptainAirstrikeProjectile1", null, typeof(NetworkIdentity), typeof(ProjectileController), typeof(ProjectileDamage),
                typeof(TeamFilter), typeof(ProjectileImpactExplosion), typeof(ProjectileDeployToOwner), typeof(SphereCollider));
            projectile.layer = LayerIndex.projectile.intVal;
            projectile.GetComponent<ProjectileController>().ghostPrefab = AirstrikeGhost("CaptainAirstrikeGhost1");
            var explosion = projectile.GetComponent<ProjectileImpactExplosion>();
            (explosion.lifetime, explosion.blastRadius, explosion.falloffModel) = (3f, 8f, BlastAttack.FalloffModel.None);
            explosion.impactEffect = Effect("CaptainAirstrikeImpact1");
            return projectile;
        }

        static GameObject SupplyDrop()
        {
            GameObject drop = Make("CaptainSupplyDrop, Healing", null, typeof(NetworkIdentity), typeof(ProjectileDamage), typeof(ModelLocator), typeof(EntityStateMachine));
            drop.GetComponent<EntityStateMachine>().customName = "Main";
            drop.GetComponent<EntityStateMachine>().initialStateType = new SerializableEntityStateType(typeof(EntryState));
            drop.GetComponent<EntityStateMachine>().mainStateType = new SerializableEntityStateType(typeof(Idle));
            Make("Sphere, Inner Expanding", Make("Inactive", drop.transform).transform, typeof(MeshRenderer));
            GameObject model = Make("mdlCaptainSupplyDrop", drop.transform, typeof(ChildLocator));
            Make("Canvas", Make("EnergyIndicatorContainer", model.transform).transform);
            Make("CaptainSupplyDropArmature", model.transform);
            Make("CaptainSupplyDropMesh", model.transform, typeof(SkinnedMeshRenderer));
            Make("InteractionCollider", model.transform, typeof(BoxCollider));
            Make("FakeActorCollider", model.transform, typeof(CapsuleCollider));
            drop.GetComponent<ModelLocator>().modelTransform = model.transform;
            return drop;
        }

        static GameObject CommandoDashJets()
        {
            GameObject jets = Effect("CommandoDashJets");
            foreach (string side in new[] { "L", "R" })
            {
                GameObject jet = Make("Jet" + side, jets.transform);
                Make("Jet", jet.transform, typeof(ParticleSystem), typeof(ParticleSystemRenderer));
                Make("Ring", jet.transform, typeof(ParticleSystem));
            }
            return jets;
        }

        static GameObject EngiMineGhost()
        {
            GameObject ghost = Make("EngiMineGhost", null, typeof(ProjectileGhostController));
            Make("Laser", Make("Armed", ghost.transform).transform, typeof(LineRenderer)).transform.parent.gameObject.SetActive(false);
            return ghost;
        }

        static GameObject AirstrikeImpact()
        {
            GameObject impact = Effect("CaptainAirstrikeImpact1");
            var shake = impact.AddComponent<ShakeEmitter>();
            (shake.duration, shake.radius, shake.amplitudeTimeDecay) = (0.5f, 60f, 1f);
            return impact;
        }
    }
}
