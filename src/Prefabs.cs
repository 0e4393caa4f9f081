/*
 * Builds the Bomber projectiles, ghosts, effects, materials, damage-type tags, buff and crosshairs
 * at load time, and stores each in a static field of Prefabs for other code to read. Most prefabs
 * are clones of stock game assets, loaded through LegacyResourcesAPI or Addressables, with child
 * objects and components removed and models and materials from Assets.MainAssetBundle added.
 * CreateProjectilePrefabs reuses objects it built earlier in the same run, such as
 * flashbombRadiusIndicator, flashbombbasemat and flashingbombmat1, so its steps must keep their
 * order. CreateRectTransform parents to Crosshair, so it only works once Crosshair is assigned.
 * Ghosts are tied to projectiles through ProjectileController.ghostPrefab, and the finished
 * prefabs are registered with ContentAddition and PrefabAPI at the end.
 */
using RoR2;
using RoR2.UI;
using R2API;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;
using System;
using RoR2.Projectile;
using Rewired.ComponentControls.Effects;
using EntityStates;

namespace Bomber
{
    /// <summary>
    /// Static holder only. Every field stays null until CreatePrefabs has run, so any code that
    /// reads these fields must run after it.
    /// </summary>
    internal class Prefabs
    {
        internal static GameObject stickybombPrefab; //commando grenade
        internal static GameObject stickybombGhostPrefab;

        internal static GameObject flashbombPrefab; //captain airstrikeprojectile1
        /// <summary>
        /// Outer flash bomb ghost: a copy of the airstrike ghost with its Expander and
        /// AirstrikeOrientation children removed. flashbombGhostPrefab0 is parented under it.
        /// </summary>
        internal static GameObject flashbombGhostPrefab;
        /// <summary>
        /// Supply-drop copy that carries the visible flash bomb model, the growing radius sphere
        /// and the entry/exit state machine. It is a child of flashbombGhostPrefab and is also
        /// registered as a network prefab of its own.
        /// </summary>
        internal static GameObject flashbombGhostPrefab0;

        internal static GameObject poppybombPrefab; //commando grenade
        /// <summary>
        /// Main crosshair: Commando's crosshair emptied of its RawImage and children, then given
        /// one centred image, six hidden stack images and a BomberCrosshairController.
        /// </summary>
        internal static GameObject Crosshair;
        /// <summary>
        /// Flash bomb crosshair: two layered images at twice the configured crosshair size,
        /// spinning in opposite directions.
        /// </summary>
        internal static GameObject flashbombCrosshair;

        /// <summary>
        /// Airstrike projectile copy with AABehaviour attached. Its timers are so long that it will
        /// not detonate on its own clock.
        /// </summary>
        internal static GameObject AAPrefab;
        /// <summary>
        /// Ghost for AAPrefab, built the same way as the flash bomb ghost but with a named sphere
        /// and the AA model inside it.
        /// </summary>
        internal static GameObject AAGhostPrefab;

        /// <summary>
        /// Sphere marker with a tapered line renderer child. It is built here but not parented to
        /// any projectile.
        /// </summary>
        internal static GameObject AAIndicator;
        
        /// <summary>
        /// Explosion visual with a copied screen-shake component, registered through
        /// Utils.RegisterEffect.
        /// </summary>
        internal static GameObject AAEffect;

        /// <summary>
        /// Copy of Commando's dash jets with the Ring children removed and detonatemat on the Jet
        /// particles.
        /// </summary>
        internal static GameObject DetonateEffect;

        /// <summary>
        /// Emissive material for the flash bomb's flashbomb2 sub-mesh.
        /// </summary>
        internal static Material flashingbombmat1;

        /// <summary>
        /// Private copy of a stock hitspark material whose main texture is replaced with the
        /// detonation ring sprite.
        /// </summary>
        internal static Material detonatemat;

        /// <summary>
        /// These three are reserved tags that let hit handlers tell Bomber damage apart. The sticky
        /// and flash projectiles get holder components here.
        /// </summary>
        internal static DamageAPI.ModdedDamageType stickyBombHit;
        internal static DamageAPI.ModdedDamageType poppyBombHit;
        internal static DamageAPI.ModdedDamageType flashBombHit;

        /// <summary>
        /// Non-stacking, non-debuff buff, registered through ContentAddition during projectile
        /// setup.
        /// </summary>
        internal static BuffDef poppyBombBuff;

        /// <summary>
        /// Projectiles are built before crosshairs. The two do not depend on each other.
        /// </summary>
        internal static void CreatePrefabs()
        {
            Prefabs.CreateProjectilePrefabs();
            Prefabs.CreateCrosshairPrefab();
        }

        internal static void CreateCrosshairPrefab()
        {
            // The third argument false keeps this clone out of network registration. A crosshair
            // is local UI and is never spawned over the network.
            Crosshair = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponent<CharacterBody>().defaultCrosshairPrefab, "BomberCrosshair", false);
            // Destroy only takes effect at the end of the frame, so the RawImage is still present
            // for the rest of this method.
            UnityEngine.Object.Destroy(Crosshair.GetComponent<RawImage>());

            // The children are enumerated before the new image is parented, so only the stock
            // child objects are marked for destruction.
            foreach (Transform transform in Crosshair.transform)
                UnityEngine.Object.Destroy(transform.gameObject);
            // The spread list is emptied so the controller keeps no references to the stock
            // sprites that were just destroyed.
            Crosshair.GetComponent<CrosshairController>().spriteSpreadPositions = Array.Empty<CrosshairController.SpritePosition>();


