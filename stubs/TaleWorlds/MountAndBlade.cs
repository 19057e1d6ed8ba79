// A stand-in for the game's API, not the game: only the members that the module, the example host and the tests call.
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarter)
        {
        }

        public virtual void BeginGameStart(Game game)
        {
        }
    }

    public class Mission
    {
        public static Mission Current { get; set; }

        public bool DoesMissionRequireCivilianEquipment { get; set; }
    }
}
