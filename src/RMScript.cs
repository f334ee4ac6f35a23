/*
 * Builds a quest map and the scripted triggers that drive its enemies and puzzle. Main reads the
 * quest variables, loads the scenario, then sets up lighting, AI teams, unit limits and one of two
 * puzzle modes. The UtilsAH helpers build linked triggers for enemy waves: a deploy trigger spawns
 * units, a movement chain walks the army between locations, and an optional drop-off pair unloads
 * a second army. These triggers share the quest variables ATTACK_TROOPS_TOTAL and ATTACK_COMPLETE,
 * which stop deploys once a troop cap is reached. Most calls add conditions or effects to
 * whichever trigger was last created or switched to, so the order of calls decides which trigger
 * receives them.
 */
using System;
using System.Collections.Generic;

public partial class RMScript : RandomMap 
{	
	/// <summary>
	/// Chains one trigger per target location: the deploy trigger fires the first move, and each
	/// move trigger's ArmyMove fires the next through its EventID. With bPatrol the last links back to the
	/// first; otherwise a timed check sends the army home and restarts at the first move. Returns
	/// the last trigger in the chain, or the check trigger when bDropOff is set.
	/// </summary>
	private int UtilsAH_AddTrigger_MOVEMENT(int nArmyID, int nPlayer, List<string> TargetLocList, bool bPatrol, int triggerToDeployTroops, int TrackingIndex, string strSpawnLoc, bool bDropOff)
	{
		// TargetLocList needs at least one location; with an empty list the loop never runs, so
		// nInitialTrigger and nPreviousTrigger are still -1 when the code below uses them.
		int nTotalLocCount = TargetLocList.Count;
		int nIndex = RandInt(0, nTotalLocCount-1);
		int nInitialTrigger = -1;
		int nPreviousTrigger = -1;
		int retVal = -1;
		
		for (int index = 0; index < nTotalLocCount; index++) 
		{
			string sTargetLoc = TargetLocList[index];
			
			// Move triggers are created with false, unlike the deploy trigger, and are reached
			// only through FireEvent or EventID links. Names differ only by TrackingIndex and
			// position, so each army needs its own TrackingIndex.
			int subTrigger = CreateTrigger("UtilsAH_A" + TrackingIndex + "_MOVE_" + index, false);
			TriggerEffect_ArmyMove(nPlayer, nArmyID, sTargetLoc, "true");
			TriggerCondition_ArmyOwned(nPlayer, nArmyID, nPlayer);
			
			// Only the first move is hooked to the deploy trigger with a new FireEvent effect.
			// Later moves overwrite the EventID on the previous trigger, which relies on that
			// trigger's last effect being its ArmyMove.
			if (index == 0) {
				SwitchToTrigger(triggerToDeployTroops);
				TriggerEffect_FireEvent(subTrigger);
				nInitialTrigger = subTrigger;
			} else {
				SwitchToTrigger(nPreviousTrigger);
				SetTriggerEffectParamInt("EventID", subTrigger);
			}

			nPreviousTrigger = subTrigger;
		}
		
		// Patrol closes the loop: with locations A, B, C the chain runs deploy → A → B → C → A for
		// as long as the ArmyOwned condition holds.
		if (bPatrol) {
			SwitchToTrigger(nPreviousTrigger);
			SetTriggerEffectParamInt("EventID", nInitialTrigger);
			retVal = nPreviousTrigger;
		}
		else
		{
			// Created right after the loop, so the if block and the conditions and effect below
			// all attach to this check trigger until SwitchToTrigger is called.
			int triggerCheck = CreateTrigger("UtilsAH_A" + TrackingIndex + "_MOVE_LOOP", false);
			
			// The check waits 19 seconds after it is fired before sending the army home, unless
			// bDropOff shortens the wait.
			float triggerTimer = 19f;
			
			// If dropping off, we need to trigger the check-defeated trigger immediately. 
			// Otherwise, the drop off will never happen due to how the QVC is evaluated - after trigger completion when the trigger manager evals the triggers.
			if (bDropOff) {
				triggerTimer = 2f;
				SetTriggerPriority(4); // 4 is above normal priority
				SetTriggerRunImmediately(true);
				retVal = triggerCheck;
			}
			else {
				retVal = nPreviousTrigger;
			}
			
			TriggerCondition_Timer(triggerTimer);
			// Once the troop cap has set ATTACK_COMPLETE to 1, the check stops passing and the
			// army no longer returns and restarts the route.
			TriggerCondition_QuestVarCheck("ATTACK_COMPLETE", "==", 0);
			TriggerCondition_ArmyOwned(nPlayer, nArmyID, nPlayer);
			// The last argument makes the move home fire nInitialTrigger, so with A, B, C the
			// route becomes A → B → C → check → spawn → A.
			TriggerEffect_ArmyMove(nPlayer, nArmyID, strSpawnLoc, "true", nInitialTrigger);
			
			// This must come after the check trigger is fully built, because SwitchToTrigger makes
			// the last move trigger current again so its ArmyMove can point at the check.
			SwitchToTrigger(nPreviousTrigger);
			SetTriggerEffectParamInt("EventID", triggerCheck);
		}

		return retVal;
	}
	

