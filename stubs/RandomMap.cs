// Stands in for the game's random-map engine, which can't be had here. It does plain work from its
// input, not the game's: variables, a small text scenario, placement in round areas, and triggers
// that are recorded, not run. The state is static, as the engine's static calls need it, and a new
// RandomMap starts it afresh.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

public enum TriggerMode { Simple, Detailed }

public enum GroupingRotationType { None, RotateToAntiVector }

public enum ModifyProtoUnitFields { Hitpoints, HandBonusVsAbstractArcher, HandBonusVsAbstractCavalry, HandBonusVsAbstractInfantry, TauntResistance }

/// <summary>
/// A condition or effect, or a trigger's own settings: a name and named parameters in given order.
/// </summary>
public class TriggerCommand
{
	public string Name;
	public Dictionary<string, object> Params = new Dictionary<string, object>();

	public override string ToString()
	{
		return Name + "(" + string.Join(", ", Params.Select(p => p.Key + "=" + p.Value)) + ")";
	}
}

public class Trigger : TriggerCommand
{
	public int ID;
	public List<TriggerCommand> Conditions = new List<TriggerCommand>();
	public List<TriggerCommand> Effects = new List<TriggerCommand>();
}

/// <summary>
/// A round area of the scenario; its centre and radius are in meters.
/// </summary>
public class Area
{
	public string Name;
	public float X;
	public float Z;
	public float Radius;
}

public class Class
{
	public string Name;

	public Class(string strName) { Name = strName; }
}

public class Constraint
{
	public string Name;
}

public class EdgeDistanceConstraint : Constraint
{
	public Area Area;
	public float Distance;

	public EdgeDistanceConstraint(string strName, Area area, float fDistance) { Name = strName; Area = area; Distance = fDistance; }
}

public class ClassDistanceConstraint : Constraint
{
	public Class Class;
	public float Distance;

	public ClassDistanceConstraint(string strName, Class cls, float fDistance) { Name = strName; Class = cls; Distance = fDistance; }
}

public class Vector<T>
{
	public T X;
	public T Y;

	public Vector(T x, T y) { X = x; Y = y; }
}

/// <summary>
/// Places its items at random points of an area, kept from the area's edge by the largest
/// EdgeDistanceConstraint on that area.
/// </summary>
public class ObjectDef
{
	public string Name;
	private List<string> m_Items = new List<string>();
	private List<Constraint> m_Constraints = new List<Constraint>();
	private List<int> m_PlacedUnits = new List<int>();

	public ObjectDef(string strName) { Name = strName; }

	public void AddItem(string strProto, int nCount, float fClusterDistance)
	{
		m_Items.AddRange(Enumerable.Repeat(strProto, nCount));
	}

	public void AddConstraint(Constraint constraint) { m_Constraints.Add(constraint); }

	public void PlaceInArea(int nPlayer, Area area, int nTimes)
	{
		float fEdge = m_Constraints.OfType<EdgeDistanceConstraint>().Where(c => c.Area == area).Select(c => c.Distance).DefaultIfEmpty(0f).Max();
		double fRadius = Math.Max(0f, area.Radius - fEdge);
		for (int n = 0; n < nTimes; n++)
		{
			foreach (string strProto in m_Items)
			{
				double fAngle = RandomMap.m_Random.NextDouble() * 2 * Math.PI;
				double fDistance = fRadius * Math.Sqrt(RandomMap.m_Random.NextDouble());
				m_PlacedUnits.Add(RandomMap.PlaceUnit(strProto, nPlayer, area.X + (float)(fDistance * Math.Cos(fAngle)), area.Z + (float)(fDistance * Math.Sin(fAngle))));
			}
		}
	}

	/// <summary>
	/// The first unit that this def placed for nPlayer, or -1.
	/// </summary>
	public int GetUnitPlacedOfPlayer(int nPlayer)
	{
		return m_PlacedUnits.Where(id => RandomMap.m_Units[id].Player == nPlayer).DefaultIfEmpty(-1).First();
	}
}

public class Grouping
{
	public string Name;
	public string GroupingName;
	public bool PlaceOffMapOK;
	public float MinDistance;
	public float MaxDistance;
	public GroupingRotationType RotationType;
	public bool RotateUnitOrientations;
	public int Player;
	public float FractionX;
	public float FractionZ;
	public int Count;

