/// <summary>
/// Decides, for one entity ID, whether the player can pick up a quest from that entity
/// (CheckNewQuest) or has a held quest whose current stage that entity handles (CheckOngoingQuest).
/// Both methods read the player from GameManager.Instance and test whether quests are held or
/// completed, quest stage strings, and saved bool and string values. Within each case the
/// conditions are tried in order, and the first match returns true. An ID with no case, or with no
/// matching condition, returns false. ShowNearTag calls both methods to switch an NPC's new-quest
/// and ongoing-quest icons on or off.
/// </summary>
public static class QuestMark {
    /// <summary>
    /// A new-quest mark needs the quest not yet held (HasQuest false), plus any story
    /// prerequisites. Prerequisites are usually a finished quest (IsQuestCompleted) or a flag.
    /// Quest IDs, including the apostrophes in names like Enril'sAmbition, must match the player's
    /// keys exactly.
    /// </summary>
    public static bool CheckNewQuest(string entityID) {
        PlayerCharacter player = GameManager.Instance.player;
        switch (entityID) {
            case "Mattaki":
                // Mattaki offers nothing until the TutorialEnded flag is set. After that
                // LightInTheDarkness comes first, and LookingForHelp follows only once the
                // MattakiDeath flag is also set.
                if (player.GetBool("TutorialEnded")) {
                    if (!player.HasQuest("LightInTheDarkness")) {
                        return true;
                    }

                    // Reached only when LightInTheDarkness is already held, because the check
                    // above returns otherwise.
                    if (player.GetBool("MattakiDeath") && !player.HasQuest("LookingForHelp")) {
                        return true;
                    }
                }

                break;
            case "Artaeus":
                // ProofOfTrust has no prerequisite, so Artaeus shows the mark until the player
                // takes it.
                if (!player.HasQuest("ProofOfTrust")) {
                    return true;
                }

                break;
            case "Enril":
                // Enril's quest requires ProofOfTrust to be completed, not merely accepted.
                if (!player.HasQuest("Enril'sAmbition") && player.IsQuestCompleted("ProofOfTrust")) {
                    return true;
                }

                break;
            case "Ammanu":
                // Ammanu's offers form a chain, each step needing the one before it completed.
                // AttemptOfRedemption also needs the AttemptOfRedemptionTrigger flag.
                // SearchForSupplies depends on TheFaceOfGod, which Irkalla gives.
                // SubjugationOfEnemies also needs the IltaniLocation string to equal KudaHall.
                if (!player.HasQuest("AttemptOfRedemption") && player.IsQuestCompleted("Enril'sAmbition") && player.GetBool("AttemptOfRedemptionTrigger")) {
                    return true;
                }
                if (!player.HasQuest("TheOracle'sMaze") && player.IsQuestCompleted("AttemptOfRedemption")) {
                    return true;
                }
                if (!player.HasQuest("SearchForSupplies") && player.IsQuestCompleted("TheFaceOfGod")) {
                    return true;
                }
                if (!player.HasQuest("SubjugationOfEnemies") && player.IsQuestCompleted("SearchForSupplies") && player.GetString("IltaniLocation") == "KudaHall") {
                    return true;
                }
                break;
            case "Irkalla":
                // Irkalla offers TheFaceOfGod with no prerequisite. AnnukiduChallenge is offered
                // only after Ammanu's SubjugationOfEnemies is completed.
                if (!player.HasQuest("TheFaceOfGod")) {
                    return true;
                }
                if (!player.HasQuest("AnnukiduChallenge") && player.IsQuestCompleted("SubjugationOfEnemies")) {
                    return true;
                }
                break;
            case "Laliya":
                // A single unconditional offer, the same pattern Ninshuel, Abi and Barsal use
                // below.
                if (!player.HasQuest("TheArtisanRescue")) {
                    return true;
                }
                break;
            case "Askur":
                // Askur offers SoilSecrets first. OldFriends is offered only once SoilSecrets is
                // completed.
                if (!player.HasQuest("SoilSecrets")) {
                    return true;
                }
                if (!player.HasQuest("OldFriends") && player.IsQuestCompleted("SoilSecrets")) {
                    return true;
                }
                break;
            case "Ninshuel":
                if (!player.HasQuest("ProofOfLove")) {
                    return true;
                }
                break;
            case "Abi":
                if (!player.HasQuest("OldMemories")) {
                    return true;
                }
                break;
            case "Barsal":
                if (!player.HasQuest("LighteningTheMood")) {
                    return true;
                }
                break;
        }

        // Reached for unknown IDs and for known entities whose conditions all failed.
        return false;
    }