	/// <summary>
	/// Creates one deploy trigger that spawns every unit set with a positive UnitCount at
	/// strSpawnLoc and adds those counts to ATTACK_TROOPS_TOTAL. Sets with zero or negative counts
	/// are skipped. Deploys run only while the player is under m_MaxPopAllowed and ATTACK_COMPLETE
	/// is still 0.
	/// </summary>
	private int UtilsAH_AddTrigger_DEPLOY(int nArmyID, int nPlayer, List<UnitDataSet> UnitData, string strSpawnLoc, int TrackingIndex)
	{
		int retTriggerID = CreateTrigger("UtilsAH_A" + TrackingIndex + "_DEPLOY", true);
			
		foreach(UnitDataSet dataSet in UnitData) 
		{
			if (dataSet.UnitCount > 0) {
				TriggerEffect_ArmyDeploy(nPlayer, nArmyID, dataSet.UnitType, strSpawnLoc, dataSet.UnitCount, "false");
				// Each firing adds again: two sets of 4 and 6 add 10 per firing, so a cap of 25 is
				// reached on the third firing.
				TriggerEffect_QuestVarModify("ATTACK_TROOPS_TOTAL", "+", dataSet.UnitCount);
			}
		}
		
		TriggerCondition_PlayerPopulation(nPlayer, "<",m_MaxPopAllowed);
		TriggerCondition_QuestVarCheck("ATTACK_COMPLETE", "==", 0);
		
		return retTriggerID;
	}
	
	/// <summary>
	/// Single-set form of the deploy trigger. It has no UnitCount check, and its ArmyDeploy passes
	/// "true" where the list form passes "false".
	/// </summary>
	private int UtilsAH_AddTrigger_DEPLOY(int nArmyID, int nPlayer, UnitDataSet UnitData, string strSpawnLoc, int TrackingIndex)
	{
		int retTriggerID = CreateTrigger("UtilsAH_A" + TrackingIndex + "_DEPLOY", true);
			
		TriggerEffect_ArmyDeploy(nPlayer, nArmyID, UnitData.UnitType, strSpawnLoc, UnitData.UnitCount, "true");
		TriggerEffect_QuestVarModify("ATTACK_TROOPS_TOTAL", "+", UnitData.UnitCount);
		
		TriggerCondition_PlayerPopulation(nPlayer, "<",m_MaxPopAllowed);
		TriggerCondition_QuestVarCheck("ATTACK_COMPLETE", "==", 0);
		
		return retTriggerID;
	}
	
	/// <summary>
	/// Works like the list form of UtilsAH_AddTrigger_DEPLOY, but also adds a unit-count condition
	/// for each set with a positive MaintainCount.
	/// </summary>
	private int UtilsAH_AddTrigger_DEPLOY2(int nArmyID, int nPlayer, List<UnitDataSet> UnitData, string strSpawnLoc, int TrackingIndex)
	{
		int retTriggerID = CreateTrigger("UtilsAH_A" + TrackingIndex + "_DEPLOY", true);
			
		foreach(UnitDataSet dataSet in UnitData) 
		{
			if (dataSet.UnitCount > 0) {
				TriggerEffect_ArmyDeploy(nPlayer, nArmyID, dataSet.UnitType, strSpawnLoc, dataSet.UnitCount, "false");
				TriggerEffect_QuestVarModify("ATTACK_TROOPS_TOTAL", "+", dataSet.UnitCount);
				
				// Example: a set with MaintainCount 5 adds the condition that the player owns at
				// most 5 units of that type. A MaintainCount of 0 adds no such condition.
				if (dataSet.MaintainCount > 0) {
					TriggerCondition_PlayerUnitCount(nPlayer, dataSet.UnitType,"<=", dataSet.MaintainCount);
				}
			}
		}
		
		TriggerCondition_PlayerPopulation(nPlayer, "<",m_MaxPopAllowed);
		TriggerCondition_QuestVarCheck("ATTACK_COMPLETE", "==", 0);
		
		return retTriggerID;
	}
	