	public Grouping(string strName, string strGroupingName) { Name = strName; GroupingName = strGroupingName; }
	public void SetGroupingPlaceOffMapOK(bool bOK) { PlaceOffMapOK = bOK; }
	public void SetMinDistance(float fDistance) { MinDistance = fDistance; }
	public void SetMaxDistance(float fDistance) { MaxDistance = fDistance; }
	public void SetRotationType(GroupingRotationType type) { RotationType = type; }
	public void SetRotateUnitOrientations(bool bRotate) { RotateUnitOrientations = bRotate; }

	/// <summary>
	/// Records the grouping as placed at the given map fractions.
	/// </summary>
	public void PlaceAtLoc(int nPlayer, float fFractionX, float fFractionZ, int nCount)
	{
		Player = nPlayer;
		FractionX = fFractionX;
		FractionZ = fFractionZ;
		Count = nCount;
		RandomMap.m_Groupings.Add(this);
	}
}

public abstract class RandomMap
{
	public Dictionary<string, string> m_Variables = new Dictionary<string, string>();

	public static Random m_Random;
	public static float m_MapSize;
	public static List<(int Civ, int Team, bool Human)> m_Players;
	public static Dictionary<string, Area> m_Areas;
	public static Dictionary<string, string> m_Replacements;
	public static List<(string Proto, int Player, float X, float Z)> m_Units;
	public static List<Grouping> m_Groupings;
	public static List<Trigger> m_Triggers;
	public static List<string> m_Log;
	public static string m_StatusText;
	public static float m_StatusProgress;
	public static int m_ArmyCount;
	public static Dictionary<string, int> TechTreeId;
	private static Trigger m_CurrentTrigger;

	/// <summary>
	/// Starts the engine's state afresh; player 0 is the world's own.
	/// </summary>
	protected RandomMap()
	{
		m_Random = new Random();
		m_MapSize = 0f;
		m_Players = new List<(int Civ, int Team, bool Human)>() { (0, -1, false) };
		m_Areas = new Dictionary<string, Area>();
		m_Replacements = new Dictionary<string, string>();
		m_Units = new List<(string Proto, int Player, float X, float Z)>();
		m_Groupings = new List<Grouping>();
		m_Triggers = new List<Trigger>();
		m_Log = new List<string>();
		m_StatusText = null;
		m_ArmyCount = 0;
		TechTreeId = new Dictionary<string, int>();
		m_CurrentTrigger = null;
	}

	public abstract void Main();

	/// <summary>
	/// The host's variable of that name converted to T, else the default.
	/// </summary>
	public T VariableGet<T>(string strName, T defaultValue)
	{
		string strValue;
		return m_Variables.TryGetValue(strName, out strValue) ? (T)Convert.ChangeType(strValue, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
	}

	/// <summary>
	/// Reads a scenario of lines "size METERS", "player CIV TEAM human|ai" (players 1 and up, in
	/// order), "area NAME X Z RADIUS", "unit PROTO PLAYER X Z" and "tech NAME ID"; # starts a
	/// comment. Each unit is placed as its registered replacement, if any.
	/// </summary>
	public void InitializeFromScenario(string strFile)
	{
		foreach (string strLine in File.ReadAllLines(strFile))
		{
			string[] strParts = strLine.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			float[] fValues = strParts.Skip(1).Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f).ToArray();
			switch (strParts.FirstOrDefault())
			{
				case null: break;
				case "size": m_MapSize = fValues[0]; break;
				case "player": m_Players.Add(((int)fValues[0], (int)fValues[1], strParts[3] == "human")); break;
				case "area": m_Areas[strParts[1]] = new Area { Name = strParts[1], X = fValues[1], Z = fValues[2], Radius = fValues[3] }; break;
				case "unit":
					string strReplacement;
					PlaceUnit(m_Replacements.TryGetValue(strParts[1], out strReplacement) ? strReplacement : strParts[1], (int)fValues[1], fValues[2], fValues[3]);
					break;
				case "tech": TechTreeId[strParts[1]] = (int)fValues[1]; break;
				default: throw new InvalidDataException("Unknown scenario line: " + strLine);
			}
		}
	}

