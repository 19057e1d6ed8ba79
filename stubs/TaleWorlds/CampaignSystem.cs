// A stand-in for the game's API, not the game: only the members that the module, the example host and the tests call.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    public interface IDataStore
    {
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();

        public abstract void SyncData(IDataStore dataStore);
    }

    public interface ICraftingCampaignBehavior
    {
        bool IsOpened(CraftingPiece craftingPiece);
    }

    public class Campaign : GameType
    {
        private readonly List<CampaignBehaviorBase> _behaviors = new List<CampaignBehaviorBase>();

        public Campaign()
        {
            Current = this;
            CampaignEvents = CampaignEvents.Instance = new CampaignEvents();
        }

        public static Campaign Current { get; private set; }

        public CampaignEvents CampaignEvents { get; }

        public T GetCampaignBehavior<T>() => _behaviors.OfType<T>().FirstOrDefault();

        internal void AddBehavior(CampaignBehaviorBase behavior) => _behaviors.Add(behavior);

        public void LaunchSession(CampaignGameStarter starter) => CampaignEvents.OnSessionLaunchedEvent.Invoke(starter);

        public void PassDay() => CampaignEvents.AfterDailyTickEvent.Invoke();
    }

    public class MbEvent
    {
        private readonly List<System.Action> _listeners = new List<System.Action>();

        /// <summary>
        /// The owner argument is ignored, so listeners can't be removed by owner as the game's
        /// MbEvent allows.
        /// </summary>
        public void AddNonSerializedListener(object owner, System.Action action) => _listeners.Add(action);

        internal void Invoke() => _listeners.ForEach(listener => listener());
    }

    public class MbEvent<T>
    {
        private readonly List<System.Action<T>> _listeners = new List<System.Action<T>>();

        public void AddNonSerializedListener(object owner, System.Action<T> action) => _listeners.Add(action);

        internal void Invoke(T t) => _listeners.ForEach(listener => listener(t));
    }

    public class MbEvent<T1, T2>
    {
        private readonly List<System.Action<T1, T2>> _listeners = new List<System.Action<T1, T2>>();

        public void AddNonSerializedListener(object owner, System.Action<T1, T2> action) => _listeners.Add(action);

        internal void Invoke(T1 t1, T2 t2) => _listeners.ForEach(listener => listener(t1, t2));
    }

    public class CampaignEvents
    {
        private readonly MbEvent<CampaignGameStarter> _onSessionLaunchedEvent = new MbEvent<CampaignGameStarter>();
        private readonly MbEvent _afterDailyTickEvent = new MbEvent();
        private readonly MbEvent<ItemObject, Crafting.OverrideData> _onNewItemCraftedEvent = new MbEvent<ItemObject, Crafting.OverrideData>();
        private readonly MbEvent<CraftingPiece> _craftingPartUnlockedEvent = new MbEvent<CraftingPiece>();

        public static CampaignEvents Instance { get; internal set; }

        public static MbEvent<CampaignGameStarter> OnSessionLaunchedEvent => Instance._onSessionLaunchedEvent;
        public static MbEvent AfterDailyTickEvent => Instance._afterDailyTickEvent;
        public static MbEvent<ItemObject, Crafting.OverrideData> OnNewItemCraftedEvent => Instance._onNewItemCraftedEvent;
        public static MbEvent<CraftingPiece> CraftingPartUnlockedEvent => Instance._craftingPartUnlockedEvent;

        private void CraftingPartUnlocked(CraftingPiece craftingPiece) => _craftingPartUnlockedEvent.Invoke(craftingPiece);
    }

    public class ConversationSentence
    {
        public delegate bool OnConditionDelegate();

        public delegate void OnConsequenceDelegate();

        public ConversationSentence(bool isPlayer, string id, string inputToken, string outputToken, string text, OnConditionDelegate onCondition, OnConsequenceDelegate onConsequence)
        {
            IsPlayer = isPlayer;
            Id = id;
            InputToken = inputToken;
            OutputToken = outputToken;
            Text = text;
            OnCondition = onCondition;
            OnConsequence = onConsequence;
        }

        public bool IsPlayer { get; }
        public string Id { get; }
        public string InputToken { get; }
        public string OutputToken { get; }
        public string Text { get; }
        public OnConditionDelegate OnCondition { get; }
        public OnConsequenceDelegate OnConsequence { get; }
    }

    public class CampaignGameStarter : IGameStarter
    {
        public List<ConversationSentence> Sentences { get; } = new List<ConversationSentence>();

        public void AddBehavior(CampaignBehaviorBase campaignBehavior)
        {
            Campaign.Current.AddBehavior(campaignBehavior);
            campaignBehavior.RegisterEvents();
        }

        public void AddPlayerLine(string id, string inputToken, string outputToken, string text, ConversationSentence.OnConditionDelegate conditionDelegate, ConversationSentence.OnConsequenceDelegate consequenceDelegate) =>
            Sentences.Add(new ConversationSentence(true, id, inputToken, outputToken, text, conditionDelegate, consequenceDelegate));

        public void AddDialogLine(string id, string inputToken, string outputToken, string text, ConversationSentence.OnConditionDelegate conditionDelegate, ConversationSentence.OnConsequenceDelegate consequenceDelegate) =>
            Sentences.Add(new ConversationSentence(false, id, inputToken, outputToken, text, conditionDelegate, consequenceDelegate));
    }

    public class MobileParty
    {
        public ItemRoster ItemRoster { get; } = new ItemRoster();
    }

    public class Hero
    {
        public static Hero MainHero { get; set; }

        public int Gold { get; set; }

        public MobileParty PartyBelongedTo { get; set; }

        public void ChangeHeroGold(int changeAmount) => Gold += changeAmount;
    }

    public class SettlementComponent
    {
    }

    public class Settlement : MBObjectBase
    {
        public static Settlement CurrentSettlement { get; set; }

        public TextObject Name { get; set; }

        public BasicCultureObject Culture { get; set; }

        public List<SettlementComponent> SettlementComponents { get; } = new List<SettlementComponent>();
    }

    public struct EquipmentElement
    {
        public EquipmentElement(ItemObject item)
        {
            Item = item;
        }

        public ItemObject Item { get; }
    }

    public class ItemRosterElement
    {
        public ItemRosterElement(ItemObject item, int amount)
        {
            EquipmentElement = new EquipmentElement(item);
            Amount = amount;
        }

        public EquipmentElement EquipmentElement { get; }

        public int Amount { get; internal set; }
    }

    public class ItemRoster : IEnumerable<ItemRosterElement>
    {
        private readonly List<ItemRosterElement> _elements = new List<ItemRosterElement>();

        public int FindIndexOfItem(ItemObject item) => _elements.FindIndex(element => element.EquipmentElement.Item == item);

        public void Add(ItemRosterElement element) => _elements.Add(element);

        public void AddToCounts(ItemObject item, int number, bool removeDepleted = false)
        {
            int index = FindIndexOfItem(item);
            if (index < 0)
            {
                _elements.Add(new ItemRosterElement(item, number));
                return;
            }
            _elements[index].Amount += number;
            if (removeDepleted && _elements[index].Amount <= 0)
                _elements.RemoveAt(index);
        }

        internal void RemoveZeroCounts() => _elements.RemoveAll(element => element.Amount == 0);

        public IEnumerator<ItemRosterElement> GetEnumerator() => _elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InventoryManager
    {
        public enum InventoryCategoryType
        {
            None,
            All
        }

        public delegate void DoneLogicExtrasDelegate();

        public static InventoryManager Instance { get; } = new InventoryManager();

        public InventoryLogic InventoryLogic { get; internal set; }

        /// <summary>
        /// Opens no screen here. It only installs a new InventoryLogic over the given roster and
        /// the main party's roster, and ignores the settlement component and category. The game
        /// instead opens an inventory screen in trade mode.
        /// </summary>
        public static void OpenScreenAsTrade(ItemRoster traderItems, SettlementComponent settlementComponent, InventoryCategoryType merchantItemType, DoneLogicExtrasDelegate doneLogicExtrasDelegate) =>
            Instance.InventoryLogic = new InventoryLogic(traderItems, Hero.MainHero.PartyBelongedTo.ItemRoster, doneLogicExtrasDelegate);
    }

    public class InventoryLogic
    {
        private readonly ItemRoster _partyItems;
        private readonly InventoryManager.DoneLogicExtrasDelegate _doneLogicExtrasDelegate;
        private readonly List<(ItemRosterElement, int)> _boughtItems = new List<(ItemRosterElement, int)>();

        internal InventoryLogic(ItemRoster traderItems, ItemRoster partyItems, InventoryManager.DoneLogicExtrasDelegate doneLogicExtrasDelegate)
        {
            TraderItems = traderItems;
            _partyItems = partyItems;
            _doneLogicExtrasDelegate = doneLogicExtrasDelegate;
        }

        public ItemRoster TraderItems { get; }

        public List<(ItemRosterElement, int)> GetBoughtItems() => _boughtItems;

        public void RemoveZeroCounts()
        {
            TraderItems.RemoveZeroCounts();
            _partyItems.RemoveZeroCounts();
        }

        public bool BuyItem(ItemRosterElement element)
        {
            ItemObject item = element.EquipmentElement.Item;
            if (element.Amount <= 0 || item.Value > Hero.MainHero.Gold)
                return false;
            TraderItems.AddToCounts(item, -1);
            _partyItems.AddToCounts(item, 1);
            Hero.MainHero.ChangeHeroGold(-item.Value);
            _boughtItems.Add((new ItemRosterElement(item, 1), 1));
            return true;
        }

        public void Done()
        {
            _doneLogicExtrasDelegate();
            InventoryManager.Instance.InventoryLogic = null;
        }
    }
}

namespace TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors
{
    public class CraftingCampaignBehavior : CampaignBehaviorBase, ICraftingCampaignBehavior
    {
        private readonly HashSet<CraftingPiece> _openedParts = new HashSet<CraftingPiece>();

        /// <summary>
        /// Registers no listeners in this stub, whereas the game's crafting behavior subscribes to
        /// campaign events here.
        /// </summary>
        public override void RegisterEvents()
        {
        }

        /// <summary>
        /// Saves and loads nothing in this stub, whereas the game's behavior syncs its crafting
        /// state here.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
        }

        public bool IsOpened(CraftingPiece craftingPiece) => craftingPiece.IsGivenByDefault || _openedParts.Contains(craftingPiece);

        private void OpenPart(CraftingPiece craftingPiece) => _openedParts.Add(craftingPiece);
    }
}

namespace TaleWorlds.CampaignSystem.SandBox.GameComponents
{
    public class DefaultItemValueModel : ItemValueModel
    {
        /// <summary>
        /// Returns the stored Value in this stub, whereas the game's model computes a value from
        /// the item's properties.
        /// </summary>
        public override int CalculateValue(ItemObject item) => item.Value;
    }
}