	/// <summary>
	/// Single-set form of UtilsAH_AddTrigger_DEPLOY2, with the same "true" deploy flag as the
	/// single-set UtilsAH_AddTrigger_DEPLOY.
	/// </summary>
	private int UtilsAH_AddTrigger_DEPLOY2(int nArmyID, int nPlayer, UnitDataSet UnitData, string strSpawnLoc, int TrackingIndex)
	{
		int retTriggerID = CreateTrigger("UtilsAH_A" + TrackingIndex + "_DEPLOY", true);
			
		TriggerEffect_ArmyDeploy(nPlayer, nArmyID, UnitData.UnitType, strSpawnLoc, UnitData.UnitCount, "true");
		TriggerEffect_QuestVarModify("ATTACK_TROOPS_TOTAL", "+", UnitData.UnitCount);
		
		if (UnitData.MaintainCount > 0) {
			TriggerCondition_PlayerUnitCount(nPlayer, UnitData.UnitType, "<=", UnitData.MaintainCount);
		}
		
		TriggerCondition_PlayerPopulation(nPlayer, "<",m_MaxPopAllowed);
		TriggerCondition_QuestVarCheck("ATTACK_COMPLETE", "==", 0);
		
		return retTriggerID;
	}
	

	/// <summary>
	/// Builds two triggers. The drop-off trigger deploys the unit sets at strDropLoc and then fires
	/// the attack trigger, which moves the dropped army to strAttackLoc. The deploy trigger is then
	/// given an effect that fires the drop-off trigger.
	/// </summary>
	private void UtilsAH_AddTrigger_DROPOFF(int nTransportArmyID, int nDropArmyID, int nPlayer, List<UnitDataSet> UnitData, string strDropLoc, string strAttackLoc, int triggerToDeployTroops, int TrackingIndex)
	{
		int attackTrigger = CreateTrigger("UtilsAH_A" + TrackingIndex + "_DROPOFF_ATTACK", false);
		// This ArmyMove must be added before the drop-off trigger is created, while the attack
		// trigger is still the current trigger.
		TriggerEffect_ArmyMove(nPlayer, nDropArmyID, strAttackLoc, "true");
		
		int dropoffTrigger = CreateTrigger("UtilsAH_A" + TrackingIndex + "_DROPOFF", false);
		
		foreach(UnitDataSet dataSet in UnitData) 
		{
			if (dataSet.UnitCount > 0) {
				TriggerEffect_ArmyDeploy(nPlayer, nDropArmyID, dataSet.UnitType, strDropLoc, dataSet.UnitCount, "false");
				TriggerEffect_QuestVarModify("ATTACK_TROOPS_TOTAL", "+", dataSet.UnitCount);
			}
		}
		
		TriggerCondition_PlayerPopulation(nPlayer, "<", m_MaxPopAllowed);
		TriggerCondition_QuestVarCheck("ATTACK_COMPLETE", "==", 0);
		// A transport ID of 0 or less skips the distance check, so the drop-off waits only on
		// population and ATTACK_COMPLETE.
		if (nTransportArmyID > 0) {
			TriggerCondition_ArmyDistanceToPoint(nPlayer, nTransportArmyID, strDropLoc, "<", 5f); // Can be argued, but if we're moving to an area, the army should get to the drop-off loc within 5m...
		}
		
		// Added after the deploy effects, so the attack move comes after the units are spawned on
		// the same trigger.
		TriggerEffect_FireEvent(attackTrigger);

		// Switches back so the FireEvent lands on the caller's deploy trigger. The drop-off
		// trigger is left no longer current.
		SwitchToTrigger(triggerToDeployTroops);
		TriggerEffect_FireEvent(dropoffTrigger);
	}

	/// <summary>
	/// Uses no edge constraint and the default marker type.
	/// </summary>
	public string UtilsAH_ConvertAreaToTriggerString(string strAreaName)
	{
		return UtilsAH_ConvertAreaToTriggerString(strAreaName, 0f, "Qst_SpawnPoint2");		
	}
	
	public string UtilsAH_ConvertAreaToTriggerString(string strAreaName, float nMinEdgeConstraint)
	{
		return UtilsAH_ConvertAreaToTriggerString(strAreaName, nMinEdgeConstraint, "Qst_SpawnPoint2");
	}
	
	/// <summary>
	/// Picks a point in the area by placing one marker object there, reading its position and
	/// turning it into a trigger location string. Returns "0,0,0" when the area is not found. Each
	/// successful call places another marker on the map.
	/// </summary>
	private string UtilsAH_ConvertAreaToTriggerString(string strAreaName, float nMinEdgeConstraint, string strMarkerType)
	{
		string retVal = "0,0,0";
		
		Area area = RandomMap.FindArea(strAreaName);

		if (area != null) 
		{
			ObjectDef unit = new ObjectDef("MARKER_" + m_CurrentObjectIndex);
			unit.AddItem(strMarkerType, 1, 0.0f);

			// A positive nMinEdgeConstraint keeps the marker at least that far from the area's
			// edge. Zero or negative values place it anywhere in the area.
			if (nMinEdgeConstraint > 0) {
				Constraint edgeConstraint = new EdgeDistanceConstraint("tempConstraint_" + m_CurrentObjectIndex, area, nMinEdgeConstraint);
				unit.AddConstraint(edgeConstraint);
			}
			
			unit.PlaceInArea(0, area, 1);
			int unitID = unit.GetUnitPlacedOfPlayer(0);
			float UnitX = 0f;
			float UnitY = 0f;
			RandomMap.GetUnitPosition(unitID, out UnitX, out UnitY);
	
			// Moving the counter forward keeps the next marker and constraint names unique.
			m_CurrentObjectIndex++;
			retVal = RandomMap.GetTriggerLocationString(UnitX, UnitY);
		}
		
		return retVal;
	}
	