	public static int PlaceUnit(string strProto, int nPlayer, float fX, float fZ)
	{
		m_Units.Add((strProto, nPlayer, fX, fZ));
		return m_Units.Count - 1;
	}

	public void AddObjectReplacement(string strProto, string strReplacement) { m_Replacements[strProto] = strReplacement; }
	public int cNumberPlayers { get { return m_Players.Count; } }
	public int GetPlayerTeam(int nPlayer) { return m_Players[nPlayer].Team; }
	public bool IsPlayerHuman(int nPlayer) { return m_Players[nPlayer].Human; }
	public int GetPlayerCiv(int nPlayer) { return m_Players[nPlayer].Civ; }
	public int RandInt(int nMin, int nMax) { return m_Random.Next(nMin, nMax + 1); }
	public float XMetersToFraction(float fMeters) { return fMeters / m_MapSize; }
	public float ZMetersToFraction(float fMeters) { return fMeters / m_MapSize; }

	public static Area FindArea(string strName)
	{
		Area area;
		return m_Areas.TryGetValue(strName, out area) ? area : null;
	}

	public static void GetUnitPosition(int nUnitID, out float fX, out float fZ)
	{
		fX = m_Units[nUnitID].X;
		fZ = m_Units[nUnitID].Z;
	}

	public static string GetTriggerLocationString(float fX, float fZ)
	{
		return string.Format(CultureInfo.InvariantCulture, "{0},0,{1}", fX, fZ);
	}

	public static int CreateArmy(int nPlayer, string strName) { return ++m_ArmyCount; }

	public void SetStatusText(string strText, float fProgress) { m_StatusText = strText; m_StatusProgress = fProgress; }
	public void Info(string strText) { m_Log.Add("Info: " + strText); }
	public void Error(string strText) { m_Log.Add("Error: " + strText); }
	public void GetTerrain(string strTerrain) { m_Log.Add("Terrain: " + strTerrain); }
	public void SetSkipBeautify(bool bSkip) { m_Log.Add("SkipBeautify: " + bSkip); }
	public void PlaceExternalObjects(Class cls, float fDistance) { m_Log.Add("PlaceExternalObjects: " + cls.Name + ", " + fDistance); }

	private static TriggerCommand NewCommand(TriggerCommand command, string strName, object[] args)
	{
		command.Name = strName;
		for (int i = 0; i < args.Length; i += 2)
		{
			command.Params[(string)args[i]] = args[i + 1];
		}
		return command;
	}

	private static void AddCondition(string strName, params object[] args) { m_CurrentTrigger.Conditions.Add(NewCommand(new TriggerCommand(), strName, args)); }
	private static void AddEffect(string strName, params object[] args) { m_CurrentTrigger.Effects.Add(NewCommand(new TriggerCommand(), strName, args)); }

	/// <summary>
	/// Adds a trigger, makes it the current one and returns its id.
	/// </summary>
	public int CreateTrigger(string strName, bool bActive, bool bRunOnce = false, bool bHighPriority = false, int nMode = 0, bool bMinimized = false, bool bHidden = false)
	{
		m_CurrentTrigger = (Trigger)NewCommand(new Trigger() { ID = m_Triggers.Count }, strName, new object[] { "Active", bActive, "RunOnce", bRunOnce, "HighPriority", bHighPriority, "Mode", (TriggerMode)nMode, "Minimized", bMinimized, "Hidden", bHidden });
		m_Triggers.Add(m_CurrentTrigger);
		return m_CurrentTrigger.ID;
	}

	public void SwitchToTrigger(int nTriggerID) { m_CurrentTrigger = m_Triggers[nTriggerID]; }
	public void SetTriggerEffectParamInt(string strParam, int nValue) { m_CurrentTrigger.Effects[m_CurrentTrigger.Effects.Count - 1].Params[strParam] = nValue; }
	public void SetTriggerPriority(int nPriority) { m_CurrentTrigger.Params["Priority"] = nPriority; }
	public void SetTriggerRunImmediately(bool bRunImmediately) { m_CurrentTrigger.Params["RunImmediately"] = bRunImmediately; }

