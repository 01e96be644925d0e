/*
 * Two static string lookups that can be chained: IACSKUToIdentifier turns a store SKU into a
 * product identifier, and GetItemAsBoost turns a product identifier into a boost type. Neither
 * throws on unknown input; the first returns it unchanged and the second yields Unknown.
 */
using UnityEngine;

public class IACUtil {

	public static Boost.BoostType GetItemAsBoost(string product) {
		// Matching is exact and case-sensitive. Identifiers with no case here, such as the tier
		// identifiers and BossRebattle_Single returned by IACSKUToIdentifier, come back as
		// Unknown.
		switch (product) {
		case "ExtraPurplePeg_Single":
			return Boost.BoostType.ExtraPurplePegs;
		case "ExtraGreenPeg_Single":
			return Boost.BoostType.ExtraGreenPegs;
		case "RingOfFire_Single":
			return Boost.BoostType.RingOfFire;
		case "RainbowBall_Single":
			return Boost.BoostType.RainbowBall;
		case "SuperGuide_Single":
			return Boost.BoostType.SuperGuide;
		case "SuperMaster_Single":
			return Boost.BoostType.SuperMaster;
		case "TimeBombExtender_Single":
			return Boost.BoostType.TimeBombExtender;
		case "MoreBalls_Single":
			return Boost.BoostType.ExtraBalls;
		case "MoreBallsPOL_Single":
			return Boost.BoostType.ExtraBallsPointOfLoss;
		case "MoreLives_Single":
			return Boost.BoostType.ExtraLivesDeferred;
		// Both crew gate products grant the same deferred boost.
		case "CrewGateA_Single":
		case "CrewGateB_Single":
			return Boost.BoostType.CrewGateDeferred;
		case "EggNet_Single":
            return Boost.BoostType.EggNet;
		case "UnlimitedLives_Single":
			return Boost.BoostType.UnlimitedLives;
		case "Coins_Single":
			return Boost.BoostType.CoinsDeferred;
		default:
			return Boost.BoostType.Unknown;
		}
	}

    public static string IACSKUToIdentifier(string sku) {
		// Each product identifier is reachable from two SKU spellings, one numeric and one dotted,
		// so either form resolves to the same identifier.
		switch (sku) {
		// In-Game Store Bank
		case "869112":
		case "com.ea.mtx.868283":
			return "MoreLives_Single";
		case "869117":
		case "com.ea.mtx.869093":
			return "CrewGateA_Single";
		case "869642":
		case "com.ea.mtx.869094":
			return "CrewGateB_Single";
		case "869643":
		case "com.ea.mtx.869664":
			return "BossRebattle_Single";

		// In-Game Store Boosters
		case "869115":
		case "com.ea.mtx.868259":
			return "ExtraGreenPeg_Single";
		case "869114":
		case "com.ea.mtx.868258":	
			return "ExtraPurplePeg_Single";
		case "869655":
		case "com.ea.mtx.869656":	
			return "MoreBalls_Single";
		case "869099":
		case "com.ea.mtx.868446":	
			return "TimeBombExtender_Single";
		case "869101":
		case "com.ea.mtx.869092":
			return "RingOfFire_Single";
		case "869100":
		case "com.ea.mtx.869091":	
			return "SuperGuide_Single";
		case "869116":
		case "com.ea.mtx.869082":	
			return "SuperMaster_Single";
		case "869102":
		case "com.ea.mtx.869083":	
			return "RainbowBall_Single";
		case "869113":
		case "com.ea.mtx.868284":	
			return "MoreBallsPOL_Single";
		case "869710":
		case "com.ea.mtx.869688":
			return "EggNet_Single";

		case "869711":
		case "com.ea.mtx.869704":
			return "MoreBallsPOL_Tier1";
		case "869712":
		case "com.ea.mtx.869689":
			return "MoreBallsPOL_Tier2";
		case "869713":
		case "com.ea.mtx.869690":
			return "TimeBombExtender_Tier1";
		case "869696":
		case "com.ea.mtx.869691":
			return "TimeBombExtender_Tier2";

		case "869697":
		case "com.ea.mtx.869705":
			return "EggNet_Tier1";
		case "869716":
		case "com.ea.mtx.869694":
			return "EggNet_Tier2";

		// Unmatched input is returned as is, so a caller cannot tell a miss from an input that was
		// already an identifier.
		default:
			return sku;
		}
	}
}