	/// <summary>
	/// Same marker-placement method as above, but returns raw X/Y coordinates. Returns (-1, -1) and
	/// logs when the area is missing, so callers can tell a miss from a real point.
	/// </summary>
	private Vector<float> UtilsAH_GetAreaLocationVector(string strAreaName)
	{
		Area area = RandomMap.FindArea(strAreaName);
		if (area != null) 
		{
			ObjectDef unit = new ObjectDef("MARKER_" + m_CurrentObjectIndex);
			unit.AddItem("Qst_SpawnPoint2", 1, 0.0f);
			
			unit.PlaceInArea(0, area, 1);
			// Raised before the position is read. The value is used only for naming, so this order
			// does not change the result.
			m_CurrentObjectIndex++;
			
			int unitID = unit.GetUnitPlacedOfPlayer(0);
			float UnitX = -1f;
			float UnitY = -1f;
			RandomMap.GetUnitPosition(unitID, out UnitX, out UnitY);
			
			return new Vector<float>(UnitX, UnitY);
		} else {
			Info("UtilsAH_GetAreaLocationVector: Failed to find area " + strAreaName);
		}
		
		return new Vector<float>(-1f, -1f);
	}
	
    /// <summary>
    /// Places a grouping at an exact point given in meters. Setting min and max distance to 0 stops
    /// the placement from drifting away from that point. A null or empty grouping name places
    /// nothing.
    /// </summary>
    public void UtilsAH_AddGrouping(int playerID, string strCampGrouping, float LocX, float LocZ, string strPrefix, int nCampIndex, bool bRotate)
    {
		if (!string.IsNullOrEmpty(strCampGrouping)) 
		{
			Grouping group = new Grouping(strPrefix + nCampIndex + "_GROUPING_", strCampGrouping);
			group.SetGroupingPlaceOffMapOK(true);
			group.SetMinDistance(0);
			group.SetMaxDistance(0);
			// With bRotate set, the group and the orientations of its units are turned using the
			// anti-vector rotation type.
			if (bRotate) { 
				group.SetRotationType(GroupingRotationType.RotateToAntiVector); 
				group.SetRotateUnitOrientations(true);
			}
			group.PlaceAtLoc(playerID, XMetersToFraction(LocX), ZMetersToFraction(LocZ),1);
		}
    }

    /// <summary>
    /// Guarded by m_MaxTroopCountSet, so only the first call sets the cap and later calls with
    /// other values are ignored.
    /// </summary>
    public void UtilsAH_SetMaxDeployedTroopCount(int nMaxCount)
    {
		if (!m_MaxTroopCountSet) 
		{
			m_MaxTroopCountSet = true;
			
			// The trigger sets ATTACK_COMPLETE to 1 once ATTACK_TROOPS_TOTAL reaches nMaxCount.
			// Every deploy, drop-off and return trigger above needs ATTACK_COMPLETE == 0, so all
			// of them stop together. Example: a cap of 20 with 8 troops per deploy is reached
			// after the third deploy, when the total is 24.
			CreateTrigger("ATTACK_TROOPS_TOTAL", true);
			TriggerCondition_QuestVarCheck("ATTACK_TROOPS_TOTAL", ">=", nMaxCount);
			TriggerEffect_QuestVarSet("ATTACK_COMPLETE", 1);
		}
    }

