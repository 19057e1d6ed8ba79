// A stand-in for the game's API, not the game: only the members that the module, the example host and the tests call.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using TaleWorlds.Localization;

namespace TaleWorlds.Library
{
    public static class EnumExtensions
    {
        public static string Description(this Enum value) => value.ToString();
    }
}

namespace TaleWorlds.Localization
{
    public class TextObject
    {
        private readonly string _value;

        public TextObject(string value)
        {
            _value = value;
        }

        public override string ToString()
        {
            string text = Regex.Replace(_value, @"^\{=[^}]*\}", "");
            return Regex.Replace(text, @"\{([A-Za-z_]+)\}", m => TaleWorlds.Core.GameTexts.Variables.TryGetValue(m.Groups[1].Value, out string v) ? v : m.Value);
        }
    }
}

namespace TaleWorlds.ObjectSystem
{
    public class MBObjectBase
    {
        public string StringId { get; set; }
    }

    public class MBObjectManager
    {
        private readonly Dictionary<string, MBObjectBase> _objects = new Dictionary<string, MBObjectBase>();

        public static MBObjectManager Instance { get; internal set; } = new MBObjectManager();

        public T GetObject<T>(string id) where T : MBObjectBase => _objects.TryGetValue(id, out MBObjectBase o) ? o as T : null;

        public void RegisterObject<T>(T obj) where T : MBObjectBase => _objects[obj.StringId] = obj;

        public void UnregisterObject(MBObjectBase obj) => _objects.Remove(obj.StringId);
    }
}

namespace TaleWorlds.Core
{
    public interface IGameStarter
    {
    }

    public class GameType
    {
    }

    public class BasicGameModels
    {
        public ItemValueModel ItemValueModel { get; set; }
    }

    public abstract class ItemValueModel
    {
        public abstract int CalculateValue(ItemObject item);
    }

    public class Game
    {
        public static Game Current { get; private set; }

        public GameType GameType { get; private set; }

        public BasicGameModels BasicModels { get; } = new BasicGameModels();

        public static Game StartNewGame(GameType gameType, IGameStarter gameStarter, params MBSubModuleBase[] subModules)
        {
            MBObjectManager.Instance = new MBObjectManager();
            Current = new Game { GameType = gameType };
            foreach (MBSubModuleBase subModule in subModules)
                subModule.OnGameStart(Current, gameStarter);
            return Current;
        }
    }

    public static class GameTexts
    {
        internal static readonly Dictionary<string, string> Variables = new Dictionary<string, string>();

        public static void SetVariable(string name, TextObject value) => Variables[name] = value.ToString();
    }

    public class InformationMessage
    {
        public InformationMessage(string information)
        {
            Information = information;
        }

        public string Information { get; }
    }

    public static class InformationManager
    {
        /// <summary>
        /// Writes to the console in this stub, whereas the game shows the message in its on-screen
        /// message log.
        /// </summary>
        public static void DisplayMessage(InformationMessage message) => Console.WriteLine(message.Information);

        /// <summary>
        /// Writes to the console in this stub, whereas the game shows a quick on-screen notice.
        /// </summary>
        public static void AddQuickInformation(TextObject message) => Console.WriteLine(message.ToString());
    }

    public class BasicCultureObject : MBObjectBase
    {
    }

    public class ItemCategory : MBObjectBase
    {
    }

    public static class DefaultItemCategories
    {
        public static ItemCategory Unassigned { get; } = new ItemCategory { StringId = "unassigned" };
    }

    [Flags]
    public enum ItemFlags
    {
        None = 0
    }

    [Flags]
    public enum WeaponFlags
    {
        None = 0,
        MeleeWeapon = 1
    }

    public enum WeaponClass
    {
        Undefined,
        OneHandedSword,
        TwoHandedSword
    }

    public class ItemObject : MBObjectBase
    {
        public enum ItemTypeEnum
        {
            Invalid,
            Goods
        }

        public ItemTypeEnum Type;

        private readonly List<WeaponComponentData> _weapons = new List<WeaponComponentData>();

        public ItemObject()
        {
        }

        public ItemObject(ItemObject itemToCopy)
        {
            foreach (System.Reflection.PropertyInfo property in typeof(ItemObject).GetProperties())
                if (property.CanWrite)
                    property.SetValue(this, property.GetValue(itemToCopy));
            Type = itemToCopy.Type;
            _weapons.AddRange(itemToCopy._weapons);
        }

        public IReadOnlyList<WeaponComponentData> Weapons => _weapons;
        public TextObject Name { get; internal set; }
        public float Weight { get; private set; }
        public ItemCategory ItemCategory { get; private set; }
        public string MultiMeshName { get; private set; }
        public bool RecalculateBody { get; private set; }
        public string HolsterMeshName { get; private set; }
        public string HolsterWithWeaponMeshName { get; private set; }
        public string[] ItemHolsters { get; private set; }
        public float HolsterPositionShift { get; private set; }
        public string FlyingMeshName { get; private set; }
        public string BodyName { get; private set; }
        public string HolsterBodyName { get; private set; }
        public string CollisionBodyName { get; private set; }
        public BasicCultureObject Culture { get; internal set; }
        public int Difficulty { get; private set; }
        public float ScaleFactor { get; private set; }
        public ItemFlags ItemFlags { get; private set; }
        public float Appearance { get; private set; }
        public WeaponDesign WeaponDesign { get; internal set; }
        public int Value { get; internal set; }
        public bool NotMerchandise { get; private set; }

        public void AddWeapon(WeaponComponentData weapon) => _weapons.Add(weapon);

        /// <summary>
        /// Only falls back to Unassigned when no category is set. The game instead picks a category
        /// from the item's type and weapon data.
        /// </summary>
        public void DetermineItemCategoryForItem() => ItemCategory = ItemCategory ?? DefaultItemCategories.Unassigned;
    }
}
