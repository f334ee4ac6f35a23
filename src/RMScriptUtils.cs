using System;
using System.Collections.Generic;

/// <summary>
/// The puzzle that PuzzleSetup builds, chosen by the variable PuzzleCategory.
/// </summary>
public enum EnumPuzzleCategory
{
	Trees = 1,
	Stone = 2
}

/// <summary>
/// One unit type of an attack: how many to deploy, and for DEPLOY2 how many the player may hold
/// before that deploy stops.
/// </summary>
public class UnitDataSet
{
	public string UnitType;
	public int UnitCount;
	public int MaintainCount;
}

public partial class RMScript : RandomMap
{
	private int _questId;
	private int _mainPlayerId;
	private int _coopPlayerId;
	private bool _bIsRepeat;
	private bool _bIsElite;
	private bool _bIsLegendary;
	private bool _isMapCoop;
	private string region;
	
	private int m_MaxPopAllowed;
	private int m_CurrentObjectIndex;
	private bool m_MaxTroopCountSet;
	
	/// <summary>
	/// Proto prefixes, indexed by the civ number that GetPlayerCiv returns.
	/// </summary>
	private static readonly string[] m_CivPrefixes = { "Gr_", "Eg_", "Ce_", "Pe_", "Ba_", "No_", "Ro_" };
	
	/// <summary>
	/// Buildings shared by all civs: the fortress, then the CAV01, CAV02, INF01, INF02, ARC01,
	/// ARC02 and SIE01 factories.
	/// </summary>
	private static readonly string[] m_CivBuildings = { "Bldg_Fortress", "Bldg_Stable", "Bldg_HorseBreeder", "Bldg_Barracks", "Bldg_Garrison", "Bldg_ArcheryRange", "Bldg_HuntingLodge", "Bldg_SiegeWorkshop" };
	
	/// <summary>
	/// The units of each class: cavalry, infantry, archers, siege, villagers and ships.
	/// </summary>
	private static readonly string[][] m_ClassUnits = {
		new string[] { "Cav_Scout", "Cav_Raider" },
		new string[] { "Inf_Spearman", "Inf_Axeman" },
		new string[] { "Arc_Archer", "Arc_Slinger" },
		new string[] { "Sie_Ram", "Sie_Catapult" },
		new string[] { "Civ_Villager" },
		new string[] { "Shp_Longship", "Shp_FireShip" } };
	
	private const string m_strDayLighting = "Lighting_Day";
	private const string m_strNightLighting = "Lighting_Night";
	
	/// <summary>
	/// Seconds that each set of the day and night cycle lasts.
	/// </summary>
	private const float m_fDayNightSeconds = 300f;
	
	/// <summary>
	/// Reads what Main needs before the scenario loads.
	/// </summary>
	private void UtilsGT_PreInit()
	{
		region = VariableGet("region", string.Empty);
	}
	
	/// <summary>
	/// Reads what Main needs after the scenario loads: the population cap of the deploy triggers.
	/// </summary>
	private void UtilsGT_Init()
	{
		m_MaxPopAllowed = VariableGet("MaxPopAllowed", 200);
	}
	
	private string Core_GetCivPrefix(int nCiv)
	{
		return m_CivPrefixes[nCiv];
	}
	
	/// <summary>
	/// The proto of building nIndex of m_CivBuildings for the player's civ.
	/// </summary>
	private string UtilsCH_GetCivBuilding(int nPlayer, int nIndex)
	{
		return Core_GetCivPrefix(GetPlayerCiv(nPlayer)) + m_CivBuildings[nIndex];
	}
	
	private string UtilsCH_GetFortress(int nPlayer) { return UtilsCH_GetCivBuilding(nPlayer, 0); }
	private string UtilsCH_GetCivFactory_CAV01(int nPlayer) { return UtilsCH_GetCivBuilding(nPlayer, 1); }
	private string UtilsCH_GetCivFactory_CAV02(int nPlayer) { return UtilsCH_GetCivBuilding(nPlayer, 2); }
	private string UtilsCH_GetCivFactory_INF01(int nPlayer) { return UtilsCH_GetCivBuilding(nPlayer, 3); }
	private string UtilsCH_GetCivFactory_INF02(int nPlayer) { return UtilsCH_GetCivBuilding(nPlayer, 4); }
	private string UtilsCH_GetCivFactory_ARC01(int nPlayer) { return UtilsCH_GetCivBuilding(nPlayer, 5); }
	private string UtilsCH_GetCivFactory_ARC02(int nPlayer) { return UtilsCH_GetCivBuilding(nPlayer, 6); }
	private string UtilsCH_GetCivFactory_SIE01(int nPlayer) { return UtilsCH_GetCivBuilding(nPlayer, 7); }
	