    public override void Main()
    {
        UtilsGT_PreInit();
        
        SetStatusText("", 0.01f);
        
		// These flags are read before the scenario loads and later select lighting, AI strength
		// and the quest variables set in PostInitSetup.
		_bIsRepeat = VariableGet("IsREPEAT", false);
        _bIsElite = VariableGet("bIsELITE", false);
		_bIsLegendary = VariableGet("IsLEGENDARY",false);
        _questId = VariableGet("QuestID", -1);
		// A missing QuestID reads as -1, so this also stops the build when the variable is absent.
		// The puzzle objective later needs a valid id.
		if (_questId < 1) {
			Error("QuestID is invalid!");
			SetStatusText("QuestID is invalid!", 1.0f);
			return;
		}
		
        string scenarioFile = VariableGet("scenarioFile", "");
        if (string.IsNullOrEmpty(scenarioFile))
        {
            SetStatusText("Failed to load. Invalid scenarioFile.", 1.0f);
            return;
        }
		
		// Registers the object replacements before InitializeFromScenario loads the scenario.
		PreInitSetup();

		// Set the terrain
		GetTerrain("Greek Inland");
		
		InitializeFromScenario(scenarioFile);
        
		SetSkipBeautify(true);
		
		Class questTargets = new Class("questTargets");
		Class nuggets = new Class("nuggets");
		ClassDistanceConstraint nuggetCDC = new ClassDistanceConstraint("quest target constraint", questTargets, 30f);
		ClassDistanceConstraint nuggetFreeCDC = new ClassDistanceConstraint("avoidNuggets", nuggets, 5f);

		// Quest-target objects are put in the questTargets class, which the nugget constraint
		// above measures distance against.
		PlaceExternalObjects(questTargets, 0f);
		
        UtilsGT_Init();
        
        _mainPlayerId = VariableGet("MainPlayerID", -1);
        // When MainPlayerID is missing, player 1 is used as the main player.
        if (_mainPlayerId == -1) {
            Info("No MainPlayerID specified, defaulting to 1");
            _mainPlayerId = 1;
        }
        
        _coopPlayerId = VariableGet("CoopPlayerID", -1);
        // Coop is on only when a CoopPlayerID is given and that player is human. Every coop branch
        // later depends on this flag.
        _isMapCoop = (_coopPlayerId != -1) && IsPlayerHuman(_coopPlayerId);
        
        PostInitSetup();
		
        SetStatusText("Done.", 1.0f);
    }
    
    private void PreInitSetup()
    {
		// Replaces vanheim dog with a dog that has abilities (sic) and locations. 
		AddObjectReplacement("No_Cav_WarDog", "VanheimDog");
		
		AddObjectReplacement("NPC_WU_Unit_WoadRaiderGeneral", "RealmsGeneral01");
		AddObjectReplacement("NPC_WU_Unit_PriestLoderGeneral", "High_Priest_of_loder");
		AddObjectReplacement("NPC_WU_Unit_ChiefGeneral", "RealmsGeneral02");
		AddObjectReplacement("NPC_WU_Unit_LongbowmanGeneral", "archerGeneral");
		
		AddObjectReplacement("No_Shp_FireShip","NorseFire");
		AddObjectReplacement("No_Shp_Longship","NorseTireme");
        
		AddObjectReplacement("Ba_WallGate", "CWallTroyGate");
    }
    
    /// <summary>
    /// Runs after the player IDs are known, because everything below acts on _mainPlayerId,
    /// _coopPlayerId or _isMapCoop.
    /// </summary>
    private void PostInitSetup()
    {
		if (_isMapCoop)
			Info("MAP SETTINGS: bIsREPEAT:[" + _bIsRepeat + "], bIsELITE:[" + _bIsElite + "], bIsLEGENDARY:[" + _bIsLegendary + "], region:[" + region + "], MainPlayerID:[" + _mainPlayerId + "], CoopPlayerID:[" + _coopPlayerId + "]");
		else 
			Info("MAP SETTINGS: bIsREPEAT:[" + _bIsRepeat + "], bIsELITE:[" + _bIsElite + "], bIsLEGENDARY:[" + _bIsLegendary + "], region:[" + region + "], MainPlayerID:[" + _mainPlayerId + "]");
		

		// Setting up the Map Lighting
		if (VariableGet("UseDayNigthCycle", false))
		{
			// Both lighting paths get the repeat flag.
			SetDayNigthCycle(_bIsRepeat);
		}
		else
		{
			SetMapLighting(_bIsRepeat);
		}
		
		// Setting up the AI Bot
        string team = VariableGet("EnemyTeamID",string.Empty);
        // EnemyTeamID is a comma-separated list of team numbers, one lower for the engine: "2,3"
        // sets up teams 1 and 2. An empty value, or any entry Convert.ToInt32 cannot parse, falls
        // to the catch, which sets up team 1. Teams parsed before a bad entry stay set up.
        try
        {
            if (!String.IsNullOrEmpty(team))
            {
                string[] teams = team.Split(',');
                if (teams.Length != 0)
                {
                    foreach(string tId in teams)
                    {
                        int num = Convert.ToInt32(tId) -1;
                        SetupAiEnemy(_bIsRepeat, _bIsElite, _bIsLegendary, num);
						EnableNewShipForAiByTeam(num);
                    }
                                
                }
                else
                    throw new Exception("Invalid EnemyTeamID");
            }
            else
                throw new Exception("Invalid EnemyTeamID");

        }
        catch (Exception)
        {
            Info("There wasn't a vaild EnemyTeamID");
            SetupAiEnemy(_bIsRepeat, _bIsElite, _bIsLegendary, 1);
			EnableNewShipForAiByTeam(1);
        }
		
		// LGND - Modifies Guardian and Clan Hero HPs and Taunt Resistance
		ModifyGuardians(_bIsLegendary);
		
		// Maps cannot start immediately. The delay is necessary to allow the game to load map data properly. 
		CreateTrigger("GameDifficultySEL", true, true, false, (int)TriggerMode.Detailed, false, false);
		
		// GameDifficultySEL is the current trigger, so these quest variables are set only when it
		// runs. Each one is set only when its flag is on.
		if (!_isMapCoop) TriggerEffect_QuestVarSet("solo", 1);
		if (_bIsRepeat) TriggerEffect_QuestVarSet("repeat", 1);
		if (_bIsElite) TriggerEffect_QuestVarSet("elite", 1);
		if (_bIsLegendary) TriggerEffect_QuestVarSet("legendary", 1);
		
		// Puzzle Category
		switch (VariableGet("PuzzleCategory", 0))
		{
		    case 1://tree
                PuzzleSetup(EnumPuzzleCategory.Trees);
		        break;
		    case 2://stone
		        PuzzleSetup(EnumPuzzleCategory.Stone);
		        break;
            // Any PuzzleCategory other than 1 or 2, including the default 0, throws here. Nothing
            // catches it, so Main never reaches its "Done." status.
            default:
                throw new Exception("Invalid PuzzleCategory");
        }
    }
	
