/*
 * Each test builds the script through Host.CreateScript, runs Main on the sample scenario and then
 * reads the static lists that RandomMap filled, mostly the recorded triggers with their conditions
 * and effects, matched by name or by the ToString form "Name(Key=Value, ...)". Because a new
 * RandomMap resets that static state, each test sees only the triggers, units and groupings of its
 * own last run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

/// <summary>
/// Runs RMScript as the stand-in's host does and reads what the stand-in recorded. The stand-in's
/// state is static, so these tests stay in one class and run one at a time.
/// </summary>
public class RMScriptTests
{
	/// <summary>
	/// Runs Main on the sample scenario for quest 7 with the trees puzzle, the given NAME=VALUE
	/// variables set over those.
	/// </summary>
	private static RMScript Run(params string[] args)
	{
		// CreateScript stores the variables in order, so an argument given here replaces a default
		// of the same name; for example, Run("PuzzleCategory=2") ends with PuzzleCategory set to
		// "2".
		RMScript script = Host.CreateScript(new[] { "QuestID=7", "scenarioFile=sample.scn", "PuzzleCategory=1" }.Concat(args).ToArray());
		script.Main();
		return script;
	}

	private static List<string> TriggerNames(string strPrefix)
	{
		// This is a prefix match, so "SpawnFromTree" also counts "SpawnFromTreeCoop" names. The
		// list keeps trigger creation order, which the expected strings below depend on.
		return RandomMap.m_Triggers.Select(t => t.Name).Where(s => s.StartsWith(strPrefix)).ToList();
	}

	private static Trigger FindTrigger(string strName)
	{
		// Single fails the test when the name is missing or appears more than once, so each lookup
		// also asserts that exactly one trigger has that name.
		return RandomMap.m_Triggers.Single(t => t.Name == strName);
	}

	private static List<string> EffectsOf(string strTrigger)
	{
		return FindTrigger(strTrigger).Effects.Select(e => e.ToString()).ToList();
	}

	private static void AssertInArea(string strLoc, string strAreaName, float fEdge)
	{
		// GetTriggerLocationString writes "X,0,Z" in the invariant culture. The parse must use the
		// same culture, and the middle value must be 0.
		float[] fCoords = strLoc.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
		Area area = RandomMap.FindArea(strAreaName);
		Assert.Equal(0f, fCoords[1]);
		// The allowed distance is radius minus edge, plus 0.01 for float rounding in the text
		// form; for example, a radius of 40 with an edge of 15 allows up to 25.01 meters from the
		// centre.
		Assert.InRange(Math.Sqrt(Math.Pow(fCoords[0] - area.X, 2) + Math.Pow(fCoords[2] - area.Z, 2)), 0, area.Radius - fEdge + 0.01);
	}

	[Fact]
	public void TreesSpawnSpearmenInEachAreaAndForbidTheCivsBuildings()
	{
		Run();
		string[] strAreaNames = { "Quest_Area_A", "Quest_Area_B", "Quest_Area_C", "Quest_Area_D", "Quest_Area_E", "Player2" };
		for (int index = 0; index < strAreaNames.Length; index++)
		{
			TriggerCommand deploy = FindTrigger("SpawnFromTree" + index).Effects.Single();
			// The order of the three expected values is the order of the keys read: player, proto,
			// count.
			Assert.Equal(new object[] { 5, "No_Inf_Spearman", 2 }, new[] { deploy.Params["PlayerID"], deploy.Params["Proto"], deploy.Params["Count"] });
			AssertInArea((string)deploy.Params["Location"], strAreaNames[index], 0f);
		}

		List<string> effects = EffectsOf("EnableStablesAndSetAge");
		// Player 1's civ is 5 in the sample scenario, which gives the "No_" prefix of
		// m_CivPrefixes; for example, "No_" + "Bldg_Fortress". Villagers must stay allowed.
		foreach (string strProto in new[] { "No_Bldg_Fortress", "No_Bldg_Stable", "No_Bldg_Barracks", "No_Bldg_SiegeWorkshop", "No_Bldg_Market", "No_Inf_Spearman", "No_Cav_Raider", "No_Shp_Longship" })
		{
			Assert.Contains("ForbidAndDisableUnit(PlayerID=1, Proto=" + strProto + ")", effects);
		}
		Assert.DoesNotContain("ForbidAndDisableUnit(PlayerID=1, Proto=No_Civ_Villager)", effects);
	}

	[Fact]
	public void StoneCompletesMineStoneForTheQuest()
	{
		Run("PuzzleCategory=2");
		Trigger trigger = FindTrigger("StoneObjective");
		// ToString joins each key and value with "=", so the operator "==" prints as "Op===".
		Assert.Equal("QuestVarCheck(QuestVar=StoneComplete, Op===, Value=1)", trigger.Conditions.Single().ToString());
		Assert.Equal("QuestObjectiveComplete(QuestID=7, Objective=MineStone)", trigger.Effects.Single().ToString());
		Assert.Empty(TriggerNames("SpawnFromTree"));
	}

	[Theory]
	[InlineData(2, true)]
	[InlineData(3, false)]
	public void CoopNeedsAHumanCoopPlayer(int nCoopPlayer, bool bCoop)
	{
		Run("CoopPlayerID=" + nCoopPlayer);
		// Coop player 2 expects six coop spawn triggers and player 3 expects none, and each effect
		// below flips with bCoop. The quest variable solo is set only when there is no coop.
		Assert.Equal(bCoop ? 6 : 0, TriggerNames("SpawnFromTreeCoop").Count);
		List<string> effects = EffectsOf("EnableStablesAndSetAge");
		Assert.Equal(bCoop, effects.Contains("UnforbidAndEnableUnit(PlayerID=" + nCoopPlayer + ", Proto=SPC_WU_Blg_WolfStable)"));
		Assert.Equal(bCoop, effects.Contains("ForbidAndDisableUnit(PlayerID=" + nCoopPlayer + ", Proto=Ce_Bldg_Fortress)"));
		Assert.Equal(bCoop, effects.Contains("SetTechStatus(PlayerID=" + nCoopPlayer + ", TechID=148, Status=0)"));
		Assert.Equal(!bCoop, EffectsOf("GameDifficultySEL").Contains("QuestVarSet(QuestVar=solo, Value=1)"));
	}

	[Theory]
	[InlineData("2,3", "3,5,4")]
	[InlineData("", "3,5")]
	[InlineData("x", "3,5")]
	[InlineData("3,x", "4,3,5")]
	public void EnemyTeamIdSetsUpTheAiPlayersOfItsTeams(string strTeams, string strPlayers)
	{
		Run("EnemyTeamID=" + strTeams);
		// "SetupAiEnemy" is 12 characters long and "EnableNewShipForAi" is 18, so each Substring
		// leaves just the player number. The expected orders therefore also fix the order in which
		// players are set up.
		Assert.Equal(strPlayers, string.Join(",", TriggerNames("SetupAiEnemy").Select(s => s.Substring(12))));
		Assert.Equal(strPlayers, string.Join(",", TriggerNames("EnableNewShipForAi").Select(s => s.Substring(18))));
	}

	[Theory]
	[InlineData("", 0, "solo")]
	[InlineData("IsREPEAT=true", 1, "solo,repeat")]
	[InlineData("IsREPEAT=true bIsELITE=true", 2, "solo,repeat,elite")]
	[InlineData("IsREPEAT=true bIsELITE=true IsLEGENDARY=true", 3, "solo,repeat,elite,legendary")]
	public void DifficultySetsQuestVarsAiAndGuardians(string strFlags, int nDifficulty, string strQuestVars)
	{
		Run(strFlags.Split(' ', StringSplitOptions.RemoveEmptyEntries));
		Assert.Equal(strQuestVars, string.Join(",", FindTrigger("GameDifficultySEL").Effects.Select(e => e.Params["QuestVar"])));
		// SetupAiEnemy chooses 3 for legendary, then 2 for elite, then 1 for repeat, else 0.
		// ModifyGuardians creates its trigger only on legendary.
		Assert.Contains("SetAIDifficulty(PlayerID=3, Difficulty=" + nDifficulty + ")", EffectsOf("SetupAiEnemy3"));
		Assert.Equal(nDifficulty == 3 ? 1 : 0, TriggerNames("ModifyGuardians").Count);
	}

	[Theory]
	[InlineData("", "SetMapLighting:Lighting_Day")]
	[InlineData("IsREPEAT=true", "SetMapLighting:Lighting_Night")]
	[InlineData("UseDayNigthCycle=true", "DayNightCycle0:Lighting_Day,DayNightCycle1:Lighting_Night")]
	[InlineData("UseDayNigthCycle=true IsREPEAT=true", "DayNightCycle0:Lighting_Night,DayNightCycle1:Lighting_Day")]
	public void LightingIsTheCycleOrTheMapLighting(string strFlags, string strLighting)
	{
		Run(strFlags.Split(' ', StringSplitOptions.RemoveEmptyEntries));
		Assert.Equal(strLighting, string.Join(",", RandomMap.m_Triggers.SelectMany(t => t.Effects.Where(e => e.Name == "SetLighting").Select(e => t.Name + ":" + e.Params["LightSet"]))));
	}

	[Fact]
	public void BadVariablesAreRefused()
	{
		RMScript script = Host.CreateScript(new[] { "scenarioFile=sample.scn", "PuzzleCategory=1" });
		script.Main();
		// CreateScript is called directly here because Run always adds QuestID=7. A missing
		// QuestID must stop Main before any trigger is created.
		Assert.Equal("QuestID is invalid!", RandomMap.m_StatusText);
		Assert.Empty(RandomMap.m_Triggers);

		// "scenarioFile=" replaces the default with an empty string.
		Run("scenarioFile=");
		Assert.Equal("Failed to load. Invalid scenarioFile.", RandomMap.m_StatusText);

		Assert.Equal("Invalid PuzzleCategory", Assert.Throws<Exception>(() => Run("PuzzleCategory=0")).Message);
	}

	[Fact]
	public void ScenarioWarDogIsPlacedAsVanheimDog()
	{
		Run();
		// InitializeFromScenario places a unit as its replacement only when the replacement was
		// registered before that unit line was read.
		Assert.Contains(RandomMap.m_Units, u => u.Proto == "VanheimDog" && u.Player == 1);
		Assert.DoesNotContain(RandomMap.m_Units, u => u.Proto == "No_Cav_WarDog");
	}

	[Fact]
	public void ConvertAreaToTriggerStringKeepsFromTheEdge()
	{
		RMScript script = Run();
		// Placement is random, so the check repeats to cover several points. An unknown area
		// yields "0,0,0".
		for (int n = 0; n < 10; n++)
		{
			AssertInArea(script.UtilsAH_ConvertAreaToTriggerString("Quest_Area_B", 15f), "Quest_Area_B", 15f);
		}
		Assert.Equal("0,0,0", script.UtilsAH_ConvertAreaToTriggerString("NoSuchArea"));
	}

	[Fact]
	public void AddGroupingPlacesAtMapFractions()
	{
		RMScript script = Run();
		script.UtilsAH_AddGrouping(3, "CampGrouping", 100f, 300f, "Camp", 2, true);
		script.UtilsAH_AddGrouping(3, "", 100f, 300f, "Camp", 3, true);
		Grouping group = Assert.Single(RandomMap.m_Groupings);
		// The map size works out from these numbers: 100/0.25 = 400 and 300/0.75 = 400. The second
		// call, with an empty grouping name, must add no grouping, and the name is built from
		// "Camp" and index 2.
		Assert.Equal(("Camp2_GROUPING_", 3, 0.25f, 0.75f, GroupingRotationType.RotateToAntiVector), (group.Name, group.Player, group.FractionX, group.FractionZ, group.RotationType));
	}

	[Fact]
	public void MaxDeployedTroopCountIsSetOnce()
	{
		RMScript script = Run();
		script.UtilsAH_SetMaxDeployedTroopCount(20);
		// The second call must neither create a second trigger, which would make FindTrigger fail,
		// nor change the recorded value of 20.
		script.UtilsAH_SetMaxDeployedTroopCount(30);
		Trigger trigger = FindTrigger("ATTACK_TROOPS_TOTAL");
		Assert.Equal("QuestVarCheck(QuestVar=ATTACK_TROOPS_TOTAL, Op=>=, Value=20)", trigger.Conditions.Single().ToString());
		Assert.Equal("QuestVarSet(QuestVar=ATTACK_COMPLETE, Value=1)", trigger.Effects.Single().ToString());
	}
}