	/// <summary>
	/// The units of the player's civ in every class whose flag is false.
	/// </summary>
	private List<string> UtilsCH_GetDisallowedUnits(int nPlayer, bool bAllowCavalry, bool bAllowInfantry, bool bAllowArchers, bool bAllowSiege, bool bAllowVillagers, bool bAllowShips)
	{
		string strPrefix = Core_GetCivPrefix(GetPlayerCiv(nPlayer));
		bool[] bAllowed = { bAllowCavalry, bAllowInfantry, bAllowArchers, bAllowSiege, bAllowVillagers, bAllowShips };
		List<string> retList = new List<string>();
		
		for (int nClass = 0; nClass < bAllowed.Length; nClass++)
		{
			if (!bAllowed[nClass]) {
				foreach (string strUnit in m_ClassUnits[nClass]) {
					retList.Add(strPrefix + strUnit);
				}
			}
		}
		
		return retList;
	}
	
	/// <summary>
	/// One trigger that sets the day lighting, or the night lighting on a repeat.
	/// </summary>
	private void SetMapLighting(bool bIsRepeat)
	{
		CreateTrigger("SetMapLighting", true, true);
		TriggerEffect_SetLighting(bIsRepeat ? m_strNightLighting : m_strDayLighting);
	}
	
	/// <summary>
	/// Two triggers that switch between the day and night lighting in turn: each waits
	/// m_fDayNightSeconds, sets its lighting and fires the other. The first sets night on a repeat.
	/// </summary>
	private void SetDayNigthCycle(bool bIsRepeat)
	{
		int nFirstTrigger = CreateTrigger("DayNightCycle0", true);
		TriggerCondition_Timer(m_fDayNightSeconds);
		TriggerEffect_SetLighting(bIsRepeat ? m_strNightLighting : m_strDayLighting);
		
		int nSecondTrigger = CreateTrigger("DayNightCycle1", false);
		TriggerCondition_Timer(m_fDayNightSeconds);
		TriggerEffect_SetLighting(bIsRepeat ? m_strDayLighting : m_strNightLighting);
		TriggerEffect_FireEvent(nFirstTrigger);
		
		SwitchToTrigger(nFirstTrigger);
		TriggerEffect_FireEvent(nSecondTrigger);
	}
	
	/// <summary>
	/// Gives each AI player of nTeam its difficulty: 3 on legendary, 2 on elite, 1 on a repeat,
	/// else 0.
	/// </summary>
	private void SetupAiEnemy(bool bIsRepeat, bool bIsElite, bool bIsLegendary, int nTeam)
	{
		int nDifficulty = bIsLegendary ? 3 : bIsElite ? 2 : bIsRepeat ? 1 : 0;
		
		for (int i = 1; i < cNumberPlayers; i++)
		{
			if (GetPlayerTeam(i) == nTeam && !IsPlayerHuman(i)) 
			{
				CreateTrigger("SetupAiEnemy" + i, true, true);
				TriggerEffect_SetAIDifficulty(i, nDifficulty);
			}
		}
	}
	
	/// <summary>
	/// On legendary only, raises the hitpoints and taunt resistance of every AI player's Guardian
	/// and Clan Hero.
	/// </summary>
	private void ModifyGuardians(bool bIsLegendary)
	{
		if (!bIsLegendary) {
			return;
		}
		
		CreateTrigger("ModifyGuardians", true, true);
		for (int i = 1; i < cNumberPlayers; i++)
		{
			if (!IsPlayerHuman(i)) 
			{
				foreach (string strProto in new string[] { "Guardian", "ClanHero" }) {
					TriggerEffect_ModifyProtounit(i, strProto, ModifyProtoUnitFields.Hitpoints, 2000f);
					TriggerEffect_ModifyProtounit(i, strProto, ModifyProtoUnitFields.TauntResistance, 1f);
				}
			}
		}
	}
}