	/// <summary>
	/// Player 0 is skipped. Each computer player on the given team gets a trigger that swaps the
	/// two stock ships for their replacements and sets a firepot tech status to 2. Human players on
	/// that team get nothing.
	/// </summary>
	private void EnableNewShipForAiByTeam(int nTeam)
	{
		for (int i = 1; i < cNumberPlayers; i++)
		{
			if (GetPlayerTeam(i) == nTeam && !IsPlayerHuman(i)) 
			{
				CreateTrigger("EnableNewShipForAi" + i,true, true);
				
				TriggerEffect_ForbidAndDisableUnit(i, "No_Shp_FireShip");
				TriggerEffect_UnforbidAndEnableUnit(i, "NorseFire");
				
				TriggerEffect_ForbidAndDisableUnit(i, "No_Shp_Longship");
				TriggerEffect_UnforbidAndEnableUnit(i, "NorseTireme");
				
				TriggerEffect_SetTechStatus(i,TechTreeId["B05_LongshipGeneral_FirepotAttack"], 2);
			}
		}
	}
	
	/// <summary>
	/// The unlocks, stat changes and bans below all go on the EnableStablesAndSetAge trigger. Coop
	/// blocks repeat each step for the coop player.
	/// </summary>
	private void PuzzleSetup(EnumPuzzleCategory puzzleCategory)
	{
        CreateTrigger("EnableStablesAndSetAge", true, true, false, (int)TriggerMode.Detailed, false, false);
        
        // Enable WolfStable
        TriggerEffect_UnforbidAndEnableUnit(_mainPlayerId, "SPC_WU_Blg_WolfStable");
        TriggerEffect_UnforbidAndEnableUnit(_mainPlayerId, "SPC_WU_Unit_Wolf_Traveller");
        TriggerEffect_UnforbidAndEnableUnit(_mainPlayerId, "SPC_WU_Unit_WolfAlpine_Traveller");
        TriggerEffect_SetTechStatus(_mainPlayerId, TechTreeId["B05_TravelerSelfHealBoost"], 2);
		
        if (_isMapCoop) {
            TriggerEffect_UnforbidAndEnableUnit(_coopPlayerId, "SPC_WU_Blg_WolfStable");
            TriggerEffect_UnforbidAndEnableUnit(_coopPlayerId, "SPC_WU_Unit_Wolf_Traveller");
            TriggerEffect_UnforbidAndEnableUnit(_coopPlayerId, "SPC_WU_Unit_WolfAlpine_Traveller");
            TriggerEffect_SetTechStatus(_coopPlayerId, TechTreeId["B05_TravelerSelfHealBoost"], 2);
        }
		
		// Each call sets one field of the traveller unit for this player: 3000 hitpoints and a
		// melee bonus of 5 against archers, cavalry and infantry.
		TriggerEffect_ModifyProtounit(_mainPlayerId, "SPC_WU_Unit_NorseTraveller", ModifyProtoUnitFields.Hitpoints, 3000f);
		TriggerEffect_ModifyProtounit(_mainPlayerId, "SPC_WU_Unit_NorseTraveller", ModifyProtoUnitFields.HandBonusVsAbstractArcher, 5f);
		TriggerEffect_ModifyProtounit(_mainPlayerId, "SPC_WU_Unit_NorseTraveller", ModifyProtoUnitFields.HandBonusVsAbstractCavalry, 5f);
		TriggerEffect_ModifyProtounit(_mainPlayerId, "SPC_WU_Unit_NorseTraveller", ModifyProtoUnitFields.HandBonusVsAbstractInfantry, 5f);

        if (_isMapCoop) {
            TriggerEffect_ModifyProtounit(_coopPlayerId, "SPC_WU_Unit_NorseTraveller", ModifyProtoUnitFields.Hitpoints, 3000f);
            TriggerEffect_ModifyProtounit(_coopPlayerId, "SPC_WU_Unit_NorseTraveller", ModifyProtoUnitFields.HandBonusVsAbstractArcher, 5f);
            TriggerEffect_ModifyProtounit(_coopPlayerId, "SPC_WU_Unit_NorseTraveller", ModifyProtoUnitFields.HandBonusVsAbstractCavalry, 5f);
            TriggerEffect_ModifyProtounit(_coopPlayerId, "SPC_WU_Unit_NorseTraveller", ModifyProtoUnitFields.HandBonusVsAbstractInfantry, 5f); 
        }
        
        //disable barracks
        TriggerEffect_ForbidAndDisableUnit(_mainPlayerId, UtilsCH_GetFortress(_mainPlayerId));
        TriggerEffect_ForbidAndDisableUnit(_mainPlayerId, UtilsCH_GetCivFactory_CAV01(_mainPlayerId));
        TriggerEffect_ForbidAndDisableUnit(_mainPlayerId, UtilsCH_GetCivFactory_CAV02(_mainPlayerId));
        TriggerEffect_ForbidAndDisableUnit(_mainPlayerId, UtilsCH_GetCivFactory_INF01(_mainPlayerId));
        TriggerEffect_ForbidAndDisableUnit(_mainPlayerId, UtilsCH_GetCivFactory_INF02(_mainPlayerId));
        TriggerEffect_ForbidAndDisableUnit(_mainPlayerId, UtilsCH_GetCivFactory_ARC01(_mainPlayerId));
        TriggerEffect_ForbidAndDisableUnit(_mainPlayerId, UtilsCH_GetCivFactory_ARC02(_mainPlayerId));
        TriggerEffect_ForbidAndDisableUnit(_mainPlayerId, UtilsCH_GetCivFactory_SIE01(_mainPlayerId));
        TriggerEffect_ForbidAndDisableUnit(_mainPlayerId, "Ce_Bldg_BardHall");
        TriggerEffect_ForbidAndDisableUnit(_mainPlayerId, "Ro_Bldg_OfficerTent");
        // The market name is built from the civilization's prefix, so the ban follows whatever civ
        // the player chose.
        TriggerEffect_ForbidAndDisableUnit(_mainPlayerId, Core_GetCivPrefix(GetPlayerCiv(_mainPlayerId)) + "Bldg_Market");
        
        if (_isMapCoop) {
            TriggerEffect_ForbidAndDisableUnit(_coopPlayerId, UtilsCH_GetFortress(_coopPlayerId));
            TriggerEffect_ForbidAndDisableUnit(_coopPlayerId, UtilsCH_GetCivFactory_CAV01(_coopPlayerId));
            TriggerEffect_ForbidAndDisableUnit(_coopPlayerId, UtilsCH_GetCivFactory_CAV02(_coopPlayerId));
            TriggerEffect_ForbidAndDisableUnit(_coopPlayerId, UtilsCH_GetCivFactory_INF01(_coopPlayerId));
            TriggerEffect_ForbidAndDisableUnit(_coopPlayerId, UtilsCH_GetCivFactory_INF02(_coopPlayerId));
            TriggerEffect_ForbidAndDisableUnit(_coopPlayerId, UtilsCH_GetCivFactory_ARC01(_coopPlayerId));
            TriggerEffect_ForbidAndDisableUnit(_coopPlayerId, UtilsCH_GetCivFactory_ARC02(_coopPlayerId));
            TriggerEffect_ForbidAndDisableUnit(_coopPlayerId, UtilsCH_GetCivFactory_SIE01(_coopPlayerId));
            TriggerEffect_ForbidAndDisableUnit(_coopPlayerId, "Ce_Bldg_BardHall");
            TriggerEffect_ForbidAndDisableUnit(_coopPlayerId, "Ro_Bldg_OfficerTent");
            TriggerEffect_ForbidAndDisableUnit(_coopPlayerId, Core_GetCivPrefix(GetPlayerCiv(_coopPlayerId)) + "Bldg_Market");
        }
        
        // The unit list comes from the helper's flags. Only the fifth flag is set.
        List<string> disallowedUnits = UtilsCH_GetDisallowedUnits(_mainPlayerId, false, false, false, false, true, false);
        foreach (string unit in disallowedUnits) {
            TriggerEffect_ForbidAndDisableUnit(_mainPlayerId, unit);
        }

        if (_isMapCoop) {
            disallowedUnits = UtilsCH_GetDisallowedUnits(_coopPlayerId, false, false, false, false, true, false);
            foreach (string unit in disallowedUnits) {
                TriggerEffect_ForbidAndDisableUnit(_coopPlayerId, unit);
            }
        }
            
        //hide tech tree
        TriggerEffect_SetTechStatus(_mainPlayerId, 148, 0);
        TriggerEffect_SetTechStatus(_mainPlayerId, 413, 0);
        TriggerEffect_SetTechStatus(_mainPlayerId, 414, 0);
        TriggerEffect_SetTechStatus(_mainPlayerId, 415, 0);
        TriggerEffect_SetTechStatus(_mainPlayerId, 416, 0);
        TriggerEffect_SetTechStatus(_mainPlayerId, 417, 0);
        TriggerEffect_SetTechStatus(_mainPlayerId, 418, 0);
        TriggerEffect_SetTechStatus(_mainPlayerId, 871, 0);
        TriggerEffect_SetTechStatus(_mainPlayerId, 745, 0);
        
        TriggerEffect_SetTechStatus(_mainPlayerId, 744, 0);
        TriggerEffect_SetTechStatus(_mainPlayerId, 1624, 0);
        TriggerEffect_SetTechStatus(_mainPlayerId, 1639, 0);
        TriggerEffect_SetTechStatus(_mainPlayerId, 1450, 0);
        
        if (_isMapCoop) {
            TriggerEffect_SetTechStatus(_coopPlayerId, 148, 0);
            TriggerEffect_SetTechStatus(_coopPlayerId, 413, 0);
            TriggerEffect_SetTechStatus(_coopPlayerId, 414, 0);
            TriggerEffect_SetTechStatus(_coopPlayerId, 415, 0);
            TriggerEffect_SetTechStatus(_coopPlayerId, 416, 0);
            TriggerEffect_SetTechStatus(_coopPlayerId, 417, 0);
            TriggerEffect_SetTechStatus(_coopPlayerId, 418, 0);
            TriggerEffect_SetTechStatus(_coopPlayerId, 871, 0);
            TriggerEffect_SetTechStatus(_coopPlayerId, 745, 0);
            
            TriggerEffect_SetTechStatus(_coopPlayerId, 744, 0);
            TriggerEffect_SetTechStatus(_coopPlayerId, 1624, 0);
            TriggerEffect_SetTechStatus(_coopPlayerId, 1639, 0);
            TriggerEffect_SetTechStatus(_coopPlayerId, 1450, 0);
        }

		// The last entry is an area named after a player start, not a lettered quest area.
		List<string> areaList = new List<string>(){ "Quest_Area_A",
													"Quest_Area_B", 
													"Quest_Area_C", 
													"Quest_Area_D", 
													"Quest_Area_E", 
													"Player2"};
		
		switch (puzzleCategory)
		{
			case EnumPuzzleCategory.Trees:
				foreach (string strAreaName in areaList)
				{
					// IndexOf finds the position because the names are unique. That index keeps
					// each area's trigger and army names distinct.
					int index = areaList.IndexOf(strAreaName);
					// Each area gets one random point, and the main and coop triggers both use it.
					string triggerLoc = UtilsAH_ConvertAreaToTriggerString (strAreaName);
					CreateTrigger("SpawnFromTree" + index, true, true, false, (int)TriggerMode.Detailed, false, false);
					// Fires once the main player has at least one unit within 25 meters of that
					// point and the timer condition of 10 seconds is met. It then spawns two
					// spearmen for player 5 there in a new army.
					TriggerCondition_UnitsInAreaOfPosition(triggerLoc, _mainPlayerId, "Unit", 25f, ">=", 1);
					TriggerCondition_Timer(10f);
					
					int nEnemySpawn = RandomMap.CreateArmy(5, "EnemySpawn" + index);
					TriggerEffect_ArmyDeploy(5, nEnemySpawn, "No_Inf_Spearman", triggerLoc, 2, "false");
					
					if (_isMapCoop) {
						// Coop uses a separate trigger and army, so each player who enters the
						// area causes their own spawn.
						CreateTrigger("SpawnFromTreeCoop" + index, true, true, false, (int)TriggerMode.Detailed, false, false);
						TriggerCondition_UnitsInAreaOfPosition(triggerLoc, _coopPlayerId, "Unit", 25f, ">=", 1);
						TriggerCondition_Timer(10f);
						int nCoopEnemySpawn = RandomMap.CreateArmy(5, "EnemySpawnCoop" + index);
						TriggerEffect_ArmyDeploy(5, nCoopEnemySpawn, "No_Inf_Spearman", triggerLoc, 2, "false");
					}
				}
				break;
			case EnumPuzzleCategory.Stone:
				// The protip goes on EnableStablesAndSetAge, the trigger still current at this
				// point, and not on StoneObjective, which is created next.
				TriggerEffect_ShowProtip("Celeste_Tip_Stone");
				CreateTrigger("StoneObjective", true, true, false, (int)TriggerMode.Detailed, false, false);
				// The objective completes only when StoneComplete equals 1. Nothing in this file
				// sets that variable.
				TriggerCondition_QuestVarCheck("StoneComplete", "==", 1);
				TriggerEffect_QuestObjectiveComplete(_questId, "MineStone");
				break;
			default:
				throw new Exception("Invalid PuzzleCategory");
		}
	}
}