	public void TriggerCondition_Timer(float fSeconds) { AddCondition("Timer", "Seconds", fSeconds); }
	public void TriggerCondition_QuestVarCheck(string strVar, string strOp, int nValue) { AddCondition("QuestVarCheck", "QuestVar", strVar, "Op", strOp, "Value", nValue); }
	public void TriggerCondition_ArmyOwned(int nPlayer, int nArmyID, int nOwner) { AddCondition("ArmyOwned", "PlayerID", nPlayer, "ArmyID", nArmyID, "Owner", nOwner); }
	public void TriggerCondition_PlayerPopulation(int nPlayer, string strOp, int nValue) { AddCondition("PlayerPopulation", "PlayerID", nPlayer, "Op", strOp, "Value", nValue); }
	public void TriggerCondition_PlayerUnitCount(int nPlayer, string strProto, string strOp, int nCount) { AddCondition("PlayerUnitCount", "PlayerID", nPlayer, "Proto", strProto, "Op", strOp, "Count", nCount); }
	public void TriggerCondition_ArmyDistanceToPoint(int nPlayer, int nArmyID, string strLoc, string strOp, float fDistance) { AddCondition("ArmyDistanceToPoint", "PlayerID", nPlayer, "ArmyID", nArmyID, "Location", strLoc, "Op", strOp, "Distance", fDistance); }
	public void TriggerCondition_UnitsInAreaOfPosition(string strLoc, int nPlayer, string strType, float fDistance, string strOp, int nCount) { AddCondition("UnitsInAreaOfPosition", "Location", strLoc, "PlayerID", nPlayer, "Type", strType, "Distance", fDistance, "Op", strOp, "Count", nCount); }

	public void TriggerEffect_ArmyMove(int nPlayer, int nArmyID, string strLoc, string strAttackMove, int nEventID = -1) { AddEffect("ArmyMove", "PlayerID", nPlayer, "ArmyID", nArmyID, "Location", strLoc, "AttackMove", strAttackMove, "EventID", nEventID); }
	public void TriggerEffect_FireEvent(int nEventID) { AddEffect("FireEvent", "EventID", nEventID); }
	public void TriggerEffect_ArmyDeploy(int nPlayer, int nArmyID, string strProto, string strLoc, int nCount, string strClearArmy) { AddEffect("ArmyDeploy", "PlayerID", nPlayer, "ArmyID", nArmyID, "Proto", strProto, "Location", strLoc, "Count", nCount, "ClearArmy", strClearArmy); }
	public void TriggerEffect_QuestVarModify(string strVar, string strOp, int nValue) { AddEffect("QuestVarModify", "QuestVar", strVar, "Op", strOp, "Value", nValue); }
	public void TriggerEffect_QuestVarSet(string strVar, int nValue) { AddEffect("QuestVarSet", "QuestVar", strVar, "Value", nValue); }
	public void TriggerEffect_ForbidAndDisableUnit(int nPlayer, string strProto) { AddEffect("ForbidAndDisableUnit", "PlayerID", nPlayer, "Proto", strProto); }
	public void TriggerEffect_UnforbidAndEnableUnit(int nPlayer, string strProto) { AddEffect("UnforbidAndEnableUnit", "PlayerID", nPlayer, "Proto", strProto); }
	public void TriggerEffect_SetTechStatus(int nPlayer, int nTechID, int nStatus) { AddEffect("SetTechStatus", "PlayerID", nPlayer, "TechID", nTechID, "Status", nStatus); }
	public void TriggerEffect_ModifyProtounit(int nPlayer, string strProto, ModifyProtoUnitFields field, float fValue) { AddEffect("ModifyProtounit", "PlayerID", nPlayer, "Proto", strProto, "Field", field, "Value", fValue); }
	public void TriggerEffect_ShowProtip(string strProtip) { AddEffect("ShowProtip", "Protip", strProtip); }
	public void TriggerEffect_QuestObjectiveComplete(int nQuestID, string strObjective) { AddEffect("QuestObjectiveComplete", "QuestID", nQuestID, "Objective", strObjective); }
	public void TriggerEffect_SetLighting(string strLightSet) { AddEffect("SetLighting", "LightSet", strLightSet); }
	public void TriggerEffect_SetAIDifficulty(int nPlayer, int nDifficulty) { AddEffect("SetAIDifficulty", "PlayerID", nPlayer, "Difficulty", nDifficulty); }
}
