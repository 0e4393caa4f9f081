/*
 * Defines the AA equipment. It registers its text tokens, gives the display model a material built
 * from the bundle's AAMat textures, fills in an EquipmentDef and registers it with ItemAPI. Hook
 * compares equipment against AADef to route use, gain and loss to the AA logic. AddEquip loads
 * from Assets.MainAssetBundle, so Assets.PopulateAssets has to run first.
 */
using R2API;
using RoR2;
using UnityEngine;

namespace Bomber
{
	internal class Equipment
	{
		internal static EquipmentDef AADef;

		internal static void AddEquip()
		{
			LanguageAPI.Add("BOMBER_AA_EQUIP_NAME", "NOV_AA");
			LanguageAPI.Add("BOMBER_AA_EQUIP_DESCRIPTION", "Target a location to launch a timed bomb. It has a base damage of 600% and 15 radius. Increases damage by 100% and radius by 1 for every second the bomb is active. Activate again to detonate.");
			LanguageAPI.Add("BOMBER_AA_EQUIP_PICKUP", "Target a location to launch a timed bomb.");

			GameObject AAdisplay = Assets.MainAssetBundle.LoadAsset<GameObject>("AAdisplay");
			// The bundle's display prefab is changed directly. Its first child renderer gets
			// AAMat's main and emission textures with a yellow emission colour.
			AAdisplay.GetComponentInChildren<Renderer>().material = Utils.InstantiateMaterial(Color.white, Assets.MainAssetBundle.LoadAsset<Material>("AAMat").GetTexture("_MainTex"), Color.yellow, 5f, Assets.MainAssetBundle.LoadAsset<Material>("AAMat").GetTexture("_EmissionMap"), 1f, null);

			AADef = ScriptableObject.CreateInstance<EquipmentDef>();
			AADef.name = "DragonBomberAAEquip";
			AADef.colorIndex = ColorCatalog.ColorIndex.Equipment;
			AADef.appearsInMultiPlayer = true;
			AADef.appearsInSinglePlayer = true;
			// With canBeRandomlyTriggered false, effects that fire random equipment skip this one.
			// enigmaCompatible false keeps it out of the Enigma artifact's rolls.
			AADef.canBeRandomlyTriggered = false;
			AADef.canDrop = true;
			// Seconds of recharge after a use that PerformEquipmentAction reports as successful.
			AADef.cooldown = 25f;
			AADef.nameToken = "BOMBER_AA_EQUIP_NAME";
			AADef.descriptionToken = "BOMBER_AA_EQUIP_DESCRIPTION";
			AADef.pickupToken = "BOMBER_AA_EQUIP_PICKUP";
			AADef.loreToken = "BOMBER_AA_EQUIP_LORE";
			AADef.enigmaCompatible = false;
			AADef.isBoss = false;
			AADef.isLunar = false;
			AADef.pickupIconSprite = Assets.MainAssetBundle.LoadAsset<Sprite>("aa");
			AADef.pickupModelPrefab = AAdisplay;

			// The empty display-rule array means no model is attached to character bodies that
			// carry it.
			ItemAPI.Add(new CustomEquipment(AADef, new ItemDisplayRule[] { }));
		}
    }
}
