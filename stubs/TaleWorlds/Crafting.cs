// A stand-in for the game's API, not the game: only the members that the module, the example host and the tests call.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    public class CraftingPiece : MBObjectBase
    {
        public enum PieceTypes
        {
            Blade = 0,
            Guard = 1,
            Handle = 2,
            Pommel = 3
        }

        public class BladeDataInfo
        {
            public string BodyName { get; set; }
            public string HolsterBodyName { get; set; }
        }

        public static List<CraftingPiece> All { get; } = new List<CraftingPiece>();

        public TextObject Name { get; set; }
        public PieceTypes PieceType { get; set; }
        public int PieceTier { get; set; }
        public bool IsGivenByDefault { get; set; }
        public string MeshName { get; set; }
        public float Appearance { get; set; }
        public float Weight { get; set; }
        public BladeDataInfo BladeData { get; set; }
        public List<string> UnavailableUsages { get; } = new List<string>();
    }

    public class WeaponUsageData
    {
        public string WeaponUsageDataId { get; set; }
        public WeaponClass WeaponClass { get; set; }
        public WeaponFlags WeaponFlags { get; set; }
    }

    public class CraftingTemplate : MBObjectBase
    {
        public static List<CraftingTemplate> All { get; } = new List<CraftingTemplate>();

        public static CraftingTemplate GetTemplateFromId(string id) => All.FirstOrDefault(t => t.StringId == id);

        public List<CraftingPiece> Pieces { get; } = new List<CraftingPiece>();
        public List<WeaponUsageData> WeaponUsageDatas { get; } = new List<WeaponUsageData>();
        public string[] ItemHolsters { get; } = new string[0];
    }

    public class WeaponDesignElement
    {
        public static WeaponDesignElement GetInvalidPieceForType(CraftingPiece.PieceTypes pieceType) =>
            new WeaponDesignElement { CraftingPiece = new CraftingPiece { PieceType = pieceType } };

        public static WeaponDesignElement CreateUsablePiece(CraftingPiece piece) =>
            new WeaponDesignElement { CraftingPiece = piece, IsValid = true };

        public CraftingPiece CraftingPiece { get; private set; }
        public bool IsValid { get; private set; }
        /// <summary>
        /// Returns the piece's plain weight, with no scaling as in the game.
        /// </summary>
        public float ScaledWeight => CraftingPiece.Weight;
    }

    public class WeaponDesign
    {
        public WeaponDesign(CraftingTemplate template, string name, WeaponDesignElement[] usedPieces)
        {
            Template = template;
            UsedPieces = usedPieces;
            HashedCode = template.StringId + ":" + string.Join(",", usedPieces.Select(p => p.IsValid ? p.CraftingPiece.StringId : "-"));
        }

        public CraftingTemplate Template { get; }
        public WeaponDesignElement[] UsedPieces { get; }
        public string HashedCode { get; }
        public float HolsterShiftAmount { get; }
        public WeaponFlags WeaponFlags { get; }
    }

    public class WeaponComponentData
    {
        public WeaponComponentData(ItemObject item, WeaponClass weaponClass, WeaponFlags weaponFlags)
        {
            Item = item;
            WeaponClass = weaponClass;
            WeaponFlags = weaponFlags;
        }

        public ItemObject Item { get; }
        public WeaponClass WeaponClass { get; }
        public WeaponFlags WeaponFlags { get; }
        public string WeaponDescriptionId { get; internal set; }
    }

    public class Crafting
    {
        public class OverrideData
        {
            /// <summary>
            /// Keeps only the weight and drops the four speed and damage arguments.
            /// </summary>
            public OverrideData(float weightOverriden, int swingSpeedOverriden, int swingDamageOverriden, int thrustSpeedOverriden, int thrustDamageOverriden)
            {
                WeightOverriden = weightOverriden;
            }

            public float WeightOverriden { get; }
        }

        private static class CraftedItemGenerationHelper
        {
            private struct CraftingStats
            {
                /// <summary>
                /// Only copies the usage id, whereas the game fills in the weapon's damage, speed
                /// and other stats here.
                /// </summary>
                public static void FillWeapon(WeaponComponentData weapon, WeaponUsageData usage, bool isAlternative, OverrideData overrideData) =>
                    weapon.WeaponDescriptionId = usage.WeaponUsageDataId;
            }

            internal static void FillWeapons(ItemObject item, WeaponDesign design)
            {
                foreach (WeaponUsageData usage in design.Template.WeaponUsageDatas)
                {
                    WeaponComponentData weapon = new WeaponComponentData(item, usage.WeaponClass, usage.WeaponFlags);
                    CraftingStats.FillWeapon(weapon, usage, item.Weapons.Count > 0, null);
                    item.AddWeapon(weapon);
                }
            }
        }

        private static readonly Random Random = new Random();
        private static int _craftedItemCount;

        /// <summary>
        /// Ignores both arguments and sets up no crafting state, unlike the game's constructor.
        /// </summary>
        public Crafting(CraftingTemplate craftingTemplate, BasicCultureObject culture)
        {
        }

        private static ItemFlags GetItemFlags(WeaponDesign weaponDesign) => ItemFlags.None;

        public static ItemObject CreateRandomCraftedItem(BasicCultureObject culture)
        {
            CraftingTemplate template = CraftingTemplate.All[Random.Next(CraftingTemplate.All.Count)];
            WeaponDesignElement[] usedPieces = Enumerable.Range(0, 4).Select(i =>
            {
                List<CraftingPiece> pieces = template.Pieces.Where(p => (int)p.PieceType == i).ToList();
                return pieces.Count == 0
                    ? WeaponDesignElement.GetInvalidPieceForType((CraftingPiece.PieceTypes)i)
                    : WeaponDesignElement.CreateUsablePiece(pieces[Random.Next(pieces.Count)]);
            }).ToArray();
            WeaponDesign design = new WeaponDesign(template, template.StringId, usedPieces);
            // Value is set directly to 100 times the tier sum of the valid pieces, for example
            // tiers 2, 1, 3 and 5 give 1100. It is not computed through the game's value model.
            ItemObject item = new ItemObject
            {
                StringId = "crafted_item_" + ++_craftedItemCount,
                Name = new TextObject("Crafted " + usedPieces[0].CraftingPiece.Name),
                Culture = culture,
                WeaponDesign = design,
                Value = 100 * usedPieces.Where(p => p.IsValid).Sum(p => p.CraftingPiece.PieceTier)
            };
            CraftedItemGenerationHelper.FillWeapons(item, design);
            return item;
        }
    }
}
