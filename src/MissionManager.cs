/*
 * Keeps a fixed catalog of missions grouped in sets of three, saves the player's set and each
 * mission's progress and completion through ES2, and shows that state in a main mission window and
 * a copy on the pause screen. Awake builds the catalog, caches the row labels and picks the
 * current three missions. Start then calls loadActiveMissions to read saved progress into the
 * per-slot fields and, outside the main menu, redraw the rows. During play other code passes a
 * slot number from 1 to 3 to increaseMissionProgress and completeMission. Completing the third
 * slot advances lastMissionSet, fixes that set's reward and chains notification coroutines that
 * pay the reward and can slide the next set in through LoadNewMissions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MissionManager : MonoBehaviour {
	/// <summary>
	/// Supplies the ShopItemManager that receives the gem part of a set reward.
	/// </summary>
	public GameObject shopItemManager;
	private ShopItemManager _scriptShopItemManager;

	/// <summary>
	/// Supplies the LevelManager used for magic points, the level reported to analytics and the
	/// level-up check before loading a new set.
	/// </summary>
	public GameObject Level;
	private LevelManager _scriptLevelManager;

	/// <summary>
	/// When true, Awake skips caching the row labels and Start does not redraw rows, so methods
	/// that write those labels need this to be false.
	/// </summary>
	public bool isMainMenu;
	/// <summary>
	/// Set by OpenPanelMissions and cleared by ClosePanelMissions; completion code reads it to lock
	/// the close button and to decide whether to slide in the next set.
	/// </summary>
	public bool MissionWindowIsOpen;
	/// <summary>
	/// Guards showNotificationAllMissionsCompleted so that two single-mission notifications
	/// finishing after the set is done start it only once.
	/// </summary>
	private bool isAnimating;

	/// <summary>
	/// Number of mission sets already finished, kept under the "lastMissionSet" key. The set being
	/// played is one past this value.
	/// </summary>
	private int lastMissionSet;
	/// <summary>
	/// Reward for the set just finished, read from the GlobalVars arrays at index lastMissionSet -
	/// 1, and set back to 0 once it has been paid out.
	/// </summary>
	public int missionSetRewardPoints;
	public int missionSetRewardGems;
	/// <summary>
	/// Copied from completeMission's animateRewards so the reward coroutine, which runs seconds
	/// later, knows whether to pay out.
	/// </summary>
	private bool canAnimateRewards;

	/// <summary>
	/// A slot stays active from loading until its checkmark has been shown. loadActiveMissions
	/// clears it for missions already saved as done, so animateCompletedMissions only animates
	/// missions finished since the last load.
	/// </summary>
	public bool mission1Active, mission2Active, mission3Active;
	/// <summary>
	/// True once the slot's mission is saved as done. All three true marks the set as finished.
	/// </summary>
	public bool completedMission1, completedMission2, completedMission3;

	/// <summary>
	/// Target copied from the active mission, or 0 when that mission has no target.
	/// </summary>
	public float mission1Target, mission2Target, mission3Target;
	/// <summary>
	/// Progress built up by increaseMissionProgress and restored from the "mission{id}done" key.
	/// </summary>
	public float mission1TargetAmountDone, mission2TargetAmountDone, mission3TargetAmountDone;

	public GameObject PanelMissions;
	public GameObject WindowMissions;
	public GameObject DraggablePanelMissions;
	public GameObject buttonMissionsClose;
	public GameObject txtMissionsMaxLevel;
	public GameObject pauseTxtMissionsMaxLevel;

	public GameObject Mission1, Mission2, Mission3;
	public GameObject Mission1btnSkip, Mission2btnSkip, Mission3btnSkip;
	public GameObject Mission1Checkmark, Mission2Checkmark, Mission3Checkmark;
	public GameObject Mission1Number, Mission2Number, Mission3Number;
	
	/// <summary>
	/// Skip buttons for each slot; updateMissionGameObjects gives them the mission id and price,
	/// and animateCompletedMissions disables them.
	/// </summary>
	private btnGeneral _scriptMission1btnSkip;
	private btnGeneral _scriptMission2btnSkip;
	private btnGeneral _scriptMission3btnSkip;

	/* missions */
	private UILabel Mission1ButtonTxtPrice;
	private UILabel Mission1ButtonTxtSkip;
	private UILocalize Mission1TxtDescription;
	private UILabel Mission1TxtTarget;

	private UILabel Mission2ButtonTxtPrice;
	private UILabel Mission2ButtonTxtSkip;
	private UILocalize Mission2TxtDescription;
	private UILabel Mission2TxtTarget;

	private UILabel Mission3ButtonTxtPrice;
	private UILabel Mission3ButtonTxtSkip;
	private UILocalize Mission3TxtDescription;
	private UILabel Mission3TxtTarget;


	/* Pause missions */
	public GameObject PauseMission1, PauseMission2, PauseMission3;
	public GameObject PauseMission1Checkmark, PauseMission2Checkmark, PauseMission3Checkmark;
	public GameObject PauseMission1Number, PauseMission2Number, PauseMission3Number;

	private UILocalize PauseMission1TxtDescription;
	private UILabel PauseMission1TxtTarget;

	private UILocalize PauseMission2TxtDescription;
	private UILabel PauseMission2TxtTarget;

	private UILocalize PauseMission3TxtDescription;
	private UILabel PauseMission3TxtTarget;

	/* notification */
	public GameObject PanelMissionComplete;
	public GameObject GroupOneMissionComplete, GroupAllMissionsComplete;
	public UILocalize GroupMissionCompleteTxtDescription;
	public UILabel GroupAllMissionsCompleteTxtReward;

	/// <summary>
	/// Full catalog, located by position: set n takes entries (n - 1) * 3 through (n - 1) * 3 + 2.
	/// </summary>
	public List<Mission> missions = new List<Mission>();
	/// <summary>
	/// The three missions of the current set, replaced by a new GetRange result whenever
	/// initActiveMissions finds a set to play.
	/// </summary>
	public List<Mission> activeMissions = new List<Mission>();

	private void Awake() {
		_scriptShopItemManager = shopItemManager.GetComponent<ShopItemManager>();
		_scriptLevelManager = Level.GetComponent<LevelManager>();

		// Must run before initActiveMissions at the end of Awake, which reads lastMissionSet to
		// choose the set.
		initValues();

		/* initialize missions */
		missions.Add(
			new Mission {
				id = 1,
				level = 1,
				price = 200
				});
		// Entries have to stay in level order with exactly three per level, because sets are found
		// by position and not by the level field. A target left unset is 0, which means the
		// mission keeps no counter. showTarget makes the rows show the remaining amount, for
		// example "5 left" for id 9 before any progress.
		missions.Add(
			new Mission {
				id = 2,
				level = 1,
				price = 400,
				target = 1
			});
		missions.Add(
			new Mission {
				id = 3,
				level = 1,
				price = 800,
				target = 1
			});

		missions.Add(
			new Mission {
				id = 4,
				level = 2,
				price = 400
				});
		missions.Add(
			new Mission {
				id = 5,
				level = 2,
				price = 800,
				target = 1
			});
		missions.Add(
			new Mission {
				id = 6,
				level = 2,
				price = 1600,
				target = 12
			});

		missions.Add(
			new Mission {
				id = 7,
				level = 3,
				price = 600
			});
		missions.Add(
			new Mission {
				id = 8,
				level = 3,
				price = 1200,
				target = 5000
			});
		missions.Add(
			new Mission {
				id = 9,
				level = 3,
				price = 2400,
				target = 5,
				showTarget = true
			});

		missions.Add(
			new Mission {
				id = 10,
				level = 4,
				price = 800
			});
		missions.Add(
			new Mission {
				id = 11,
				level = 4,
				price = 1600,
				target = 1
			});
		missions.Add(
			new Mission {
				id = 12,
				level = 4,
				price = 3200,
				target = 20000,
				showTarget = true
			});

		missions.Add(
			new Mission {
				id = 13,
				level = 5,
				price = 1000,
				target = 1
			});
		missions.Add(
			new Mission {
				id = 14,
				level = 5,
				price = 2000,
			});
		missions.Add(
			new Mission {
				id = 15,
				level = 5,
				price = 4000,
				target = 20,
				showTarget = true
			});

		missions.Add(
			new Mission {
				id = 16,
				level = 6,
				price = 1200,
				target = 50,
				showTarget = true
			});
		missions.Add(
			new Mission {
				id = 17,
				level = 6,
				price = 2400,
				target = 1
			});
		missions.Add(
			new Mission {
				id = 18,
				level = 6,
				price = 4800,
				target = 25000
			});

		missions.Add(
			new Mission {
				id = 19,
				level = 7,
				price = 1400,
				target = 30
			});
		missions.Add(
			new Mission {
				id = 20,
				level = 7,
				price = 2800
			});
		missions.Add(
			new Mission {
				id = 21,
				level = 7,
				price = 5600,
				target = 100000,
				showTarget = true
			});

		missions.Add(
			new Mission {
				id = 22,
				level = 8,
				price = 1600
			});
		missions.Add(
			new Mission {
				id = 23,
				level = 8,
				price = 3200
			});
		missions.Add(
			new Mission {
				id = 24,
				level = 8,
				price = 6400,
				target = 50,
				showTarget = true
			});

		missions.Add(
			new Mission {
				id = 25,
				level = 9,
				price = 1800
			});
		missions.Add(
			new Mission {
				id = 26,
				level = 9,
				price = 3600,
				target = 75,
				showTarget = true
			});
		missions.Add(
			new Mission {
				id = 27,
				level = 9,
				price = 7200,
				target = 50000
			});

		missions.Add(
			new Mission {
				id = 28,
				level = 10,
				price = 2000
			});
		missions.Add(
			new Mission {
				id = 29,
				level = 10,
				price = 4000
			});
		missions.Add(
			new Mission {
				id = 30,
				level = 10,
				price = 8000,
				target = 500000,
				showTarget = true
			});

		missions.Add(
			new Mission {
				id = 31,
				level = 11,
				price = 2200,
				target = 5
			});
		missions.Add(
			new Mission {
				id = 32,
				level = 11,
				price = 4400,
				target = 50000
			});
		missions.Add(
			new Mission {
				id = 33,
				level = 11,
				price = 8800,
				target = 250,
				showTarget = true
			});

		missions.Add(
			new Mission {
				id = 34,
				level = 12,
				price = 2400,
				target = 250,
				showTarget = true
			});
		missions.Add(
			new Mission {
				id = 35,
				level = 12,
				price = 4800
			});
		missions.Add(
			new Mission {
				id = 36,
				level = 12,
				price = 9600,
				target = 150000
			});

		missions.Add(
			new Mission {
				id = 37,
				level = 13,
				price = 2600,
				target = 5
			});
		missions.Add(
			new Mission {
				id = 38,
				level = 13,
				price = 5200,
				target = 2
			});
		missions.Add(
			new Mission {
				id = 39,
				level = 13,
				price = 10400,
				target = 2500000,
				showTarget = true
			});

		missions.Add(
			new Mission {
				id = 40,
				level = 14,
				price = 2800
			});
		missions.Add(
			new Mission {
				id = 41,
				level = 14,
				price = 5600,
				target = 10,
			});
		missions.Add(
			new Mission {
				id = 42,
				level = 14,
				price = 11200,
				target = 500,
				showTarget = true
			});

		missions.Add(
			new Mission {
				id = 43,
				level = 15,
				price = 3000
			});
		missions.Add(
			new Mission {
				id = 44,
				level = 15,
				price = 6000,
				target = 750,
				showTarget = true
			});
		missions.Add(
			new Mission {
				id = 45,
				level = 15,
				price = 12000,
				target = 500000
			});

		if (!isMainMenu) {
			// Each lookup goes by child path under the row, so renaming "button-skip",
			// "txt-price", "txt-skip", "txt-description" or "txt-target" in the scene breaks this
			// step.
			_scriptMission1btnSkip = Mission1btnSkip.GetComponent<btnGeneral>();
			_scriptMission2btnSkip = Mission2btnSkip.GetComponent<btnGeneral>();
			_scriptMission3btnSkip = Mission3btnSkip.GetComponent<btnGeneral>();

			/* missions */
			Mission1ButtonTxtPrice = Mission1.transform.Find("button-skip/txt-price").GetComponent<UILabel>();
			Mission1ButtonTxtSkip = Mission1.transform.Find("button-skip/txt-skip").GetComponent<UILabel>();
			Mission1TxtDescription = Mission1.transform.Find("txt-description").GetComponent<UILocalize>();
			Mission1TxtTarget = Mission1.transform.Find("txt-target").GetComponent<UILabel>();


			/* pause missions */
			PauseMission1TxtDescription = PauseMission1.transform.Find("txt-description").GetComponent<UILocalize>();
			PauseMission1TxtTarget = PauseMission1.transform.Find("txt-target").GetComponent<UILabel>();


			/* missions */
			Mission2ButtonTxtPrice = Mission2.transform.Find("button-skip/txt-price").GetComponent<UILabel>();
			Mission2ButtonTxtSkip = Mission2.transform.Find("button-skip/txt-skip").GetComponent<UILabel>();
			Mission2TxtDescription = Mission2.transform.Find("txt-description").GetComponent<UILocalize>();
			Mission2TxtTarget = Mission2.transform.Find("txt-target").GetComponent<UILabel>();


			/* pause missions */
			PauseMission2TxtDescription = PauseMission2.transform.Find("txt-description").GetComponent<UILocalize>();
			PauseMission2TxtTarget = PauseMission2.transform.Find("txt-target").GetComponent<UILabel>();


			/* missions */
			Mission3ButtonTxtPrice = Mission3.transform.Find("button-skip/txt-price").GetComponent<UILabel>();
			Mission3ButtonTxtSkip = Mission3.transform.Find("button-skip/txt-skip").GetComponent<UILabel>();
			Mission3TxtDescription = Mission3.transform.Find("txt-description").GetComponent<UILocalize>();
			Mission3TxtTarget = Mission3.transform.Find("txt-target").GetComponent<UILabel>();


			/* pause missions */
			PauseMission3TxtDescription = PauseMission3.transform.Find("txt-description").GetComponent<UILocalize>();
			PauseMission3TxtTarget = PauseMission3.transform.Find("txt-target").GetComponent<UILabel>();
		}
		// Has to come after the catalog is built, since GetRange reads from it.
		initActiveMissions();
	}

	private void Start() {
		if (!isMainMenu) {
			// Only the game scene redraws rows, because the label references are left unset in the
			// main menu.
			loadActiveMissions(true);
		} else {
			loadActiveMissions(false);
		}
	}

	/// <summary>
	/// A missing key leaves lastMissionSet at 0, so a new player starts at set 1.
	/// </summary>
	public void initValues() {
		lastMissionSet = 0;
		if (ES2.Exists("lastMissionSet")) {
			lastMissionSet = ES2.Load<int>("lastMissionSet");
		}
	}

	public void initActiveMissions() {
		int activeMissionSet = getActiveMissionSet();
		if (activeMissionSet != -1) {
			// If lastMissionSet is 4, the active set is 5, start is 12, and the slots get ids 13,
			// 14 and 15. When the result is -1, activeMissions keeps its previous contents.
			int start = (activeMissionSet - 1) * 3;
			activeMissions = missions.GetRange(start, 3);
		}
	}

	public int getActiveMissionSet() {
		// Returns -1 once every set is done; otherwise returns the count of finished sets plus
		// one, so 0 finished sets gives set 1.
		int activeMissionSet = lastMissionSet < GlobalVars.MAX_MISSION_SETS ? lastMissionSet + 1 : -1;
		return activeMissionSet;
	}

	/// <summary>
	/// Maps a set number and a slot from 1 to 3 to a catalog id, for example set 2 with slot 3
	/// gives id 6. It returns -1 when the set is above the maximum or the slot is not 1 to 3.
	/// </summary>
	public int getMissionId(int missionSet, int mission) {
		int missionId = -1;
		if (missionSet <= GlobalVars.MAX_MISSION_SETS) {
			// missionSet must be at least 1, since GetRange throws for a negative start index.
			int start = (missionSet - 1) * 3;
			List<Mission> tempMissions = missions.GetRange(start, 3);
			switch (mission) {
				case 1:
					missionId = tempMissions[0].id;
					break;
				case 2:
					missionId = tempMissions[1].id;
					break;
				case 3:
					missionId = tempMissions[2].id;
					break;
			}
		}
		return missionId;
	}
	
	/// <summary>
	/// True only for a slot that is still active and not yet completed. Any slot number other than
	/// 1 to 3 gives false.
	/// </summary>
	public bool canMissionBeCompleted(int mission) {
		bool returnValue = false;
		switch (mission) {
			case 1:
				if (mission1Active && !completedMission1) { returnValue = true; }
				break;
			case 2:
				if (mission2Active && !completedMission2) { returnValue = true; }
				break;
			case 3:
				if (mission3Active && !completedMission3) { returnValue = true; }
				break;
		}
		return returnValue;
	}

	/**
	 * save the lastMissionSet and add the reward of the lastMissionSet to the missionSetReward variables
	 */
	public void setLastMissionSet(int newMissionSet, bool initNewMissions) {
		// Set numbers above the maximum are ignored. newMissionSet must be at least 1, because the
		// reward arrays are indexed at newMissionSet - 1.
		if (newMissionSet <= GlobalVars.MAX_MISSION_SETS) {
			lastMissionSet = newMissionSet;
			ES2.Save(lastMissionSet, "lastMissionSet");

			missionSetRewardPoints = GlobalVars.MISSIONSET_REWARD_MAGICPOINTS[lastMissionSet - 1];
			missionSetRewardGems = GlobalVars.MISSIONSET_REWARD_GEMS[lastMissionSet - 1];
			// Passing false saves the set and its reward but leaves activeMissions on the old set.
			if (initNewMissions) {
				initActiveMissions();
			}
		}
	}

	/// <summary>
	/// Rebuilds the per-slot state from saved data for the current set. When every set is done it
	/// leaves the fields as they are but can still redraw, which then shows the max-level text.
	/// </summary>
	public void loadActiveMissions(bool updateGameObjects) {

		int activeMissionSet = getActiveMissionSet();

		if (activeMissionSet != -1) {
			initActiveMissions();

			// Clears leftovers from the previous set first, because LoadNewMissions calls this
			// again after a set change.
			mission1Target = mission2Target = mission3Target = 0;
			mission1TargetAmountDone = mission2TargetAmountDone = mission3TargetAmountDone = 0;
			mission1Active = mission2Active = mission3Active = true;
			completedMission1 = completedMission2 = completedMission3 = false;

			for (int i = 0; i < activeMissions.Count; i++) {

				float currentMissionStatus = 0;
				// A saved status of exactly 1 means completed. A missing key reads as 0, and that
				// value or any other counts as in progress.
				if (ES2.Exists("mission"+ activeMissions[i].id)) {
					currentMissionStatus = ES2.Load<float>("mission" + activeMissions[i].id);
				}

				// if mission is already done
				if (currentMissionStatus == 1) {
					switch (i) {
						case 0:
							mission1Active = false;
							completedMission1 = true;
							break;
						case 1:
							mission2Active = false;
							completedMission2 = true;
							break;
						case 2:
							mission3Active = false;
							completedMission3 = true;
							break;
						default:
							break;
					}
				// if mission is in progress
				} else {
					switch (i) {
						case 0:
							mission1Active = true;
							completedMission1 = false;
							mission1TargetAmountDone = ES2.Exists("mission" + activeMissions[i].id + "done") ? ES2.Load<float>("mission" + activeMissions[i].id + "done") : 0;
							// Missions without a target keep 0 from the reset above.
							if (activeMissions[i].target > 0) {
								mission1Target = activeMissions[i].target;
							}
							break;
						case 1:
							mission2Active = true;
							completedMission2 = false;
							mission2TargetAmountDone = ES2.Exists("mission" + activeMissions[i].id + "done") ? ES2.Load<float>("mission" + activeMissions[i].id + "done") : 0;
							if (activeMissions[i].target > 0) {
								mission2Target = activeMissions[i].target;
							}
							break;
						case 2:
							mission3Active = true;
							completedMission3 = false;
							mission3TargetAmountDone = ES2.Exists("mission" + activeMissions[i].id + "done") ? ES2.Load<float>("mission" + activeMissions[i].id + "done") : 0;
							if (activeMissions[i].target > 0) {
								mission3Target = activeMissions[i].target;
							}
							break;
					}
				}
			}
		}

		// Skipped in the main menu, where the row labels were never looked up.
		if (updateGameObjects) {
			updateMissionGameObjects();
		}
	}

	/// <summary>
	/// Returns the field itself, not a copy. initActiveMissions replaces the list on a set change,
	/// so a reference held from before keeps pointing at the old three missions.
	/// </summary>
	public List<Mission> getActiveMissions() {
		return activeMissions;
	}

	/// <summary>
	/// Adds progress to the slot's running total, saves it and refreshes the remaining-count label.
	/// It does not check the target or complete the mission. The slot must be 1 to 3, since it also
	/// indexes activeMissions.
	/// </summary>
	public void increaseMissionProgress(int mission, float progress) {

		int id = mission - 1;
		float missionTargetAmountDone = 0;
		switch (mission) {
			case 1:
				mission1TargetAmountDone += progress;
				missionTargetAmountDone = mission1TargetAmountDone;
				break;
			case 2:
				mission2TargetAmountDone += progress;
				missionTargetAmountDone = mission2TargetAmountDone;
				break;
			case 3:
				mission3TargetAmountDone += progress;
				missionTargetAmountDone = mission3TargetAmountDone;
				break;
		}
		
		// Saves the running total, not the increment, because loadActiveMissions reads this key
		// back as the amount done.
		ES2.Save(missionTargetAmountDone, "mission" + activeMissions[id].id + "done");

		if (activeMissions[id].showTarget) {
			switch (mission) {
				case 1:
					// For a target of 50 with 20 done, the text becomes "30" followed by the
					// localized "left". It is written to both the main row and the pause row.
					string text = (activeMissions[0].target - mission1TargetAmountDone) + " " + Localization.Localize("left");
					PauseMission1TxtTarget.text = text;
					Mission1TxtTarget.text = text;
					break;
				case 2:
					string text2 = (activeMissions[1].target - mission2TargetAmountDone) + " " + Localization.Localize("left");
					PauseMission2TxtTarget.text = text2;
					Mission2TxtTarget.text = text2;
					break;
				case 3:
					string text3 = (activeMissions[2].target - mission3TargetAmountDone) + " " + Localization.Localize("left");
					PauseMission3TxtTarget.text = text3;
					Mission3TxtTarget.text = text3;
					break;
			}
		}
	}

	/// <summary>
	/// Marks a slot from 1 to 3 as done, updates both copies of its row and, when this finishes the
	/// set, advances lastMissionSet and fixes the reward. A notification coroutine is always
	/// started at the end.
	/// </summary>
	public void completeMission(int mission, bool animateRewards, bool animateCheckmark) {

		canAnimateRewards = animateRewards;
		int id = mission - 1;
		// Saved as 1f to match the completion check in loadActiveMissions.
		ES2.Save(1f, "mission" + activeMissions[id].id);
		// Reports the set as lastMissionSet + 1, the set being played, because the counter has not
		// been advanced yet.
		Plugin.sendFlurry("Mission_Complete", new Dictionary<string, string> () { {"Level", _scriptLevelManager.generalLevel.ToString()}, {"Mission set", (lastMissionSet + 1).ToString()}, {"Id", activeMissions[id].id.ToString()} });

		switch (mission) {
			case 1:
				completedMission1 = true;

				/* main game */
				Mission1Number.SetActive(false);
				PauseMission1Number.SetActive(false);

				Mission1btnSkip.SetActive(false);

				// Clears the remaining-count text, since a finished mission shows a checkmark
				// instead.
				Mission1TxtTarget.text = PauseMission1TxtTarget.text = string.Empty;

				PauseMission1Checkmark.SetActive(true);

				// When animating, the checkmark is enabled by the animation itself.
				if (animateCheckmark) {
					ActiveAnimation.Play(Mission1Checkmark.animation, "animCheckmark", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
				} else {
					Mission1Checkmark.SetActive(true);
				}

				
				break;
			case 2:
				completedMission2 = true;

				/* main game */
				Mission2Number.SetActive(false);
				PauseMission2Number.SetActive(false);

				Mission2btnSkip.SetActive(false);

				Mission2TxtTarget.text = PauseMission2TxtTarget.text = string.Empty;

				PauseMission2Checkmark.SetActive(true);

				if (animateCheckmark) {
					ActiveAnimation.Play(Mission2Checkmark.animation, "animCheckmark", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
				} else {
					Mission2Checkmark.SetActive(true);
				}
				break;
			case 3:
				completedMission3 = true;

				/* main game */
				Mission3Number.SetActive(false);
				PauseMission3Number.SetActive(false);

				Mission3btnSkip.SetActive(false);

				Mission3TxtTarget.text = PauseMission3TxtTarget.text = string.Empty;

				PauseMission3Checkmark.SetActive(true);

				if (animateCheckmark) {
					ActiveAnimation.Play(Mission3Checkmark.animation, "animCheckmark", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
				} else {
					Mission3Checkmark.SetActive(true);
				}
				break;
		}

		// Runs for whichever slot completes last, in any order.
		if (completedMission1 && completedMission2 && completedMission3) {
			if (MissionWindowIsOpen) {
				// Locked while rewards play; LoadNewMissions unlocks it at its end.
				buttonMissionsClose.GetComponent<UIButton>().isEnabled = false;
			}
			// Capped, so completing missions at the maximum does not push the counter past it.
			if (lastMissionSet < GlobalVars.MAX_MISSION_SETS ) {
				lastMissionSet++;
			}

			ES2.Save(lastMissionSet, "lastMissionSet");
			Plugin.sendFlurry("Mission_Set_Complete", new Dictionary<string, string> () { {"Level", _scriptLevelManager.generalLevel.ToString()}, {"Mission set", lastMissionSet.ToString()} });

			// After finishing set 5 the counter is 5, so index 4 of each reward array gives the
			// reward for set 5.
			missionSetRewardPoints = GlobalVars.MISSIONSET_REWARD_MAGICPOINTS[lastMissionSet - 1];
			missionSetRewardGems = GlobalVars.MISSIONSET_REWARD_GEMS[lastMissionSet - 1];
		}

		// Called for each completion, so several can overlap. isAnimating keeps the follow-up from
		// running twice.
		StartCoroutine(showNotificationMissionCompleted(mission));

	}

	/// <summary>
	/// Shows the single-mission banner with the mission's localized description, keeps it up for
	/// the clip length plus 2 seconds and then plays it in reverse. It then chains the all-complete
	/// banner if the set is finished.
	/// </summary>
	public IEnumerator showNotificationMissionCompleted(int completedMission) {
		NGUITools.SetActive(PanelMissionComplete, true);
		NGUITools.SetActive(GroupAllMissionsComplete, false);
		NGUITools.SetActive(GroupOneMissionComplete, true);

		// Description keys follow the pattern "mission{id}txt", the same pattern the rows use.
		GroupMissionCompleteTxtDescription.key = "mission" + activeMissions[completedMission - 1].id + "txt";
		GroupMissionCompleteTxtDescription.Localize();

		ActiveAnimation.Play(PanelMissionComplete.animation, "animMissionCompleted", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
		yield return new WaitForSeconds(PanelMissionComplete.animation.clip.length + 2);

		ActiveAnimation.Play(PanelMissionComplete.animation, "animMissionCompleted", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);

		// check if all missions are complete and if it is not still showing all missions complete
		if (completedMission1 && completedMission2 && completedMission3 && !isAnimating) {
			isAnimating = true;
			// Started by name. isAnimating is cleared only when that coroutine ends, so the guard
			// holds during all the reward steps.
			StartCoroutine("showNotificationAllMissionsCompleted");
		}
	}

	/// <summary>
	/// Shows the set-complete banner with the reward amounts. If rewards may be animated, it then
	/// pays magic points and gems and can move to the next set.
	/// </summary>
	public IEnumerator showNotificationAllMissionsCompleted() {
		NGUITools.SetActive(PanelMissionComplete, true);
		NGUITools.SetActive(GroupOneMissionComplete, false);
		NGUITools.SetActive(GroupAllMissionsComplete, true);

		// Points come first and gems second, each after the marker the labels use.
		GroupAllMissionsCompleteTxtReward.text = "[%]" + missionSetRewardPoints + " [*]" + missionSetRewardGems;

		ActiveAnimation.Play(PanelMissionComplete.animation, "animMissionCompleted", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
		yield return new WaitForSeconds(PanelMissionComplete.animation.clip.length + 2);

		ActiveAnimation.Play(PanelMissionComplete.animation, "animMissionCompleted", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);

		// animate the rewards
		if (canAnimateRewards) {
			// Points are added before the count-up so the saved total is right even while the
			// animation runs.
			_scriptLevelManager.addMagicPoints(missionSetRewardPoints);

			yield return new WaitForSeconds(0.25f);
			// yield return on the nested coroutine waits for the whole count-up before gems are
			// given.
			yield return StartCoroutine(_scriptLevelManager.animateMagicPointIncrease((ulong)missionSetRewardPoints, true, false));
			// Zeroed after payment so a later display cannot pay the same reward twice.
			missionSetRewardPoints = 0;

			_scriptShopItemManager.addGems(missionSetRewardGems, true);
			missionSetRewardGems = 0;

			// only load new set if window open and level not increasing
			if (MissionWindowIsOpen && !_scriptLevelManager.playerLeveledUp) {
				// Started by name. The slide-out and slide-in then run while this coroutine
				// finishes.
				StartCoroutine("LoadNewMissions");
			}
		}
		isAnimating = false;
	}

	/**
	 * updates the values and hides the mission rows that are completed
	 */
	private void updateMissionGameObjects() {
		// At the maximum there is no set to show, so the list and the pause rows are hidden and
		// the max-level text is shown. activeMissions is not read in this branch.
		if (lastMissionSet == GlobalVars.MAX_MISSION_SETS) {
			NGUITools.SetActive(DraggablePanelMissions, false);
			NGUITools.SetActive(txtMissionsMaxLevel, true);

			NGUITools.SetActive(PauseMission1, false);
			NGUITools.SetActive(PauseMission2, false);
			NGUITools.SetActive(PauseMission3, false);

			NGUITools.SetActive(pauseTxtMissionsMaxLevel, true);
		} else {
			/* main game */
			Mission1ButtonTxtPrice.text = "[*]" + activeMissions[0].price;
			Mission1ButtonTxtSkip.text = Localization.Localize("Skip");
			// One description key is shared by the main row and the pause row, so both show the
			// same localized text.
			Mission1TxtDescription.key = PauseMission1TxtDescription.key = "mission" + activeMissions[0].id + "txt";
			Mission1TxtDescription.Localize();
			PauseMission1TxtDescription.Localize();

			// Cleared first, so only an unfinished mission with showTarget ends up with a count.
			Mission1TxtTarget.text = PauseMission1TxtTarget.text = string.Empty;

			// Gives the skip button the id and price of the mission now in this slot, so skipping
			// acts on the current set.
			_scriptMission1btnSkip.magictrickId = activeMissions[0].id;
			_scriptMission1btnSkip.magictrickPrice = activeMissions[0].price;

			if (completedMission1) {
				Mission1Checkmark.SetActive(true);
				Mission1Number.SetActive(false);

				Mission1btnSkip.SetActive(false);

				PauseMission1Checkmark.SetActive(true);
				PauseMission1Number.SetActive(false);
			} else {
				Mission1Checkmark.SetActive(false);
				Mission1Number.SetActive(true);

				Mission1btnSkip.SetActive(true);

				PauseMission1Checkmark.SetActive(false);
				PauseMission1Number.SetActive(true);

				if (activeMissions[0].showTarget) {
					// Worked out from the catalog target, not mission1Target, for example 250 -
					// 100 gives "150 left".
					Mission1TxtTarget.text = PauseMission1TxtTarget.text = (activeMissions[0].target - mission1TargetAmountDone) + " " + Localization.Localize("left");
				}
			}

			/* main game */
			Mission2ButtonTxtPrice.text = "[*]" + activeMissions[1].price;
			Mission2ButtonTxtSkip.text = Localization.Localize("Skip");
			Mission2TxtDescription.key = PauseMission2TxtDescription.key = "mission" + activeMissions[1].id + "txt";
			Mission2TxtDescription.Localize();
			PauseMission2TxtDescription.Localize();

			Mission2TxtTarget.text = PauseMission2TxtTarget.text = string.Empty;

			_scriptMission2btnSkip.magictrickId = activeMissions[1].id;
			_scriptMission2btnSkip.magictrickPrice = activeMissions[1].price;

			if (completedMission2) {
				Mission2Checkmark.SetActive(true);
				Mission2Number.SetActive(false);

				Mission2btnSkip.SetActive(false);

				PauseMission2Checkmark.SetActive(true);
				PauseMission2Number.SetActive(false);
			} else {
				Mission2Checkmark.SetActive(false);
				Mission2Number.SetActive(true);

				Mission2btnSkip.SetActive(true);

				PauseMission2Checkmark.SetActive(false);
				PauseMission2Number.SetActive(true);

				if (activeMissions[1].showTarget) {
					Mission2TxtTarget.text = PauseMission2TxtTarget.text = (activeMissions[1].target - mission2TargetAmountDone) + " " + Localization.Localize("left");
				}
			}

			/* main game */
			Mission3ButtonTxtPrice.text = "[*]" + activeMissions[2].price;
			Mission3ButtonTxtSkip.text = Localization.Localize("Skip");
			Mission3TxtDescription.key = PauseMission3TxtDescription.key = "mission" + activeMissions[2].id + "txt";
			Mission3TxtDescription.Localize();
			PauseMission3TxtDescription.Localize();

			Mission3TxtTarget.text = PauseMission3TxtTarget.text = string.Empty;

			_scriptMission3btnSkip.magictrickId = activeMissions[2].id;
			_scriptMission3btnSkip.magictrickPrice = activeMissions[2].price;

			if (completedMission3) {
				Mission3Checkmark.SetActive(true);
				Mission3Number.SetActive(false);

				Mission3btnSkip.SetActive(false);

				PauseMission3Checkmark.SetActive(true);
				PauseMission3Number.SetActive(false);
			} else {
				Mission3Checkmark.SetActive(false);
				Mission3Number.SetActive(true);

				Mission3btnSkip.SetActive(true);

				PauseMission3Checkmark.SetActive(false);
				PauseMission3Number.SetActive(true);

				if (activeMissions[2].showTarget) {
					Mission3TxtTarget.text = PauseMission3TxtTarget.text = (activeMissions[2].target - mission3TargetAmountDone) + " " + Localization.Localize("left");
				}
			}
		}
	}

	/// <summary>
	/// widgetsAreStatic is turned off so the draggable list can move its widgets while the window
	/// is open.
	/// </summary>
	public void OpenPanelMissions() {
		MissionWindowIsOpen = true;
		NGUITools.SetActive(PanelMissions, true);
		DraggablePanelMissions.GetComponent<UIPanel>().widgetsAreStatic = false;
	}

	public void ClosePanelMissions()
	{
		MissionWindowIsOpen = false;
		// Turned back on when closing so the hidden list is treated as static again.
		DraggablePanelMissions.GetComponent<UIPanel>().widgetsAreStatic = true;

		// Plays the opening animation in reverse, and DisableAfterReverse hides the panel once it
		// finishes.
		ActiveAnimation.Play(PanelMissions.animation, "animBottomToCenter", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
	}

	/// <summary>
	/// After a one-second wait, checks each slot in order. A mission finished since loading plays a
	/// sound, shows its checkmark and disables its skip button, with one second between such
	/// missions. An unfinished showTarget mission only gets its main-row count refreshed. Clearing
	/// the active flag here keeps a checkmark from being animated twice.
	/// </summary>
	public IEnumerator animateCompletedMissions() {
		yield return new WaitForSeconds(1.0f);

		if (mission1Active && completedMission1) {
			mission1Active = false;
			AudioController.Play("mission-complete");
			Mission1.GetComponent<PanelItem>().animateShowCheckmark();
			_scriptMission1btnSkip.disableMission();

			yield return new WaitForSeconds(1.0f);
		} else if (mission1Active && !completedMission1 && activeMissions[0].showTarget) {
			Mission1TxtTarget.text = (activeMissions[0].target - mission1TargetAmountDone) + " " + Localization.Localize("left");
		}

		if (mission2Active && completedMission2) {
			mission2Active = false;
			AudioController.Play("mission-complete");
			Mission2.GetComponent<PanelItem>().animateShowCheckmark();
			_scriptMission2btnSkip.disableMission();

			yield return new WaitForSeconds(1.0f);
		} else if (mission2Active && !completedMission2 && activeMissions[1].showTarget) {
			Mission2TxtTarget.text = (activeMissions[1].target - mission2TargetAmountDone) + " " + Localization.Localize("left");
		}

		if (mission3Active && completedMission3) {
			mission3Active = false;
			AudioController.Play("mission-complete");
			Mission3.GetComponent<PanelItem>().animateShowCheckmark();
			_scriptMission3btnSkip.disableMission();

			yield return new WaitForSeconds(1.0f);
		} else if (mission3Active && !completedMission3 && activeMissions[2].showTarget) {
			Mission3TxtTarget.text = (activeMissions[2].target - mission3TargetAmountDone) + " " + Localization.Localize("left");
		}
	}

	/// <summary>
	/// Slides the window out, swaps in the next set or the max-level text, and slides it back in.
	/// The close button is unlocked in both cases.
	/// </summary>
	public IEnumerator LoadNewMissions() {
		AudioController.Play("swoosh");
		ActiveAnimation.Play(WindowMissions.animation, "animMissionsCenterToRight", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
		// Waits for the length of the window's default clip before changing the contents that are
		// hidden.
		yield return new WaitForSeconds(WindowMissions.animation.clip.length);

		if (lastMissionSet == GlobalVars.MAX_MISSION_SETS) {
			NGUITools.SetActive(DraggablePanelMissions, false);
			NGUITools.SetActive(txtMissionsMaxLevel, true);

			NGUITools.SetActive(PauseMission1, false);
			NGUITools.SetActive(PauseMission2, false);
			NGUITools.SetActive(PauseMission3, false);
			NGUITools.SetActive(pauseTxtMissionsMaxLevel, true);
		} else {
			// Reloads from the advanced lastMissionSet, so activeMissions and every slot field
			// switch to the new set before the window slides back in.
			loadActiveMissions(true);

			AudioController.Play("swoosh");
			ActiveAnimation.Play(WindowMissions.animation, "animMissionsLeftToCenter", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
			yield return new WaitForSeconds(WindowMissions.animation.clip.length);
		}

		// Undoes the lock that completeMission set when the set was finished.
		buttonMissionsClose.GetComponent<UIButton>().isEnabled = true;
	}
}