    /// <summary>
    /// An ongoing mark means this entity is the one to visit at the held quest's current stage.
    /// Stages are compared as strings such as "Stage1". Where IsAllOjectivesCompleted appears, the
    /// &amp;&amp; short-circuit means GetQuest is called only after the stage comparison has
    /// matched.
    /// </summary>
    public static bool CheckOngoingQuest(string entityID) {
        PlayerCharacter player = GameManager.Instance.player;
        switch (entityID) {
            case "Mattaki":
                // Mattaki marks LightInTheDarkness only once all of its Stage1 objectives are
                // done, so the mark appears when the quest is ready to hand in.
                if (player.GetQuestStage("LightInTheDarkness") == "Stage1" && player.GetQuest("LightInTheDarkness").IsAllOjectivesCompleted()) {
                    return true;
                }

                break;
            case "KudaGuard":
                if (player.GetQuestStage("LookingForHelp") == "Stage1") {
                    return true;
                }

                break;
            // ProofOfTrust moves between NPCs as its stage advances. Udama handles Stage1, Stage2
            // (once its objectives are done) and Stage4, Artaeus handles Stage5, and Ammanu
            // handles Stage6.
            case "Udama":
                if (player.GetQuestStage("ProofOfTrust") == "Stage1") {
                    return true;
                }
                if (player.GetQuestStage("ProofOfTrust") == "Stage2" && player.GetQuest("ProofOfTrust").IsAllOjectivesCompleted()) {
                    return true;
                }
                if (player.GetQuestStage("ProofOfTrust") == "Stage4") {
                    return true;
                }
                if (player.GetQuestStage("SearchForSupplies") == "Stage1") {
                    return true;
                }
                break;
            case "Artaeus":
                if (player.GetQuestStage("ProofOfTrust") == "Stage5") {
                    return true;
                }

                break;
            case "Ammanu":
                // Ammanu handles late stages of several quests. The checks are independent, so any
                // one of them matching is enough.
                if (player.GetQuestStage("ProofOfTrust") == "Stage6") {
                    return true;
                }
                if (player.GetQuestStage("Enril'sAmbition") == "Stage4") {
                    return true;
                }
                if (player.GetQuestStage("AttemptOfRedemption") == "Stage5") {
                    return true;
                }
                if (player.GetQuestStage("TheOracle'sMaze") == "Stage4") {
                    return true;
                }
                if (player.GetQuestStage("SearchForSupplies") == "Stage2") {
                    return true;
                }
                if (player.GetQuestStage("SubjugationOfEnemies") == "Stage2") {
                    return true;
                }
                if (player.GetQuestStage("SubjugationOfEnemies") == "Stage7") {
                    return true;
                }

                break;
            case "Enril":
                // Stage1 of Enril'sAmbition also requires the current region to be named
                // BonfireWay, so in any other region the same stage shows no mark.
                if (player.GetQuestStage("Enril'sAmbition") == "Stage1" && Region.Instance.regionName == "BonfireWay") {
                    return true;
                }
                if (player.GetQuestStage("Enril'sAmbition") == "Stage3") {
                    return true;
                }
                if (player.GetQuestStage("Enril'sAmbition") == "Stage6") {
                    return true;
                }
                if (player.GetQuestStage("AttemptOfRedemption") == "Stage4") {
                    return true;
                }

                break;
            case "Ditanu":
                if (player.GetQuestStage("Enril'sAmbition") == "Stage5") {
                    return true;
                }

                break;
            case "Liwwir":
                if (player.GetQuestStage("AttemptOfRedemption") == "Stage2") {
                    return true;
                }

                break;
            case "Ahikibani":
                // Ahikibani handles Stage3 of TheOracle'sMaze, and Ammanu handles Stage4.
                if (player.GetQuestStage("TheOracle'sMaze") == "Stage3") {
                    return true;
                }

                break;
            case "IrkallaAratmaha":
                if (player.GetQuestStage("OldMemories") == "Stage6") {
                    return true;
                }

                break;
            case "Iphur":
                if (player.GetQuestStage("SearchForSupplies") == "Stage3" && player.GetQuest("SearchForSupplies").IsAllOjectivesCompleted()) {
                    return true;
                }

                break;
            case "Irkalla":
                // Irkalla shows a mark for TheFaceOfGod Stage1 and for several AnnukiduChallenge
                // stages; Stage1 of AnnukiduChallenge also needs all its objectives done. Stage5
                // of OldMemories is handled here, Stage6 by IrkallaAratmaha.
                if (player.GetQuestStage("TheFaceOfGod") == "Stage1") {
                    return true;
                }
                if (player.GetQuestStage("AnnukiduChallenge") == "Stage1" && player.GetQuest("AnnukiduChallenge").IsAllOjectivesCompleted()) {
                    return true;
                }
                if (player.GetQuestStage("AnnukiduChallenge") == "Stage2") {
                    return true;
                }
                if (player.GetQuestStage("AnnukiduChallenge") == "Stage4") {
                    return true;
                }
                if (player.GetQuestStage("OldMemories") == "Stage5") {
                    return true;
                }
                break;
            case "Summira":
                // Stages 3, 5 and 8 always mark. Stages 6 and 7 mark only when their objectives
                // are all done. Any other stage value leaves the switch and ends at false.
                switch (player.GetQuestStage("TheArtisanRescue")) {
                    case "Stage3":
                    case "Stage5":
                    case "Stage8":
                        return true;
                    case "Stage6":
                    case "Stage7":
                        if (player.GetQuest("TheArtisanRescue").IsAllOjectivesCompleted()) {
                            return true;
                        }

                        break;
                }

                break;
            case "Askur":
                switch (player.GetQuestStage("SoilSecrets")) {
                    case "Stage2":
                    case "Stage4":
                    case "Stage8":
                    case "Stage11":
                        return true;
                }

                break;
            case "Zamug":
                // Zamug is checked against two quests. A SoilSecrets match returns straight away;
                // otherwise the OldFriends stage is tested.
                switch (player.GetQuestStage("SoilSecrets")) {
                    case "Stage3":
                    case "Stage9":
                    case "Stage10":
                        return true;
                }
                switch (player.GetQuestStage("OldFriends")) {
                    case "Stage2":
                    case "Stage6":
                        return true;
                }

                break;
            case "Eluti":
                // Stages 5 and 6 always mark, and Stage7 marks only once its objectives are
                // complete.
                switch (player.GetQuestStage("SoilSecrets")) {
                    case "Stage5":
                    case "Stage6":
                        return true;
                    case "Stage7":
                        if (player.GetQuest("SoilSecrets").IsAllOjectivesCompleted()) {
                            return true;
                        }

                        break;
                }

                break;
            case "Palussum":
                // Palussum follows the same pattern as Eluti: Stage1 and Stage3 always mark, and
                // Stage4 marks only once its objectives are done.
                switch (player.GetQuestStage("OldFriends")) {
                    case "Stage1":
                    case "Stage3":
                        return true;
                    case "Stage4":
                        if (player.GetQuest("OldFriends").IsAllOjectivesCompleted()) {
                            return true;
                        }

                        break;
                }

                break;
            case "Kavoos":
                switch (player.GetQuestStage("ProofOfLove")) {
                    case "Stage1":
                    case "Stage3":
                        return true;
                }

                break;
            case "Ninshuel":
                if (player.GetQuestStage("ProofOfLove") == "Stage4") {
                    return true;
                }

                break;
            case "Ur":
                if (player.GetQuestStage("OldMemories") == "Stage1") {
                    return true;
                }

                break;
            case "Abi":
                // Example: "Abi" with OldMemories at "Stage4" returns true. At "Stage5" no case
                // matches, so the switch breaks and the method returns false; that stage is
                // Irkalla's.
                switch (player.GetQuestStage("OldMemories")) {
                    case "Stage2":
                    case "Stage4":
                    case "Stage8":
                    case "Stage9":
                    case "Stage10":
                        return true;
                }

                break;
            case "Tabni":
                if (player.GetQuestStage("OldMemories") == "Stage3") {
                    return true;
                }

                break;
            case "Hanish":
                if (player.GetQuestStage("LighteningTheMood") == "Stage1") {
                    return true;
                }

                break;
            case "Barsal":
                // LighteningTheMood alternates between Hanish, Barsal and Puabi. Barsal handles
                // Stage2 and Stage5, and Stage4 goes to Puabi once its objectives are done.
                if (player.GetQuestStage("LighteningTheMood") == "Stage2") {
                    return true;
                }
                if (player.GetQuestStage("LighteningTheMood") == "Stage5") {
                    return true;
                }

                break;
            case "Puabi":
                if (player.GetQuestStage("LighteningTheMood") == "Stage3") {
                    return true;
                }
                if (player.GetQuestStage("LighteningTheMood") == "Stage4" && player.GetQuest("LighteningTheMood").IsAllOjectivesCompleted()) {
                    return true;
                }

                break;
        }

        // Reached for unknown IDs, and for known entities when no stage matched.
        return false;
    }
}
