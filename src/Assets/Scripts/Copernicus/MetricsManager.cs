using System.Collections;
using UnityEngine;

/// <summary>
/// The game's telemetry. The game fills the telemetry_* fields as things happen; each Send... builds its
/// payload from its arguments (and the fields that belong to it) and hands it to Copernicus, which queues it
/// and posts it to the metrics server.
/// </summary>
public static class MetricsManager
{
	public const string GamePlayDataType = "GamePlayData";
	public const string ECommDataType = "ECommData";
	public const string SocialDataType = "SocialData";
	public const string ErrorDataType = "ErrorData";
	public const string EADPCustomEventType = "EADPCustomEvent";
	public const string PELBERIXCustomEventType = "PELBERIXCustomEvent";

	#region Telemetry fields

	// Player (kept across levels; synced from the save data)
	public static int telemetry_mig;		// migration status of the save data
	public static int telemetry_mlp;		// max level played
	public static int telemetry_csc;		// collected stars
	public static bool telemetry_fbs;		// has sent a Facebook request

	// Level played
	public static int telemetry_llp;		// level played (1-based)
	public static string telemetry_ldn = string.Empty;	// level descriptive name
	public static int telemetry_rid;		// round ID
	public static int telemetry_rs;		// random seed
	public static string telemetry_mu = string.Empty;	// master used
	public static bool telemetry_faw;		// first attempt to win
	public static int telemetry_sbc;		// starting ball count
	public static int telemetry_rbc;		// remaining ball count
	public static int telemetry_sf;		// shots fired
	public static int telemetry_scr;		// score
	public static int telemetry_st;		// stars
	public static int telemetry_lb;		// life balance
	public static int telemetry_cll;		// lives lost on the level
	public static string telemetry_eor = string.Empty;	// end of round: win, lose, quit
	public static int telemetry_pph;		// purple peg hits
	public static int telemetry_gph;		// green peg hits
	public static int telemetry_fbp;		// free balls from points
	public static int telemetry_fbb;		// free balls from the bucket
	public static int telemetry_cf;		// coin flips
	public static int telemetry_cfw;		// coin flips won
	public static int telemetry_ss;		// style shots
	public static int telemetry_ffc;		// fast forward clicks
	public static int telemetry_bls;		// balls lost in fire pits
	public static int telemetry_bbp;		// bonus bucket points
	public static int telemetry_sob;		// objective goal
	public static int telemetry_rob;		// objective remaining
	public static string telemetry_xyc = string.Empty;	// first shot coordinates
	public static bool telemetry_bbl;		// boss battle level
	public static int telemetry_bbsc;		// boss score
	public static string telemetry_bbcf = string.Empty;	// boss battle coin flip
	public static int telemetry_bbsri;		// boss shot refinement iterations
	public static float telemetry_bbsrq;	// boss shot refinement quality fraction

	// Purchases
	public static string telemetry_sku = string.Empty;
	public static string telemetry_skuty = string.Empty;
	public static int telemetry_iapcent;
	public static string telemetry_iaploc = string.Empty;

	// Social
	public static bool telemetry_fb;		// logged in to Facebook
	public static int telemetry_gf;		// friends with the game
	public static int telemetry_fbf;		// Facebook friends
	public static string telemetry_fbcr = string.Empty;	// Facebook connect reward
	public static string telemetry_rloc = string.Empty;	// request location
	public static string telemetry_revt = string.Empty;	// request event
	public static string telemetry_rsvt = string.Empty;	// request sub event
	public static string telemetry_rslt = string.Empty;	// request result
	public static string telemetry_rtyp = string.Empty;	// request type
	public static string telemetry_rqid = string.Empty;	// request ID
	public static string telemetry_rqrid = string.Empty;	// request recipient ID

	#endregion

	/// <summary>Takes the player fields from the save data.</summary>
	public static void SyncPersistedFields()
	{
		PersistedDataManager pdm = PersistedDataManager.instance;
		telemetry_mlp = pdm.GetMaxLevelPlayed();
		telemetry_csc = pdm.GetTotalStars();
		telemetry_fbs = pdm.GetHasSentFBRequest();
	}

	/// <summary>Clears the fields of the level played, before a level starts.</summary>
	public static void ResetGameplayFields()
	{
		telemetry_llp = 0;
		telemetry_ldn = string.Empty;
		telemetry_rid = 0;
		telemetry_rs = 0;
		telemetry_mu = string.Empty;
		telemetry_faw = false;
		telemetry_sbc = 0;
		telemetry_rbc = 0;
		telemetry_sf = 0;
		telemetry_scr = 0;
		telemetry_st = 0;
		telemetry_lb = 0;
		telemetry_cll = 0;
		telemetry_eor = string.Empty;
		telemetry_pph = 0;
		telemetry_gph = 0;
		telemetry_fbp = 0;
		telemetry_fbb = 0;
		telemetry_cf = 0;
		telemetry_cfw = 0;
		telemetry_ss = 0;
		telemetry_ffc = 0;
		telemetry_bls = 0;
		telemetry_bbp = 0;
		telemetry_sob = 0;
		telemetry_rob = 0;
		telemetry_xyc = string.Empty;
		telemetry_bbl = false;
		telemetry_bbsc = 0;
		telemetry_bbcf = string.Empty;
		telemetry_bbsri = 0;
		telemetry_bbsrq = 0f;
	}

