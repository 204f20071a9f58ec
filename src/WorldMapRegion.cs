/*
 * Controls one region's marker on the world map. After a one-frame delay it shows a new-quest mark
 * when a quest can be picked up for this region, and an ongoing-quest mark when a held quest is at
 * a stage listed for this region. Whichever mark doesn't apply is hidden, and the other is moved
 * to local x 0. Both checks switch on the region name and ask the player from WorldMapManager
 * about held quests, stage strings and, at some stages, whether all objectives are done. ShowInfo
 * and HideInfo hand this region to WorldMapManager.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WorldMapRegion : MonoBehaviour {
    public RegionGenerator region;
    public enum EntranceType {
        LeftRigth, Unique
    }
    public EntranceType entranceType;
    public string startID;
    public string alternativeCondition, alternativeRegion, alternativeID;
    public bool availableInDemo;

    public SpriteRenderer newQuestMark;
    public SpriteRenderer ongoingQuestMark;
    [HideInInspector]
    public Vector2 leftExit, rightExit;

    [HideInInspector]
    public Animator anim;
    [HideInInspector]
    public bool allowSelection;

    IEnumerator Start() {
        // anim is fetched before the one-frame wait; the quest checks run after it.
        anim = GetComponent<Animator>();
        yield return null;
        // When the new mark is hidden, the ongoing mark moves to local x 0. The next block does
        // the same the other way round, and if both are hidden, both end at 0.
        if (newQuestMark && !CheckNewQuestMark()) {
            newQuestMark.gameObject.SetActive(false);
            Vector3 newTransform = ongoingQuestMark.transform.localPosition;
            newTransform.x = 0;
            ongoingQuestMark.transform.localPosition = newTransform;
        }
        if (ongoingQuestMark && !CheckOngoingQuestMark()) {
            ongoingQuestMark.gameObject.SetActive(false);
            Vector3 newTransform = newQuestMark.transform.localPosition;
            newTransform.x = 0;
            newQuestMark.transform.localPosition = newTransform;
        }
    }

    /// <summary>
    /// Hands this region to WorldMapManager.Instance; nothing here tracks whether info is showing.
    /// </summary>
    public void ShowInfo() {
        WorldMapManager.Instance.ShowRegionInfo(this);
    }

    public void HideInfo() {
        WorldMapManager.Instance.HideRegionInfo(this);
    }

    /// <summary>
    /// Returns true when this region has a quest the player has not taken yet but whose
    /// prerequisite is met, mostly the previous quest in a chain reaching "Completed". Region names
    /// not listed here, including ones handled only by the ongoing check, return false.
    /// </summary>
    public bool CheckNewQuestMark() {
        WorldMapChar player = WorldMapManager.Instance.Player;
        // Region names are matched exactly, with or without the leading # as written in each case.
        switch (region.regionName) {
            case "#GreenFields":
                // LightInTheDarkness is offered from the start, and LookingForHelp once
                // LightInTheDarkness is completed.
                if (!player.HasQuest("LightInTheDarkness"))
                    return true;
                // While LightInTheDarkness is still in progress, this returns false and the
                // ongoing check marks the region instead.
                if (!player.HasQuest("LookingForHelp") && player.GetQuestStage("LightInTheDarkness") == "Completed")
                    return true;
                break;
            case "Kuda":
                // Once LookingForHelp is completed, the mark stays until both ProofOfTrust and
                // ProofOfLove are held. After that the checks follow a chain in which each quest
                // is offered once the one before it is completed. For example, ProofOfTrust at
                // Completed without Enril'sAmbition returns true.
                if (!player.HasQuest("ProofOfTrust") || !player.HasQuest("ProofOfLove")) {
                    if (player.GetQuestStage("LookingForHelp") == "Completed") {
                        return true;
                    }
                }
                if (!player.HasQuest("Enril'sAmbition") && player.GetQuestStage("ProofOfTrust") == "Completed")
                    return true;
                if (!player.HasQuest("AttemptOfRedemption") && player.GetQuestStage("Enril'sAmbition") == "Completed")
                    return true;
                if (!player.HasQuest("TheOracle'sMaze") && player.GetQuestStage("AttemptOfRedemption") == "Completed")
                    return true;
                if (!player.HasQuest("TheFaceOfGod") && player.GetQuestStage("TheOracle'sMaze") == "Completed")
                    return true;
                if (!player.HasQuest("SearchForSupplies") && player.GetQuestStage("TheFaceOfGod") == "Completed")
                    return true;
                if (!player.HasQuest("SubjugationOfEnemies") && player.GetQuestStage("SearchForSupplies") == "Completed")
                    return true;
                if (!player.HasQuest("AnnukiduChallenge") && player.GetQuestStage("SubjugationOfEnemies") == "Completed")
                    return true;
                break;
            case "Tinbala":
                // SoilSecrets needs ProofOfTrust held at any stage, not completed. OldFriends then
                // follows once SoilSecrets is completed.
                if (!player.HasQuest("SoilSecrets") && player.HasQuest("ProofOfTrust"))
                    return true;
                if (!player.HasQuest("OldFriends") && player.GetQuestStage("SoilSecrets") == "Completed")
                    return true;
                break;
            case "Namhu":
            case "#Namhu":
                // This region and the next two offer one quest each, marked until the player takes
                // it.
                if (!player.HasQuest("OldMemories"))
                    return true;
                break;
            case "#PineRiver":
                if (!player.HasQuest("LighteningTheMood"))
                    return true;
                break;
            case "#KuwariForest":
                if (!player.HasQuest("TheArtisanRescue"))
                    return true;
                break;
        }
        return false;
    }

    /// <summary>
    /// Returns true when a held quest is at a stage listed for this region. Stage strings run
    /// "Stage1", "Stage2" and so on. Some stages count only once all objectives of that quest are
    /// done.
    /// </summary>
    public bool CheckOngoingQuestMark() {
        WorldMapChar player = WorldMapManager.Instance.Player;
        switch (region.regionName) {
            case "#GreenFields":
                // Any stage other than Completed counts, so the mark stays for the whole quest.
                if (player.HasQuest("LightInTheDarkness") && player.GetQuestStage("LightInTheDarkness") != "Completed")
                    return true;
                break;
            case "Kuda":
                if (player.HasQuest("LookingForHelp") && player.GetQuestStage("LookingForHelp") != "Completed")
                    return true;
                // A quest can mark several regions at different stages. ProofOfTrust marks Kuda at
                // Stage5 and Stage6, and marks Tinbala at Stage1, 3, 4 and 7, and at Stage2 once
                // its objectives are done.
                if (player.HasQuest("ProofOfTrust")) {
                    string questStage = player.GetQuestStage("ProofOfTrust");
                    if (questStage == "Stage5" || questStage == "Stage6") {
                        return true;
                    }
                }
                if (player.HasQuest("Enril'sAmbition")) {
                    string questStage = player.GetQuestStage("Enril'sAmbition");
                    if (questStage == "Stage4" || questStage == "Stage5" || questStage == "Stage6") {
                        return true;
                    }
                }
                if (player.HasQuest("AttemptOfRedemption")) {
                    string questStage = player.GetQuestStage("AttemptOfRedemption");
                    // AttemptOfRedemption marks Kuda at Stage1, 2 and 5, and marks Akanon at
                    // Stage3.
                    if (questStage == "Stage1" || questStage == "Stage2" || questStage == "Stage5") {
                        return true;
                    }
                }
                if (player.GetQuestStage("TheOracle'sMaze") == "Stage4")
                    return true;
                if (player.HasQuest("SearchForSupplies")) {
                    string questStage = player.GetQuestStage("SearchForSupplies");
                    if (questStage == "Stage2")
                        return true;
                    // Stage3 counts only once every objective of SearchForSupplies is done; Stage2
                    // counts as soon as it is reached.
                    if (questStage == "Stage3" && player.GetQuest("SearchForSupplies").IsAllOjectivesCompleted())
                        return true;
                }
                if (player.HasQuest("SubjugationOfEnemies")) {
                    string questStage = player.GetQuestStage("SubjugationOfEnemies");
                    if (questStage == "Stage2" || questStage == "Stage7") {
                        return true;
                    }
                }
                if (player.GetQuestStage("AnnukiduChallenge") == "Stage1" && player.GetQuest("AnnukiduChallenge").IsAllOjectivesCompleted())
                    return true;
                if (player.GetQuestStage("ProofOfLove") == "Stage4")
                    return true;
                // OldMemories is spread across regions by stage: Stage1 #StoneValley, Stage2, 4, 8
                // and 10 Namhu, Stage3 and 5 Kuda, Stage6 #Aratmaha, and Stage7 and 9
                // #AruruForest.
                if (player.HasQuest("OldMemories")) {
                    string questStage = player.GetQuestStage("OldMemories");
                    if (questStage == "Stage3" || questStage == "Stage5") {
                        return true;
                    }
                }
                break;
            case "Tinbala":
                if (player.HasQuest("ProofOfTrust")) {
                    string questStage = player.GetQuestStage("ProofOfTrust");
                    if (questStage == "Stage1" || questStage == "Stage3" || questStage == "Stage4" || questStage == "Stage7")
                        return true;
                    if (questStage == "Stage2" && player.GetQuest("ProofOfTrust").IsAllOjectivesCompleted())
                        return true;
                }
                if (player.GetQuestStage("SearchForSupplies") == "Stage1")
                    return true;
                if (player.HasQuest("SoilSecrets")) {
                    string questStage = player.GetQuestStage("SoilSecrets");
                    if (questStage == "Stage2" || questStage == "Stage4" || questStage == "Stage5" ||
                        questStage == "Stage6" || questStage == "Stage11") {
                        return true;
                    }
                    // Stage7 or Stage8 count only when all SoilSecrets objectives are done. At
                    // Stage2, 4, 5, 6 or 11 the mark shows at once.
                    if ((questStage == "Stage7" || questStage == "Stage8") &&
                        player.GetQuest("SoilSecrets").IsAllOjectivesCompleted())
                        return true;
                }
                if (player.HasQuest("OldFriends")) {
                    string questStage = player.GetQuestStage("OldFriends");
                    if (questStage == "Stage1" || questStage == "Stage3" || questStage == "Stage5") {
                        return true;
                    }
                    // OldFriends alternates with #Zelus: Stage1, 3 and 5 mark here, Stage4 marks
                    // here only once its objectives are done, and Stage2 and 6 mark #Zelus.
                    if (questStage == "Stage4" && player.GetQuest("OldFriends").IsAllOjectivesCompleted())
                        return true;
                }
                break;
            case "#AruruForest":
                if (player.HasQuest("OldMemories")) {
                    string questStage = player.GetQuestStage("OldMemories");
                    if (questStage == "Stage7" || questStage == "Stage9") {
                        return true;
                    }
                }
                break;
            case "#BonfireWay":
                if (player.HasQuest("Enril'sAmbition")) {
                    string questStage = player.GetQuestStage("Enril'sAmbition");
                    // Enril'sAmbition starts here for Stage1 to 3 and moves to Kuda for Stage4 to
                    // 6.
                    if (questStage == "Stage1" || questStage == "Stage2" || questStage == "Stage3") {
                        return true;
                    }
                }
                break;
            case "#Aratmaha":
                if (player.GetQuestStage("OldMemories") == "Stage6")
                    return true;
                if (player.HasQuest("LighteningTheMood")) {
                    string questStage = player.GetQuestStage("LighteningTheMood");
                    if (questStage == "Stage3") {
                        return true;
                    }
                    // LighteningTheMood starts at Namhu at Stage1, goes to #PineRiver at Stage2
                    // and 5, and comes here at Stage3, and at Stage4 once all objectives are done.
                    if (questStage == "Stage4" && player.GetQuest("LighteningTheMood").IsAllOjectivesCompleted())
                        return true;
                }
                break;
            case "#NashaForest":
                if (player.HasQuest("ProofOfLove")) {
                    string questStage = player.GetQuestStage("ProofOfLove");
                    // ProofOfLove runs Stage1 to 3 in #NashaForest and moves to Kuda at Stage4.
                    if (questStage == "Stage1" || questStage == "Stage2" || questStage == "Stage3") {
                        return true;
                    }
                }
                break;
            case "#PineRiver":
                if (player.HasQuest("TheOracle'sMaze")) {
                    string questStage = player.GetQuestStage("TheOracle'sMaze");
                    // TheOracle'sMaze marks #PineRiver at Stage2 and 3, and marks Kuda at Stage4.
                    if (questStage == "Stage2" || questStage == "Stage3") {
                        return true;
                    }
                }
                if (player.HasQuest("LighteningTheMood")) {
                    string questStage = player.GetQuestStage("LighteningTheMood");
                    if (questStage == "Stage2" || questStage == "Stage5") {
                        return true;
                    }
                }
                break;
            case "#BorealValley":
                // As with the other whole-quest cases, any stage short of Completed keeps the
                // mark.
                if (player.HasQuest("TheFaceOfGod") && player.GetQuestStage("TheFaceOfGod") != "Completed")
                    return true;
                break;
            // "Namhu" and "#Namhu" are matched in both checks.
            case "Namhu":
            case "#Namhu":
                if (player.GetQuestStage("SubjugationOfEnemies") == "Stage1")
                    return true;
                if (player.HasQuest("OldMemories")) {
                    string questStage = player.GetQuestStage("OldMemories");
                    if (questStage == "Stage2" || questStage == "Stage4" || questStage == "Stage8" || questStage == "Stage10") {
                        return true;
                    }
                }
                if (player.GetQuestStage("LighteningTheMood") == "Stage1")
                    return true;
                break;
            case "MountAnnuki":
                if (player.HasQuest("AnnukiduChallenge")) {
                    string questStage = player.GetQuestStage("AnnukiduChallenge");
                    // AnnukiduChallenge moves here for Stage2 to Stage4; at Stage1 it marks Kuda,
                    // but only once its objectives are done.
                    if (questStage == "Stage2" || questStage == "Stage3" || questStage == "Stage4") {
                        return true;
                    }
                }
                break;
            case "#KuwariForest":
                if (player.HasQuest("TheArtisanRescue") && player.GetQuestStage("TheArtisanRescue") != "Completed")
                    return true;
                break;
            case "#Zelus":
                if (player.HasQuest("SoilSecrets")) {
                    string questStage = player.GetQuestStage("SoilSecrets");
                    // SoilSecrets marks #Zelus at Stage1, 3, 9 and 10; its other listed stages
                    // mark Tinbala.
                    if (questStage == "Stage1" || questStage == "Stage3" || questStage == "Stage9" || questStage == "Stage10") {
                        return true;
                    }
                }
                if (player.HasQuest("OldFriends")) {
                    string questStage = player.GetQuestStage("OldFriends");
                    if (questStage == "Stage2" || questStage == "Stage6") {
                        return true;
                    }
                }
                break;
            case "#StoneValley":
                if (player.GetQuestStage("OldMemories") == "Stage1")
                    return true;
                break;
            case "Akanon":
                // SubjugationOfEnemies begins at Namhu at Stage1, moves to Kuda at Stage2 and 7,
                // and comes here at Stage3 to 6 and Stage8.
                if (player.HasQuest("AttemptOfRedemption") && player.GetQuestStage("AttemptOfRedemption") == "Stage3")
                    return true;
                if (player.HasQuest("SubjugationOfEnemies")) {
                    string questStage = player.GetQuestStage("SubjugationOfEnemies");
                    if (questStage == "Stage3" || questStage == "Stage4" || questStage == "Stage5" || questStage == "Stage6" || questStage == "Stage8") {
                        return true;
                    }
                }
                break;
        }

        return false;
    }
}
