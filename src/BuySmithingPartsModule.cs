/*
 * Registers a BuySmithingPartsWorker behavior only when a campaign game starts, then runs the base
 * start step.
 */
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;


namespace BuySmithingParts
{
    public class BuySmithingPartsModule : MBSubModuleBase
    {
		protected override void OnGameStart(TaleWorlds.Core.Game game, IGameStarter gameStarter)
        {            
			if(game.GameType is Campaign){
            	// The campaign check above keeps this cast from running for other game types.
            	CampaignGameStarter campaignGameStarter = (CampaignGameStarter)gameStarter;
				campaignGameStarter.AddBehavior(new BuySmithingPartsWorker());
			}
			
            // Runs for every game type, after any behavior registration.
            this.BeginGameStart(game);

        }

    }
    
}