            GameObject Image = new GameObject("BomberCrosshairImage", new Type[]
            {
                typeof(RectTransform)
            });
            RectTransform Image_RectTransform = Image.transform as RectTransform;
            Image_RectTransform.localPosition = new Vector2(0f, 0f);
            // The size comes from the config value at build time. With a crosshairSize of 32, this
            // image is 32 by 32 and the stack images are 64 by 64. Later config changes do not
            // resize the prefab.
            Image_RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Bomber.crosshairSize.Value);
            Image_RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Bomber.crosshairSize.Value);

            // SetParent keeps world position by default, which changes the local position. That is
            // why the local position is set again after parenting.
            Image.transform.SetParent(Crosshair.transform);

            Image.AddComponent<Image>().sprite = Assets.MainAssetBundle.LoadAsset<Sprite>("crosshairx128");

            Image.GetComponent<Image>().preserveAspect = true;
            Image.GetComponent<Image>().rectTransform.localPosition = new Vector3(0, 0f, 0f);

            // Six stack images, each at twice the crosshair size and created inactive. The
            // returned objects need not be kept, because they stay reachable as children of
            // Crosshair.
            GameObject stack1Image = CreateRectTransform("BomberCrosshairStack1", Assets.MainAssetBundle.LoadAsset<Sprite>("crosshairStack1"));
            GameObject stack2Image = CreateRectTransform("BomberCrosshairStack2", Assets.MainAssetBundle.LoadAsset<Sprite>("crosshairStack2"));
            GameObject stack3Image = CreateRectTransform("BomberCrosshairStack3", Assets.MainAssetBundle.LoadAsset<Sprite>("crosshairStack3"));
            GameObject stack4Image = CreateRectTransform("BomberCrosshairStack4", Assets.MainAssetBundle.LoadAsset<Sprite>("crosshairStack4"));
            GameObject stack5Image = CreateRectTransform("BomberCrosshairStack5", Assets.MainAssetBundle.LoadAsset<Sprite>("crosshairStack5"));
            GameObject stack6Image = CreateRectTransform("BomberCrosshairStack6", Assets.MainAssetBundle.LoadAsset<Sprite>("crosshairStack6"));

            // The controller is added last, after all seven image children exist under the
            // crosshair.
            Crosshair.AddComponent<BomberCrosshairController>();

            //*flashbomb crosshair*
            flashbombCrosshair = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponent<CharacterBody>().defaultCrosshairPrefab, "BomberFlashBombCrosshair", false);
            UnityEngine.Object.Destroy(flashbombCrosshair.GetComponent<RawImage>());
            foreach (Transform transform in flashbombCrosshair.transform)
                UnityEngine.Object.Destroy(transform.gameObject);

            flashbombCrosshair.GetComponent<CrosshairController>().spriteSpreadPositions = Array.Empty<CrosshairController.SpritePosition>();

            GameObject Image2 = new GameObject("BomberFlashbombCrosshairImage", new Type[]
            {
                typeof(RectTransform)
            });
            RectTransform Image_RectTransform2 = Image2.transform as RectTransform;
            Image_RectTransform2.localPosition = new Vector2(0f, 0f);
            Image_RectTransform2.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Bomber.crosshairSize.Value * 2f);
            Image_RectTransform2.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Bomber.crosshairSize.Value * 2f);

            Image2.transform.SetParent(flashbombCrosshair.transform);

            Image2.AddComponent<Image>().sprite = Assets.MainAssetBundle.LoadAsset<Sprite>("flashbombcrosshair1");

            Image2.GetComponent<Image>().preserveAspect = true;
            Image2.GetComponent<Image>().rectTransform.localPosition = new Vector3(0, 0f, 0f);

            // Both ring layers spin about their own Z axis at a fast rotation speed of 120.
            // reverse is true here and false on the second layer, so the two counter-rotate.
            var rcomp1 = Image2.AddComponent<RotateAroundAxis>();
            rcomp1.speed = RotateAroundAxis.Speed.Fast;
            rcomp1.fastRotationSpeed = 120f;
            rcomp1.rotateAroundAxis = RotateAroundAxis.RotationAxis.Z;
            rcomp1.relativeTo = Space.Self;
            rcomp1.reverse = true;

            // Second ring layer, stacked on the first at the same size and centre, with a
            // different sprite.
            GameObject Image3 = new GameObject("BomberFlashbombCrosshairImage", new Type[]
            {
                typeof(RectTransform)
            });
            RectTransform Image_RectTransform3 = Image3.transform as RectTransform;
            Image_RectTransform3.localPosition = new Vector2(0f, 0f);
            Image_RectTransform3.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Bomber.crosshairSize.Value * 2f);
            Image_RectTransform3.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Bomber.crosshairSize.Value * 2f);

            Image3.transform.SetParent(flashbombCrosshair.transform);

            Image3.AddComponent<Image>().sprite = Assets.MainAssetBundle.LoadAsset<Sprite>("flashbombcrosshair2");

            Image3.GetComponent<Image>().preserveAspect = true;
            Image3.GetComponent<Image>().rectTransform.localPosition = new Vector3(0, 0f, 0f);

            var rcomp2 = Image3.AddComponent<RotateAroundAxis>();
            rcomp2.speed = RotateAroundAxis.Speed.Fast;
            rcomp2.fastRotationSpeed = 120f;
            rcomp2.rotateAroundAxis = RotateAroundAxis.RotationAxis.Z;
            rcomp2.relativeTo = Space.Self;
            rcomp2.reverse = false;

            //*end of flashbomb crosshair*
        }

        /// <summary>
        /// Creates one centred, hidden UI image under Crosshair. Crosshair must already be
        /// assigned, or the SetParent call throws. The size is twice crosshairSize: a value of 40
        /// gives 80 by 80.
        /// </summary>
        internal static GameObject CreateRectTransform(string ObjName, Sprite sprite)
        {
            GameObject Image = new GameObject(ObjName, new Type[]
            {
                typeof(RectTransform)
            });
            RectTransform Image_RectTransform = Image.transform as RectTransform;
            Image_RectTransform.localPosition = new Vector2(0f, 0f);
            Image_RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Bomber.crosshairSize.Value * 2f);
            Image_RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Bomber.crosshairSize.Value * 2f);

            // After parenting, the local position is reset again below, because SetParent keeps
            // the world position.
            Image.transform.SetParent(Crosshair.transform);

            Image.AddComponent<Image>().sprite = sprite;
            Image.GetComponent<Image>().preserveAspect = true;
            Image.GetComponent<Image>().rectTransform.localPosition = new Vector3(0f, 0f, 0f);
            // The image starts hidden, so nothing of it shows until some component activates it.
            Image.SetActive(false);
            return Image;
        }

        /// <summary>
        /// Builds the effects, materials, damage types and buff first, then the sticky, flash, AA
        /// and poppy projectiles with their ghosts, and registers everything at the end. Later
        /// sections read objects made by earlier ones, so sections cannot be reordered freely.
        /// </summary>
        internal static void CreateProjectilePrefabs()
        {
            //Detonate
            detonatemat = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matOmniHitspark3Generic.mat").WaitForCompletion());
            detonatemat.mainTexture = Assets.MainAssetBundle.LoadAsset<Sprite>("detonationring").texture;

            // Cloned with PrefabAPI so the stock dash-jet effect is not modified.
            DetonateEffect = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoDashJets.prefab").WaitForCompletion(), "BomberDetonateEffect");

            // GetComponentsInChildren includes the root. Destroy is deferred, so each array entry
            // stays valid for the whole loop, even after its object is marked for removal.
            Transform[] list = DetonateEffect.GetComponentsInChildren<Transform>();
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i] && list[i].gameObject && list[i].gameObject.name == "Ring")
                {
                    UnityEngine.Object.Destroy(list[i].gameObject);
                }
                if (list[i] && list[i].gameObject && list[i].gameObject.name == "Jet")
                {
                    // Every child named Jet is expected to have a ParticleSystemRenderer. A Jet
                    // without one would make GetComponent return null and this line throw.
                    list[i].gameObject.GetComponent<ParticleSystemRenderer>().material = detonatemat;
                }
            }

            // The sticky bomb material is built from stickybombtempmat, and the flash bomb and
            // poppy base material from "bomber". Both bundle materials get the
            // game's HGStandard shader so they render like native assets.
            var bombertempmat = Assets.MainAssetBundle.LoadAsset<Material>("bomber");
            var stickybombtempmat = Assets.MainAssetBundle.LoadAsset<Material>("stickybomb");
            var ShaderSwap = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion();
            bombertempmat.shader = ShaderSwap;
            stickybombtempmat.shader = ShaderSwap;

            // Each call returns a new tag value. The three tags differ from each other and are
            // fixed for the session from this point on.
            stickyBombHit = DamageAPI.ReserveDamageType();
            poppyBombHit = DamageAPI.ReserveDamageType();
            flashBombHit = DamageAPI.ReserveDamageType();

            poppyBombBuff = ScriptableObject.CreateInstance<BuffDef>();
            poppyBombBuff.name = "Lightweight";
            poppyBombBuff.iconSprite = Assets.MainAssetBundle.LoadAsset<Sprite>("texBuffFeatherIcon");
            poppyBombBuff.buffColor = Color.white;
            poppyBombBuff.canStack = false;
            poppyBombBuff.isDebuff = false;
            poppyBombBuff.eliteDef = null;
            ContentAddition.AddBuffDef(poppyBombBuff);

            // Built through Utils.InstantiateMaterial from the bundle flashbomb material's main
            // and emission textures, with a red colour argument.
            Prefabs.flashingbombmat1 = Utils.InstantiateMaterial(Color.white,
                                        Assets.MainAssetBundle.LoadAsset<Material>("flashbomb").GetTexture("_MainTex"),
                                        new Color(1f, 0f, 0f),
                                        1f,
                                        Assets.MainAssetBundle.LoadAsset<Material>("flashbomb").GetTexture("_EmissionMap"),
                                        1f,
                                        null

                                        );

            #region sticky bomb stuff
            // The grenade ghost is cloned with network registration, and a NetworkIdentity is
            // added so it can be registered again at the end of this method.
            stickybombGhostPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/projectileghosts/commandogrenadeghost"), "BomberStickyBombGhostPrefab", true);
            stickybombGhostPrefab.AddComponent<NetworkIdentity>();
            
            // The stock flicker light and grenade mesh are removed so that only the bundle sticky
            // bomb model shows.
            UnityEngine.Object.Destroy(stickybombGhostPrefab.GetComponentInChildren<FlickerLight>());
            UnityEngine.Object.Destroy(stickybombGhostPrefab.transform.Find("mdlCommandoGrenade").gameObject);
            
            var stickybombmat = Utils.InstantiateMaterial(Color.white,
            stickybombtempmat.GetTexture("_MainTex"),
            new Color(0f, 2f, 0.9960784f),
            1f,
            stickybombtempmat.GetTexture("_EmissionMap"),
            1f,
            null
            );

            // The model's local transform is reset before parenting, and its renderer gets the
            // sticky bomb material built just above.
            GameObject sbPrefabModel = PrefabAPI.InstantiateClone(Assets.MainAssetBundle.LoadAsset<GameObject>("stickybomb"), "BomberStickyBombModel", true);
            sbPrefabModel.AddComponent<NetworkIdentity>();
            sbPrefabModel.transform.localPosition = Vector3.zero;
            sbPrefabModel.transform.localRotation = Quaternion.identity;
            sbPrefabModel.GetComponent<MeshRenderer>().material = stickybombmat;     

            sbPrefabModel.transform.SetParent(stickybombGhostPrefab.transform);

            // The model scales in along a linear 0-to-1 curve over 0.07 seconds. ClampForever
            // holds the curve at 1 afterward, so the model stays at full size.
            ObjectScaleCurve sbmodelscaler = sbPrefabModel.AddComponent<ObjectScaleCurve>();
            sbmodelscaler.useOverallCurveOnly = true;
            AnimationCurve sbmscurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
            sbmscurve.preWrapMode = WrapMode.ClampForever;
            sbmscurve.postWrapMode = WrapMode.ClampForever;
            sbmodelscaler.overallCurve = sbmscurve;
            sbmodelscaler.timeMax = 0.07f;

            // Every direct child, including the new model and the stock trail, is placed 0.2 units
            // back along local Z. This also overrides the position that SetParent kept.
            foreach (Transform transform in stickybombGhostPrefab.transform)
                transform.localPosition = new Vector3(0f, 0f, -0.2f);

            // The trail reuses the material from the stock rebar trail.
            stickybombGhostPrefab.GetComponentInChildren<TrailRenderer>().material = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Material>("RoR2/Base/Toolbot/matRebarTrail.mat").WaitForCompletion();

            #region sticky bomb explosion effect
            // The grenade sound is kept on the effect, so the sticky bomb blast plays it when the
            // effect spawns.
            GameObject stickybombexplosion = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/effects/omnieffect/omniexplosionvfxtoolbotquick"), "BomberStickyBombImpactEffectPrefab", true);
            stickybombexplosion.GetComponent<EffectComponent>().soundName = "Play_commando_M2_grenade_explo";

            stickybombexplosion.AddComponent<NetworkIdentity>();
            // Registration happens before the child edits below, but those edits are made on the
            // same object that was registered.
            ContentAddition.AddEffect(stickybombexplosion);
            UnityEngine.Object.Destroy(stickybombexplosion.transform.Find("Metal Chunks, Billboards").gameObject);
            stickybombexplosion.transform.Find("ScaledSmokeRing, Mesh").gameObject.SetActive(true);
            stickybombexplosion.transform.Find("AreaIndicatorRing, Random Billboard").gameObject.SetActive(true);
            #endregion
            #region sticky bomb projectile
            // Commando grenade projectile reworked into a sticky bomb: a larger collider, sticking
            // on impact, and a separate ProjectileExplosion as the blast.
            stickybombPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/projectiles/CommandoGrenadeProjectile"), "BomberStickyBombPrefab", true);

            var sc = stickybombPrefab.GetComponent<SphereCollider>();
            sc.radius = 0.6f;

            // Attaches the stickyBombHit tag, so damage from this projectile carries it.
            var modDamType = stickybombPrefab.AddComponent<DamageAPI.ModdedDamageTypeHolderComponent>();
            modDamType.Add(stickyBombHit);

            var stickyprojcontroll = stickybombPrefab.GetComponent<RoR2.Projectile.ProjectileController>();

            var stickOnImpact = stickybombPrefab.AddComponent<ProjectileStickOnImpact>();
            var stickyExplosion = stickybombPrefab.AddComponent<RoR2.Projectile.ProjectileExplosion>();
            var simpdesfwd = stickybombPrefab.GetComponent<RoR2.Projectile.ProjectileSimple>();

            // With deploy-to-owner and the impact explosion removed, the added ProjectileExplosion
            // is left as the only blast component.
            UnityEngine.Object.Destroy(stickybombPrefab.GetComponent<ProjectileDeployToOwner>());
            UnityEngine.Object.Destroy(stickybombPrefab.GetComponent<ProjectileImpactExplosion>());

            stickyprojcontroll.ghostPrefab = stickybombGhostPrefab;

            // Client prediction is turned off for this projectile.
            stickyprojcontroll.allowPrediction = false;
            // Both flags are false, so the bomb sticks to characters as well as to world geometry,
            // and it plays the Engineer mine landing sound when it sticks.
            stickOnImpact.ignoreCharacters = false;
            stickOnImpact.ignoreWorld = false;
            stickOnImpact.stickSoundString = "Play_engi_M2_land";

            
            stickyExplosion.blastRadius = 10f;
            // SweetSpot falloff scales damage by distance from the centre within the 10-unit blast
            // radius.
            stickyExplosion.falloffModel = RoR2.BlastAttack.FalloffModel.SweetSpot;
            stickyExplosion.blastDamageCoefficient = 1;
            stickyExplosion.explosionEffect = stickybombexplosion;

            // A lifetime of 1e15 seconds means ProjectileSimple never expires the bomb in
            // practice, and it launches at 100 units per second.
            simpdesfwd.lifetime = 1e15f;
            simpdesfwd.desiredForwardSpeed = 100f;

            #endregion

            #endregion

            #region flashbomb
            #region flashbomb projectile
            
            flashbombGhostPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/projectileghosts/captainairstrikeghost1"), "BomberFlashBombGhostPrefab", true);
            flashbombGhostPrefab.transform.localPosition = Vector3.zero;
            flashbombGhostPrefab.AddComponent<NetworkIdentity>();

            UnityEngine.Object.Destroy(flashbombGhostPrefab.transform.Find("Expander").gameObject);
            UnityEngine.Object.Destroy(flashbombGhostPrefab.transform.Find("AirstrikeOrientation").gameObject);

            // The healing supply drop is cloned as the visible body of the flash bomb ghost. Its
            // expanding sphere and ProjectileDamage are removed.
            flashbombGhostPrefab0 = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/networkedobjects/captainsupplydrops/captainsupplydrop, healing"), "BomberFlashBombGhostPrefab0", true);
            UnityEngine.Object.Destroy(flashbombGhostPrefab0.transform.Find("Inactive").Find("Sphere, Inner Expanding").gameObject);
            UnityEngine.Object.Destroy(flashbombGhostPrefab0.GetComponent<ProjectileDamage>());
            flashbombGhostPrefab0.transform.localPosition = Vector3.zero;
            flashbombGhostPrefab0.transform.localRotation = Quaternion.identity;

            var fbg0 = flashbombGhostPrefab0.GetComponent<ModelLocator>();
            var fbg0model = fbg0.modelTransform.gameObject;

            // The canvas, mesh, armature and both colliders of the supply drop model are hidden.
            // The model transform stays as a container for the flash bomb parts.
            fbg0model.transform.Find("EnergyIndicatorContainer").Find("Canvas").gameObject.SetActive(false);
            fbg0model.transform.Find("CaptainSupplyDropArmature").gameObject.SetActive(false);
            fbg0model.transform.Find("CaptainSupplyDropMesh").gameObject.SetActive(false);
            fbg0model.transform.Find("InteractionCollider").gameObject.SetActive(false);
            fbg0model.transform.Find("FakeActorCollider").gameObject.SetActive(false);

            // The supply drop's state machine is pointed at FlashbombEntryState first and at
            // FlashBombMainStateExit as its main state.
            flashbombGhostPrefab0.GetComponent<EntityStateMachine>().initialStateType = new SerializableEntityStateType(typeof(FlashbombEntryState));
            flashbombGhostPrefab0.GetComponent<EntityStateMachine>().mainStateType = new SerializableEntityStateType(typeof(FlashBombMainStateExit));

            #region flashbomb ghost

            // This loads the same bundle material as bombertempmat, which is the source for the
            // flash bomb and poppy base material.
            var flashbombtempmat = Assets.MainAssetBundle.LoadAsset<Material>("bomber");

            // The bundle flash bomb model is placed inside the supply drop model, so it follows
            // that model's transform.
            GameObject flashbombmodel = PrefabAPI.InstantiateClone(Assets.MainAssetBundle.LoadAsset<GameObject>("flashbomb"), "BomberFlashBombModel", true);
            flashbombmodel.AddComponent<NetworkIdentity>();
            flashbombmodel.transform.localRotation = Quaternion.identity;
            flashbombmodel.transform.localPosition = Vector3.zero;
            
            flashbombmodel.transform.SetParent(fbg0model.transform);

            // A primitive sphere with its collider removed serves as a purely visual radius
            // indicator.
            GameObject flashbombRadiusIndicator = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            UnityEngine.Object.Destroy(flashbombRadiusIndicator.GetComponent<SphereCollider>());
            flashbombRadiusIndicator.transform.localPosition = Vector3.zero;
            flashbombRadiusIndicator.transform.localRotation = Quaternion.identity;
            flashbombRadiusIndicator.transform.localScale = new Vector3(52.5f,52.5f,52.5f);
            // The indicator borrows the inner expanding sphere material from the stock airstrike
            // ghost.
            flashbombRadiusIndicator.GetComponent<MeshRenderer>().material = LegacyResourcesAPI.Load<GameObject>("prefabs/projectileghosts/captainairstrikeghost1").transform.Find("Expander").Find("Sphere, Inner Expanding").gameObject.GetComponent<MeshRenderer>().material;
            // The indicator grows along a linear, clamped 0-to-1 curve over 2.1 seconds, with a
            // base scale of 100.
            var radiusIndicatorScaler = flashbombRadiusIndicator.AddComponent<ObjectScaleCurve>();
            radiusIndicatorScaler.baseScale = new Vector3(100f, 100f, 100f);
            radiusIndicatorScaler.timeMax = 2.1f;
            radiusIndicatorScaler.useOverallCurveOnly = true;
            AnimationCurve riscurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
            riscurve.preWrapMode = WrapMode.ClampForever;
            riscurve.postWrapMode = WrapMode.ClampForever;
            radiusIndicatorScaler.overallCurve = riscurve;
            flashbombRadiusIndicator.transform.SetParent(fbg0model.transform);



            // Base material made from the bundle main texture, with a black colour argument and a
            // zero value in place of an emission map.
            Material flashbombbasemat = Utils.InstantiateMaterial(Color.white,
                                                     flashbombtempmat.GetTexture("_MainTex"),
                                                     new Color(0f, 0f, 0f),
                                                     0f,
                                                     null,
                                                     1f,
                                                     null

                                                     );

            // The bundle model is expected to have two children. flashbomb1 gets the plain base
            // material and flashbomb2 gets the emissive flashingbombmat1.
            flashbombmodel.transform.Find("flashbomb1").gameObject.GetComponent<MeshRenderer>().material = flashbombbasemat;
            flashbombmodel.transform.Find("flashbomb2").gameObject.GetComponent<MeshRenderer>().material = flashingbombmat1;
            // The supply drop copy becomes a child of the outer airstrike ghost. The controller
            // later spawns the outer ghost, so the nested parts come with it.
            flashbombGhostPrefab0.transform.SetParent(flashbombGhostPrefab.transform);
            #endregion

            // Airstrike projectile copy used as the flash bomb, with deploy-to-owner removed and a
            // ghost assigned.
            flashbombPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/projectiles/captainairstrikeprojectile1"), "BomberFlashbombPrefab", true);
            
            var flprojcontroll = flashbombPrefab.GetComponent<RoR2.Projectile.ProjectileController>();

            var flashDamage = flashbombPrefab.GetComponent<RoR2.Projectile.ProjectileDamage>();

            var flashExplosion = flashbombPrefab.GetComponent<RoR2.Projectile.ProjectileImpactExplosion>();

            var flashModDamType = flashbombPrefab.AddComponent<DamageAPI.ModdedDamageTypeHolderComponent>();

            UnityEngine.Object.Destroy(flashbombPrefab.GetComponent<ProjectileDeployToOwner>());

            flprojcontroll.ghostPrefab = flashbombGhostPrefab;

            // The bomb is destroyed on hitting the world but not on hitting an enemy. It explodes
            // 2 seconds after impact, or at 5.2 seconds if it hits nothing. A world hit at 1.0
            // seconds gives a blast at 3.0 seconds.
            flashExplosion.blastDamageCoefficient = 1;
            flashExplosion.destroyOnWorld = true;
            flashExplosion.destroyOnEnemy = false;
            flashExplosion.lifetime = 5.2f;
            flashExplosion.timerAfterImpact = true;
            flashExplosion.lifetimeAfterImpact = 2f;

            flashExplosion.blastRadius = 25f;
            // applyScale is turned off so the fixed 100 scale is used instead of one taken from
            // the blast radius. The impact effect is cloned and registered first, so the base
            // airstrike's own effect stays as it is.
            flashExplosion.impactEffect = PrefabAPI.InstantiateClone(flashExplosion.impactEffect, "BomberFlashbombImpactEffect", false);
            ContentAddition.AddEffect(flashExplosion.impactEffect);
            flashExplosion.impactEffect.GetComponent<EffectComponent>().applyScale = false;
            flashExplosion.impactEffect.transform.localScale = new Vector3(100, 100, 100);

            // The flashBombHit tag goes on the holder added above, so the blast damage carries it.
            flashModDamType.Add(flashBombHit);
            #endregion
            #endregion

            #region flashbomb aa projectile
            // AA ghost: the same airstrike-ghost and supply-drop construction as the flash bomb
            // ghost, with the same entry and main states.
            AAGhostPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/projectileghosts/captainairstrikeghost1"), "BomberAAGhostPrefab", true);
            AAGhostPrefab.transform.localPosition = Vector3.zero;
            AAGhostPrefab.AddComponent<NetworkIdentity>();

            UnityEngine.Object.Destroy(AAGhostPrefab.transform.Find("Expander").gameObject);
            UnityEngine.Object.Destroy(AAGhostPrefab.transform.Find("AirstrikeOrientation").gameObject);

            GameObject AAGhostPrefab0 = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/networkedobjects/captainsupplydrops/captainsupplydrop, healing"), "BomberAAGhostPrefab0", true);
            UnityEngine.Object.Destroy(AAGhostPrefab0.transform.Find("Inactive").Find("Sphere, Inner Expanding").gameObject);
            UnityEngine.Object.Destroy(AAGhostPrefab0.GetComponent<ProjectileDamage>());
            AAGhostPrefab0.transform.localPosition = Vector3.zero;
            AAGhostPrefab0.transform.localRotation = Quaternion.identity;

            var aag0model = AAGhostPrefab0.GetComponent<ModelLocator>().modelTransform.gameObject;

            aag0model.transform.Find("EnergyIndicatorContainer").Find("Canvas").gameObject.SetActive(false);
            aag0model.transform.Find("CaptainSupplyDropArmature").gameObject.SetActive(false);
            aag0model.transform.Find("CaptainSupplyDropMesh").gameObject.SetActive(false);
            aag0model.transform.Find("InteractionCollider").gameObject.SetActive(false);
            aag0model.transform.Find("FakeActorCollider").gameObject.SetActive(false);

            AAGhostPrefab0.GetComponent<EntityStateMachine>().initialStateType = new SerializableEntityStateType(typeof(FlashbombEntryState));
            AAGhostPrefab0.GetComponent<EntityStateMachine>().mainStateType = new SerializableEntityStateType(typeof(FlashBombMainStateExit));
            
            #region bomber aa ghost
            var AAradiusIndicator = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // The sphere is named "Sphere" so AABehaviour finds it by that name, and
            // ProgressiveScale grows it while it is active.
            AAradiusIndicator.AddComponent<ProgressiveScale>();
            AAradiusIndicator.name = "Sphere";
            UnityEngine.Object.Destroy(AAradiusIndicator.GetComponent<SphereCollider>());
            AAradiusIndicator.transform.localPosition = Vector3.zero;
            AAradiusIndicator.transform.localRotation = Quaternion.identity;
            // A sphere of uniform scale 31.5, made visible with the same airstrike inner-sphere
            // material as the flash bomb indicator.
            AAradiusIndicator.transform.localScale = Vector3.one * 31.5f;
            AAradiusIndicator.GetComponent<MeshRenderer>().material = LegacyResourcesAPI.Load<GameObject>("prefabs/projectileghosts/captainairstrikeghost1").transform.Find("Expander").Find("Sphere, Inner Expanding").gameObject.GetComponent<MeshRenderer>().material;
            AAradiusIndicator.transform.SetParent(aag0model.transform);
            AAGhostPrefab0.transform.SetParent(AAGhostPrefab.transform);

            // Object.Instantiate with a parent places the bundle AA model directly under the
            // supply drop model, with an emissive yellow material.
            var aaModel = UnityEngine.Object.Instantiate<GameObject>(Assets.MainAssetBundle.LoadAsset<GameObject>("AAmodel"), aag0model.transform);
            aaModel.GetComponent<Renderer>().material = Utils.InstantiateMaterial(Color.white,
                                                                                              Assets.MainAssetBundle.LoadAsset<Material>("AAMat").GetTexture("_MainTex"),
                                                                                              Color.yellow,
                                                                                              5f,
                                                                                              Assets.MainAssetBundle.LoadAsset<Material>("AAMat").GetTexture("_EmissionMap"),
                                                                                              1f,
                                                                                              null

                                                                                              );

            #endregion
            // The AA projectile is another airstrike copy. AABehaviour is attached, and
            // ghostPrefab links it to AAGhostPrefab.
            AAPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/projectiles/captainairstrikeprojectile1"), "BomberAAPrefab", true);
            AAPrefab.AddComponent<AABehaviour>();

            var projcontroll = AAPrefab.GetComponent<RoR2.Projectile.ProjectileController>();
            projcontroll.ghostPrefab = AAGhostPrefab;

            var aaDamage = AAPrefab.GetComponent<RoR2.Projectile.ProjectileDamage>();

            var aaExplosion = AAPrefab.GetComponent<RoR2.Projectile.ProjectileImpactExplosion>();

            UnityEngine.Object.Destroy(AAPrefab.GetComponent<ProjectileDeployToOwner>());
            aaExplosion.blastDamageCoefficient = 1f;
            aaExplosion.destroyOnWorld = true;
            aaExplosion.destroyOnEnemy = false;
            // Both lifetimes are 1e13 seconds, so neither timer ends the projectile in practice.
            // It is destroyed on world contact, and the blast radius is 15.
            aaExplosion.lifetime = 1e13f;
            aaExplosion.timerAfterImpact = true;
            aaExplosion.lifetimeAfterImpact = 1e13f;

            aaExplosion.blastRadius = 15f;
            // With no impact effect, the stock airstrike visual is not spawned when this
            // projectile explodes.
            aaExplosion.impactEffect = null;

            // Cloned in the same frame as the deferred Destroy calls on the source sphere, so the
            // clone still carries the ObjectScaleCurve and SphereCollider. Both are removed below,
            // leaving the scale fixed at 10.
            AAIndicator = PrefabAPI.InstantiateClone(flashbombRadiusIndicator, "AAIndicator");
            AAIndicator.AddComponent<NetworkIdentity>();
            AAIndicator.transform.localPosition = Vector3.zero;
            AAIndicator.transform.localScale = Vector3.one * 10f;
            AAIndicator.GetComponent<MeshRenderer>().material = LegacyResourcesAPI.Load<GameObject>("prefabs/projectileghosts/CaptainAirstrikeAltGhost").transform.Find("Expander").Find("Sphere, Outer").gameObject.GetComponent<MeshRenderer>().material;
            UnityEngine.Object.Destroy(AAIndicator.GetComponent<ObjectScaleCurve>());
            UnityEngine.Object.Destroy(AAIndicator.GetComponent<SphereCollider>());

            // The line renderer object is copied out of the Engineer mine ghost, including when it
            // is inactive there, and placed under the indicator.
            GameObject LOS = UnityEngine.Object.Instantiate<GameObject>(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Engi/EngiMineGhost.prefab").WaitForCompletion().GetComponentInChildren(typeof(LineRenderer), true).gameObject, AAIndicator.transform);
            LOS.SetActive(true);
            LOS.transform.localScale = new Vector3(1, 0.2f, 1);
            LOS.transform.localPosition = Vector3.zero;
            LineRenderer indline = LOS.GetComponent<LineRenderer>();
            // The width grows from 0 at the start to 1 at the end, drawing a tapered line.
            indline.startWidth = 0;
            indline.endWidth = 1;

            #endregion

            #region poppy ghost
            // The poppy ghost is a bundle model, not a game ghost. Adding
            // ProjectileGhostController lets it serve as ghostPrefab, and it reuses
            // flashbombbasemat.
            GameObject pbPrefabModel = PrefabAPI.InstantiateClone(Assets.MainAssetBundle.LoadAsset<GameObject>("poppybomb"), "BomberPoppyBombGhostPrefab", true);
            pbPrefabModel.transform.localPosition = new Vector3(0f, -10f, 0f);
            pbPrefabModel.transform.localRotation = Quaternion.identity;
            // The 20x scale also multiplies the radius indicator children added below.
            pbPrefabModel.transform.localScale = new Vector3(20f, 20f, 20f);
            pbPrefabModel.AddComponent<NetworkIdentity>();
            pbPrefabModel.AddComponent<ProjectileGhostController>();
            pbPrefabModel.GetComponent<MeshRenderer>().material = flashbombbasemat;
            #endregion

            // The Commando grenade is cloned again as the poppy bomb. Its impact explosion and
            // deploy-to-owner are removed, and stick-on-impact and ProjectileExplosion are added.
            poppybombPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/projectiles/CommandoGrenadeProjectile"), "BomberPoppyBombPrefab", true);

            #region poppy details
            UnityEngine.Object.Destroy(poppybombPrefab.GetComponent<ProjectileImpactExplosion>());

            var poppybombprojectcontroller = poppybombPrefab.GetComponent<RoR2.Projectile.ProjectileController>();

            ProjectileStickOnImpact pbstckonimpct = poppybombPrefab.AddComponent<ProjectileStickOnImpact>();
            RoR2.Projectile.ProjectileExplosion pbprojx = poppybombPrefab.AddComponent<RoR2.Projectile.ProjectileExplosion>();
            RoR2.Projectile.ProjectileSimple pbsimpledesfwd = poppybombPrefab.GetComponent<RoR2.Projectile.ProjectileSimple>();

            UnityEngine.Object.Destroy(poppybombPrefab.GetComponent<ProjectileDeployToOwner>());

            poppybombprojectcontroller.ghostPrefab = pbPrefabModel;
            poppybombprojectcontroller.allowPrediction = false;
            // With ignoreCharacters true, the poppy bomb sticks only to world geometry and passes
            // characters by.
            pbstckonimpct.ignoreCharacters = true;
            pbstckonimpct.ignoreWorld = false;
            pbstckonimpct.stickSoundString = "Play_engi_M2_land";

            
            // No falloff, so every target within 12 units takes the full coefficient. No bonus
            // blast force is applied.
            pbprojx.blastRadius = 12f;
            pbprojx.bonusBlastForce = Vector3.zero;
            pbprojx.canRejectForce = true;
            pbprojx.falloffModel = RoR2.BlastAttack.FalloffModel.None;
            pbprojx.blastAttackerFiltering = RoR2.AttackerFiltering.Default;
            pbprojx.blastDamageCoefficient = 1;
            // The explosion visual is the stock RoboBallBoss delayed-knockup effect.
            pbprojx.explosionEffect = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/RoboBallBoss/RoboBallBossDelayKnockupEffect.prefab").WaitForCompletion();
            pbprojx.bonusBlastForce = Vector3.zero;
            
            // As with the sticky bomb, the 1e15-second lifetime means ProjectileSimple never
            // expires it in practice.
            pbsimpledesfwd.lifetime = 1e15f;
            pbsimpledesfwd.desiredForwardSpeed = 100f;


            #endregion

            #region poppy radius indicators

            // The sphere is flattened on Z, so under the 20x ghost scale it reads as a disc
            // indicator.
            GameObject poppyRadiusIndicator = PrefabAPI.InstantiateClone(flashbombRadiusIndicator, "BomberPoppyBombSphere1Prefab", true);
            poppyRadiusIndicator.AddComponent<NetworkIdentity>();
            // The sphere is parented before its local scale and position are set, so the values
            // below are relative to the 20x ghost model.
            poppyRadiusIndicator.transform.SetParent(pbPrefabModel.transform);
            poppyRadiusIndicator.transform.localPosition = Vector3.zero;

            // Under the 20x parent, this gives 5 by 5 by 3 units, assuming the ghost model is the
            // root.
            poppyRadiusIndicator.transform.localScale = new Vector3(0.25f, 0.25f, 0.15f);

            poppyRadiusIndicator.GetComponent<MeshRenderer>().material = LegacyResourcesAPI.Load<GameObject>("prefabs/projectileghosts/CaptainAirstrikeAltGhost").transform.Find("Expander").Find("Sphere, Inner Expanding").gameObject.GetComponent<MeshRenderer>().material;

            // Deferred destruction on the source sphere means the clone still has its collider and
            // scale curve, so both are removed here. Without this, the scale curve would drive the
            // indicator's size.
            UnityEngine.Object.Destroy(poppyRadiusIndicator.GetComponent<ObjectScaleCurve>());
            UnityEngine.Object.Destroy(poppyRadiusIndicator.GetComponent<SphereCollider>());


            GameObject poppyRadiusIndicator2 = PrefabAPI.InstantiateClone(flashbombRadiusIndicator, "BomberPoppyBombSphere2Prefab", true);
            poppyRadiusIndicator2.AddComponent<NetworkIdentity>();
            poppyRadiusIndicator2.transform.SetParent(pbPrefabModel.transform);
            poppyRadiusIndicator2.transform.localPosition = Vector3.zero;

            // The larger outer disc: 0.7 by 0.7 by 0.2 becomes 14 by 14 by 4 units under the 20x
            // parent. It uses the alt airstrike outer-sphere material.
            poppyRadiusIndicator2.transform.localScale = new Vector3(0.7f, 0.7f, 0.2f);

            poppyRadiusIndicator2.GetComponent<MeshRenderer>().material = LegacyResourcesAPI.Load<GameObject>("prefabs/projectileghosts/CaptainAirstrikeAltGhost").transform.Find("Expander").Find("Sphere, Outer").gameObject.GetComponent<MeshRenderer>().material;

            UnityEngine.Object.Destroy(poppyRadiusIndicator2.GetComponent<ObjectScaleCurve>());
            UnityEngine.Object.Destroy(poppyRadiusIndicator2.GetComponent<SphereCollider>());
            
            #endregion

            poppybombPrefab.AddComponent<BounceBehaviour>();

            #region AA nuke effect
            // The nuke visual comes from the asset bundle.
            AAEffect = PrefabAPI.InstantiateClone(Assets.MainAssetBundle.LoadAsset<GameObject>("nuke"), "AANukeEffect", true);

            // A ShakeEmitter is copied from the stock airstrike impact and then set to shake for 8
            // seconds within a 300-unit radius.
            Utils.CopyComponent<ShakeEmitter>(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Captain/CaptainAirstrikeImpact1.prefab").WaitForCompletion().GetComponent<ShakeEmitter>(), AAEffect);
            var shakemiter = AAEffect.GetComponent<ShakeEmitter>();
            shakemiter.duration = 8f;
            shakemiter.radius = 300f;
            // The effect is registered through Utils with an 8-second value and a string key.
            Utils.RegisterEffect(AAEffect, 8f, "BOMBER_NUKEEXPLOSION", true);
            #endregion

            // The four projectile prefabs are added to the game's projectile catalogue.
            ContentAddition.AddProjectile(stickybombPrefab);
            ContentAddition.AddProjectile(AAPrefab);
            ContentAddition.AddProjectile(flashbombPrefab);
            ContentAddition.AddProjectile(poppybombPrefab);
            // Each listed prefab is registered with PrefabAPI for network spawning.
            PrefabAPI.RegisterNetworkPrefab(pbPrefabModel);
            PrefabAPI.RegisterNetworkPrefab(poppybombPrefab);
            PrefabAPI.RegisterNetworkPrefab(stickybombPrefab);
            PrefabAPI.RegisterNetworkPrefab(stickybombGhostPrefab);
            PrefabAPI.RegisterNetworkPrefab(flashbombGhostPrefab);
            PrefabAPI.RegisterNetworkPrefab(flashbombGhostPrefab0);
            PrefabAPI.RegisterNetworkPrefab(flashbombPrefab);
        }
    }
}