	public static void SendCopernicusGamePlayData()
	{
		Hashtable payload = new Hashtable();
		payload["mig"] = telemetry_mig;
		payload["mlp"] = telemetry_mlp;
		payload["csc"] = telemetry_csc;
		payload["llp"] = telemetry_llp;
		payload["ldn"] = telemetry_ldn;
		payload["rid"] = telemetry_rid;
		payload["rs"] = telemetry_rs;
		payload["mu"] = telemetry_mu;
		payload["faw"] = telemetry_faw;
		payload["sbc"] = telemetry_sbc;
		payload["rbc"] = telemetry_rbc;
		payload["sf"] = telemetry_sf;
		payload["scr"] = telemetry_scr;
		payload["st"] = telemetry_st;
		payload["lb"] = telemetry_lb;
		payload["cll"] = telemetry_cll;
		payload["eor"] = telemetry_eor;
		payload["pph"] = telemetry_pph;
		payload["gph"] = telemetry_gph;
		payload["fbp"] = telemetry_fbp;
		payload["fbb"] = telemetry_fbb;
		payload["cf"] = telemetry_cf;
		payload["cfw"] = telemetry_cfw;
		payload["ss"] = telemetry_ss;
		payload["ffc"] = telemetry_ffc;
		payload["bls"] = telemetry_bls;
		payload["bbp"] = telemetry_bbp;
		payload["sob"] = telemetry_sob;
		payload["rob"] = telemetry_rob;
		payload["xyc"] = telemetry_xyc;
		payload["bbl"] = telemetry_bbl;
		payload["bbsc"] = telemetry_bbsc;
		payload["bbcf"] = telemetry_bbcf;
		payload["bbsri"] = telemetry_bbsri;
		payload["bbsrq"] = telemetry_bbsrq;
		Send(GamePlayDataType, payload);
	}

	public static void SendCopernicusECommData()
	{
		Hashtable payload = new Hashtable();
		payload["mlp"] = telemetry_mlp;
		payload["llp"] = telemetry_llp;
		payload["ldn"] = telemetry_ldn;
		payload["sku"] = telemetry_sku;
		payload["skuty"] = telemetry_skuty;
		payload["iapcent"] = telemetry_iapcent;
		payload["iaploc"] = telemetry_iaploc;
		Send(ECommDataType, payload);
	}

	public static void SendCopernicusSocialData()
	{
		Hashtable payload = new Hashtable();
		payload["mlp"] = telemetry_mlp;
		payload["fb"] = telemetry_fb;
		payload["fbs"] = telemetry_fbs;
		payload["gf"] = telemetry_gf;
		payload["fbf"] = telemetry_fbf;
		payload["fbcr"] = telemetry_fbcr;
		payload["rloc"] = telemetry_rloc;
		payload["revt"] = telemetry_revt;
		payload["rsvt"] = telemetry_rsvt;
		payload["rslt"] = telemetry_rslt;
		payload["rtyp"] = telemetry_rtyp;
		payload["rqid"] = telemetry_rqid;
		payload["rqrid"] = telemetry_rqrid;
		Send(SocialDataType, payload);
	}

	public static void SendErrorData(string category, string type, string data1, string data2, string data3, string data4)
	{
		Hashtable payload = new Hashtable();
		payload["category"] = category;
		payload["type"] = type;
		payload["data1"] = data1;
		payload["data2"] = data2;
		payload["data3"] = data3;
		payload["data4"] = data4;
		payload["mig"] = telemetry_mig;
		Send(ErrorDataType, payload);
	}

	public static void SendEADPCustomEvents(string eventID, string param1, string param2, string param3, string param4, string param5, string param6, bool important = false)
	{
		Send(EADPCustomEventType, CustomEventPayload(eventID, param1, param2, param3, param4, param5, param6, important));
	}

	public static void SendPELBERIXCustomEvents(string eventID, string param1, string param2, string param3 = "", string param4 = "", string param5 = "", string param6 = "", bool important = false)
	{
		Send(PELBERIXCustomEventType, CustomEventPayload(eventID, param1, param2, param3, param4, param5, param6, important));
	}

	private static Hashtable CustomEventPayload(string eventID, string param1, string param2, string param3, string param4, string param5, string param6, bool important)
	{
		Hashtable payload = new Hashtable();
		payload["eventID"] = eventID;
		payload["param1"] = param1;
		payload["param2"] = param2;
		payload["param3"] = param3;
		payload["param4"] = param4;
		payload["param5"] = param5;
		payload["param6"] = param6;
		payload["important"] = important;
		payload["ldn"] = telemetry_ldn;
		return payload;
	}

	private static void Send(string metricsType, Hashtable payload)
	{
		// The save data can report before the shared managers exist (it is created on first use).
		Copernicus copernicus = (SharedManagers.GetSelf() != null) ? SharedManagers.copernicus : null;
		if (copernicus == null)
		{
			PDebug.Log("<MetricsManager> No metrics service yet, dropped " + metricsType);
			return;
		}
		copernicus.SendMetric(metricsType, payload);
	}
}
