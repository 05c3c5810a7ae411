/*
 * Runs a level scene from start to exit. On Start it unloads every other loaded scene, starts a
 * run in the hub or reloads the save when re-entering the same scene, raises OnLevelStart, and
 * plays an intro that holds a pause request and the Standby input layer until a delayed callback
 * releases them. Between levels it advances the run's room counter, picks the next scene from the
 * room list and level pool, and fades to it, or sends play to world-end cutscenes, credits or the
 * hub. It also builds the power, scroll and weapon offers for reward screens. It keeps coin, moon
 * shard and boss soul totals in step with HUD counters that tween toward them, and bumps
 * achievement counters along the way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using Febucci.UI;
using Renrovio;
using Renrovio.CoolUtils;
using Renrovio.CoolerTween;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// Meant to be one per scene: Awake destroys the GameObject of any copy that finds another instance
/// already registered.
/// </summary>
public class LevelManager : MonoBehaviour
{
   /// <summary>
   /// GetBiome maps the current room's world onto these. HELL is used for the challenge area, and
   /// HUB for the hub or a room counter past the last room.
   /// </summary>
   public enum Biome
   {
      WORLD1,
      WORLD2,
      WORLD3,
      HUB,
      HELL
   }

   [Serializable]
   public class LevelData
   {
      public bool isHub;
      public bool enableFight;
      public WorldData worldData;
      public LevelData(bool isHub, bool enableFight, WorldData worldData)
      {
         this.isHub = isHub;
         this.enableFight = enableFight;
         this.worldData = worldData;
      }
   }
   
   public UnityEvent OnRunStart;
   /// <summary>
   /// Invoked once from Start, after the run's level name and win/lose flags are reset and before
   /// the intro begins.
   /// </summary>
   public UnityEvent<LevelData> OnLevelStart;
   public UnityEvent<LevelData> OnLevelEnd;
   public UnityEvent OnDefeat;
   public UnityEvent OnVictory;
   public UnityEvent OnQuestProgress;
   public UnityEvent OnQuestComplete;
   public UnityEvent OnWaveFinished;
   /// <summary>
   /// Raised every time SetDisplayedCoins runs, including each step of the tween that AddCoins
   /// starts, not only once per gain.
   /// </summary>
   public UnityEvent OnAddCoins;
   public UnityEvent OnAddMoonShards;
   public UnityEvent OnAddBossSouls;
   /// <summary>
   /// Invoked at the top of every Update, before the time achievement is added.
   /// </summary>
   public UnityEvent OnUpdate;
   public LevelManagerData data;
   public bool editState;

   /// <summary>
   /// Disabled if the game is over and was won or lost.
   /// </summary>
   public bool gameOver;
   public Quest mainQuest;
   public List<Power> offeredPowers;

   /// <summary>
   /// The number the HUD shows. It is a float so it can hold the in-between values of the tween
   /// while it trails currentRun.coins.
   /// </summary>
   public float displayedCoins;
   /// <summary>
   /// AddCoins kills the previous tween before starting a new one, so only one tween writes
   /// displayedCoins at a time.
   /// </summary>
   public DG.Tweening.Tweener coinsTween;
   public float displayedMoonShards;
   public DG.Tweening.Tweener moonShardsTween;
   public float displayedBossSouls;
   public DG.Tweening.Tweener bossSoulsTween;
   public int currentWave = 0;
   public int waveCount;

   /// <summary>
   /// Count of outstanding pause requests. The game reads as paused while any are left. Example:
   /// the intro requests one and a power menu another; after the intro's RequestResume the count is
   /// 1 and the game stays paused.
   /// </summary>
   public int pauseRequested;
   public bool paused => pauseRequested > 0;
   /// <summary>
   /// True only while the Standby layer is active and InputManager reports no top layer.
   /// </summary>
   public bool standby => Managers.INPUT.activeLayers.Contains(InputManager.Layer.Standby) && Managers.INPUT.TopLayer() == null;
   /// <summary>
   /// currentRun.currentRoom is 1-based, so the current room is at index currentRoom - 1 and the
   /// next one at index currentRoom.
   /// </summary>
   public ProcDifRoom currentRoom => Managers.L.GetRooms().Get(Managers.S.currentRun.currentRoom - 1);
   public ProcDifRoom nextRoom => Managers.L.GetRooms().Get(Managers.S.currentRun.currentRoom);
   /// <summary>
   /// Any input layer on top of the combat layer counts as combat input being disabled, not only
   /// the pause or standby layers.
   /// </summary>
   public bool combatInputDisabled => Managers.INPUT.TopLayer() != Managers.INPUT.combat;
   public GameObject questCompletedFXPrefab;

   public bool isCutscene;
   public bool isCredits;
   public bool isMenuTitle;

   private static LevelManager _instance;

   public static LevelManager instance
   {
      // This lazy lookup lets callers reach the instance before Awake has run on it.
      // A destroyed instance reads as null, so the scene is searched again; a scene without one
      // (the credits) keeps the last, for CreditScroll.Finish.
      get { return _instance != null ? _instance : (_instance = FindObjectOfType<LevelManager>() ?? _instance); }
   }

   /// <summary>
   /// The first instance to wake claims the static slot. A later one sees a different instance
   /// there and destroys its whole GameObject, along with any other components on it.
   /// </summary>
   public void Awake()
   {
      if (_instance == null)
      {
         _instance = this;
      }

      if (_instance != this)
      {
         Destroy(gameObject);
      }
   }

   public void Start()
   {
      // Cutscene scenes and the title menu skip all run bookkeeping, saving and the intro.
      if (isCutscene)
      {
         return;
      }

      if (SceneManager.GetActiveScene().name == "MenuTitle")
      {
         return;
      }

      // Unloads every loaded scene except the one holding this object, so additively loaded
      // leftovers from the previous level are dropped.
      ListUtils.Except(this.GetLoadedScenes(), gameObject.scene).ForEach(s => SceneManager.UnloadSceneAsync(s));

      // Entering the hub always starts a fresh run. Re-entering the scene recorded as previous, as
      // with the reload Defeat does for the first tutorial room, reads the save again before the
      // fields below are written.
      if (Managers.B.isHub)
      {
         RunStart();
      }
      else if (Managers.S.previousScene == SceneManager.GetActiveScene().name)
      {
	      Managers.S.Load();
      }

      AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.REACH_LEVEL, Managers.S.currentRun.currentRoom);

      Managers.S.currentRun.currentLevel = SceneManager.GetActiveScene().name;
      Managers.S.currentRun.currentLevelIsLose = false;
      Managers.S.currentRun.currentLevelIsWin = false;

      OnLevelStart.Invoke(new LevelData(Managers.B.isHub, Managers.B.enableFight, Managers.B.world));

      // Starting coins are granted only in room 1 with zero coins. A reload of room 1 after coins
      // were picked up therefore does not grant them again.
      if (Managers.S.save.currentRun.currentRoom == 1 && Managers.S.currentRun.coins == 0)
      {
	      AddCoins(Managers.S.save.coinsAtRunStart);
      }
      
      // Saves after the level name, flags and starting coins are set, so a reload resumes from
      // this point.
      Managers.S.Save();
      Managers.MUSIC.OnSceneStart();
      LevelIntroSequence();

      PowerUtilsPlayer.OnLevelStart();
   }

   public void RequestPause()
   {
      pauseRequested++;
   }

   /// <summary>
   /// force drops every outstanding request at once. Otherwise one request is released and the
   /// count is floored at 0, so an extra resume cannot leave a negative count that would swallow
   /// the next RequestPause.
   /// </summary>
   public void RequestResume(bool force = false)
   {
      if (force)
      {
	      pauseRequested = 0;
      }
      else
      {
	      pauseRequested = Math.Max(0, pauseRequested - 1);
      }
   }

   /// <summary>
   /// Takes one pause request and turns on the Standby layer, then black screen, hidden HUD, camera
   /// zoom and hero intro animation. LateStart runs two frames later, and the delayed callback
   /// below undoes the HUD hiding, Standby and pause.
   /// </summary>
   public void LevelIntroSequence()
   {
      // Removes itself when it first runs, so each AddListener below yields one call that restores
      // the hero animator to normal speed.
      void OnAnimEnd()
      {
	      Managers.HERO.OnIntroSequenceEnd.RemoveListener(OnAnimEnd);
	      Managers.HERO.animator.speed = 1f;
      }

      this.RequestPause();
      Managers.INPUT.SetLayerActive(InputManager.Layer.Standby, true);
		Managers.UI.transition.SetToBlack();
      Managers.UI.hUD.Hide(false);
      Managers.CAM.IntroZoom();
      Managers.HERO.OnIntroSequenceEnd.AddListener(OnAnimEnd);
      Managers.HERO.IntroSequenceAnim();
      
      // LateStart runs while the screen is still black from SetToBlack, and it ends by fading that
      // black out.
      DelayUtils.WaitForFrames(this, 2, LateStart);

      DelayUtils.Wait(this, 1, () =>
		{
			Managers.UI.hUD.Show(false);
			Managers.INPUT.SetLayerActive(InputManager.Layer.Standby, false);
			// Releases the single request taken at the top of this method. Other pause requests
			// still outstanding keep the game paused.
			RequestResume();
      });
   }

   /// <summary>
   /// Equips the default weapon only when weapons are enabled, outside the hub, and when the hero
   /// has no weapon yet. The HUD counters are then set straight to the stored totals, with no
   /// tween, so a new level never animates from stale values.
   /// </summary>
   public void LateStart()
   {
      if (Managers.L.data.enableWeapons && !Managers.B.isHub && Managers.HERO.player.currentWeapon == null)
      {
         Managers.B.defaultWeapon.Equip();
      }

      SetDisplayedCoins(Managers.S.currentRun.coins);
      SetDisplayedMoonShards(Managers.S.save.moonShards);
      SetDisplayedBossSouls(Managers.S.save.bossSouls);
      InitQuests();

      // Activate black screen means the first load (no fade in) of the run, we can remove the black screen.
      Managers.UI.transition.FadeOut();
   }

   /// <summary>
   /// Called once by the hub at the start of a Run.
   /// </summary>
   public void RunStart()
   {
	   // Listeners of OnRunStart are invoked before Managers.S.NewRun and the hub upgrade
	   // recompute in this method.
	   OnRunStart.Invoke();
      Managers.S.NewRun();
      AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.STARTED_RUNS);
      Managers.S.save.RecomputeAllHubUpgrades();

      // The saved unlocked tags are copied into the run. Every picker below drops powers whose
      // ignoreWithTag shares a tag with this list.
      Managers.S.currentRun.powerUnlockedTags.AddRange(Managers.S.save.unlockedTags);
   }

   public void Update()
   {
      OnUpdate.Invoke();
      // Adds the frame time in milliseconds through MathUtils.Round. A frame of 0.0167 s gives
      // 16.7 before rounding.
      AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.SPEND_MILLISECONDS, MathUtils.Round(Time.deltaTime * 1000));
      if (Managers.UI?.cheatControls != null)
      {
         Managers.UI?.cheatControls?.ExternalUpdate();
      }
   }

   public void FinishWave()
   {
      currentWave++;
      OnWaveFinished.Invoke();
   }

   /// <summary>
   /// The post-process weight heads to 0 over 2, and the chosen power's AfterRewardActivation runs
   /// at once. Only after the delay are the PowerSelect layer turned off, one pause request
   /// released and OnClosePowersMenu raised.
   /// </summary>
   public void ClosePowersMenu(Power selectedPower = null)
   {
   	Managers.CAM.SetCardPostProcessWeightTo(0, 2);
		selectedPower?.AfterRewardActivation();
   	
      DelayUtils.Wait(this, 1, () =>
      {
         Managers.INPUT.SetLayerActive(InputManager.Layer.PowerSelect, false);
         RequestResume();
         Managers.UI.OnClosePowersMenu.Invoke();
      });
   }

   /// <summary>
   /// The type of the first offered power picks the pool: scrolls and minor powers go through
   /// PowerUtilsPlayer.Pick with 999 as the limit, weapons through RandomWeapons for 3. An empty
   /// offer or any other type yields an empty list. The current offer is passed as the exclusion
   /// list, so fresh picks avoid it.
   /// </summary>
   public List<Power> GetPowersList(List<Power.PowerQuality> qualities = null)
   {
      // A missing list, or one with fewer than three entries, is replaced by three Common
      // qualities.
      if (qualities == null || qualities.Count < 3)
      {
	      qualities = ListUtils.GenerateList(3, () => Power.PowerQuality.Common);
      }

      if (offeredPowers.IsEmpty())
      {
         return new List<Power>();
      }
      
      if (offeredPowers[0].type == Power.Type.Scroll)
      {
         return PowerUtilsPlayer.Pick(Managers.L.RandomScrollsAndUpgradable(999, offeredPowers), qualities, 999);
      }

      if (offeredPowers[0].type == Power.Type.MinorPower)
      {
	      return PowerUtilsPlayer.Pick(Managers.L.RandomMinorPowers(999, offeredPowers), qualities, 999);
      }

      if (offeredPowers[0].type == Power.Type.Weapon)
      {
         return Managers.L.RandomWeapons(3, offeredPowers);
      }
      
      return new List<Power>();
   }

   /// <summary>
   /// Free rerolls are spent first, and only rerolls past them count in usedRerolls.
   /// cachedUsedRerolls counts both kinds and is cleared in TransitionToNextLevel.
   /// </summary>
   public void RerollPowers()
   {
      if (Managers.UI.availableFreeRerolls > 0)
      {
         Managers.UI.availableFreeRerolls--;
      }
      else
      {
         Managers.S.currentRun.usedRerolls++;
      }
		
      Managers.S.currentRun.cachedUsedRerolls++;
      Managers.S.Save();
      PowerUtilsPlayer.OnRerollPowers();
      
      // Three qualities are drawn, and the same list goes to the UI with the new powers so each
      // slot keeps its drawn quality.
      List<Power.PowerQuality> qualities = ListUtils.GenerateList(3, PowerUtilsPlayer.GetMixedBagPowerQuality);
      Managers.UI.RerollPowers(GetPowersList(qualities), qualities);
   }

   public void SkipPower()
   {
      // Grants save.powerSkipGold coins through Managers.L.AddCoins before the UI closes the
      // choice.
      Managers.L.AddCoins(Managers.S.save.powerSkipGold);
      Managers.UI.SkipPower();
      PowerUtilsPlayer.OnSkipPower();
   }

   /// <summary>
   /// Drops Unity-null entries, powers blocked by an unlocked tag, anything in except and powers
   /// that cannot activate, then asks Utils.Pick for amount of what is left.
   /// </summary>
   public List<Power> RandomMinorPowers(int amount, List<Power> except = null)
   {
      return Utils.Pick(data.allMinorPowers
	      .NotUnityNull()
	      .Except(p => p.ignoreWithTag.ContainsAny(Managers.S.currentRun.powerUnlockedTags))
		   .Except(except ?? new List<Power>())
		   .Where(e => e.CanActivate()), amount);
   }

   /// <summary>
   /// Same filters over parchments. The owned upgradable powers are then unioned in after the
   /// filters, so they can be offered even when they are in except or carry a blocking tag.
   /// </summary>
   public List<Power> RandomScrollsAndUpgradable(int amount, List<Power> except = null)
   {
      return Utils.Pick(data.allParchments
	      .NotUnityNull()
	      .Except(p => p.ignoreWithTag.ContainsAny(Managers.S.currentRun.powerUnlockedTags))
		   .Except(except ?? new List<Power>())
		   .Where(e => e.CanActivate())
		   .Union(GetUpgradablePowers()), amount);
   }

   /// <summary>
   /// Quality rule: for Common only powers whose minimumRarity is Common pass. For any other
   /// quality Q a power passes if it canUpgrade or its minimumRarity is exactly Q, so an upgradable
   /// Common power can fill a higher slot.
   /// </summary>
   IEnumerable<Power> GetScroll(Power.PowerQuality quality, List<Power> except = null)
   {
   	return data.allParchments
		   .NotUnityNull()
		   .Except(p => p.ignoreWithTag.ContainsAny(Managers.S.currentRun.powerUnlockedTags))
		   .Except(except ?? new List<Power>())
		   .Where(e => e.CanActivate() && (quality == Power.PowerQuality.Common ? e.minimumRarity == Power.PowerQuality.Common : (e.canUpgrade || e.minimumRarity == quality)));
   }
   
   /// <summary>
   /// Uses the same quality rule over both minor powers and parchments, but asks CanBeUpgraded
   /// instead of CanActivate.
   /// </summary>
   IEnumerable<Power> GetPowerOrScrollUpgrade(Power.PowerQuality quality, List<Power> except = null)
   {
   	return (data.allMinorPowers)
		   .NotUnityNull().Union(data.allParchments.NotUnityNull())
		   .Except(p => p.ignoreWithTag.ContainsAny(Managers.S.currentRun.powerUnlockedTags))
		   .Except(except ?? new List<Power>())
		   .Where(e => e.CanBeUpgraded() && (quality == Power.PowerQuality.Common ? e.minimumRarity == Power.PowerQuality.Common : (e.canUpgrade || e.minimumRarity == quality)));
   }
   
   /// <summary>
   /// Falls back down a chain: PrerequisitePower takes scrolls with a requestTag, then UpdatedPower
   /// takes upgradable minor powers or scrolls, then NewPower takes unowned scrolls without a
   /// requestTag. Example: a PrerequisitePower call with no tagged candidates tries UpdatedPower
   /// next, then NewPower, and returns null if all are empty. Any other pool value returns null
   /// directly. Shuffle then FirstOrDefault gives a random candidate from each tier.
   /// </summary>
   public Power PickOneScrollOrUpgradable(PowerReward.PowerPool pool, Power.PowerQuality quality, List<Power> except = null)
   {
   	switch (pool)
	   {
		   case PowerReward.PowerPool.PrerequisitePower:
			   Power requestPower = GetScroll(quality, except).Where(p => p.requestTag != "").Shuffle().FirstOrDefault();
			   if (requestPower != null)
			   {	
				   return requestPower;
			   }
			   return PickOneScrollOrUpgradable(PowerReward.PowerPool.UpdatedPower, quality, except);
		   case PowerReward.PowerPool.UpdatedPower:
			   Power updatedPower = GetPowerOrScrollUpgrade(quality, except).Where(p => p.CanBeUpgraded()).Shuffle().FirstOrDefault();
			   if (updatedPower != null)
			   {
				   return updatedPower;
			   }
			   return PickOneScrollOrUpgradable(PowerReward.PowerPool.NewPower, quality, except);
		   case PowerReward.PowerPool.NewPower:
			   Power newPower = GetScroll(quality, except).Where(p => p.GetCurrentLevel() <= 0 && p.requestTag == "").Shuffle().FirstOrDefault();
			   
			   if (newPower != null)
			   {
				   return newPower;
			   }
		   break;
	   }

   	return null;
   }
   
   /// <summary>
   /// Minor-power twin of GetScroll, with the same tag, exclusion, CanActivate and quality filters.
   /// </summary>
   IEnumerable<Power> GetMinorPower(Power.PowerQuality quality, List<Power> except = null)
   {
   	return data.allMinorPowers
		   .NotUnityNull()
		   .Except(p => p.ignoreWithTag.ContainsAny(Managers.S.currentRun.powerUnlockedTags))
		   .Except(except ?? new List<Power>())
		   .Where(e => e.CanActivate() && (quality == Power.PowerQuality.Common ? e.minimumRarity == Power.PowerQuality.Common : (e.canUpgrade || e.minimumRarity == quality)));
   }
   
   /// <summary>
   /// Same PrerequisitePower, UpdatedPower, NewPower fallback chain as PickOneScrollOrUpgradable,
   /// but every tier draws only from minor powers. The upgrade tier also requires CanActivate,
   /// through GetMinorPower.
   /// </summary>
   public Power PickOnePower(PowerReward.PowerPool pool, Power.PowerQuality quality, List<Power> except = null)
   {
   	switch (pool)
	   {
		   case PowerReward.PowerPool.PrerequisitePower:
			   Power requestPower = GetMinorPower(quality, except).Where(p => p.requestTag != "").Shuffle().FirstOrDefault();
			   if (requestPower != null)
			   {	
				   return requestPower;
			   }
			   return PickOnePower(PowerReward.PowerPool.UpdatedPower, quality, except);
		   case PowerReward.PowerPool.UpdatedPower:
			   Power updatedPower = GetMinorPower(quality, except).Where(p => p.CanBeUpgraded()).Shuffle().FirstOrDefault();
			   if (updatedPower != null)
			   {
				   return updatedPower;
			   }
			   return PickOnePower(PowerReward.PowerPool.NewPower, quality, except);
		   case PowerReward.PowerPool.NewPower:
			   Power newPower = GetMinorPower(quality, except).Where(p => p.GetCurrentLevel() <= 0 && p.requestTag == "").Shuffle().FirstOrDefault();
			   
			   if (newPower != null)
			   {
				   return newPower;
			   }
		   break;
	   }

   	return null;
   }

   public List<Power> RandomWeapons(int amount, List<Power> except = null)
   {
      List<Power> result = new List<Power>();
      // enableWipWeapons swaps the whole pool for the work-in-progress weapon list rather than
      // adding to it.
      List<Power> possibleWeapons = (Managers.S.buildData.gameConfig.enableWipWeapons ? data.allWipWeapons : data.allWeapons).NotUnityNull()
         .Except(except ?? new List<Power>())
         .Where(e => e.CanActivate()).ToList();

      // Last run's weapon type is removed only when there are more candidates than slots. Example:
      // 3 slots and 4 candidates drop it, while 3 candidates keep it so the offer can still be
      // filled.
      if (possibleWeapons.Count > amount)
      {
	      possibleWeapons.Remove(p => p.weaponType == Managers.S.save.lastRunWeapon);
      }
      
      // Puts a specific weapon type into the result first. None, a type already present and a type
      // not left in possibleWeapons are ignored, so a favorite removed by except, CanActivate or
      // the last-run rule is not forced back in.
      void AddToResult(Power.WeaponType weapon)
      {
	      if (weapon == Power.WeaponType.None)
	      {
		      return;
	      }
	      
	      if (result.Any(w => w.weaponType == weapon))
	      {
		      return;
	      }
	      
	      Power w = possibleWeapons.FirstOrDefault(w => w.weaponType == weapon);
	      if (w != null)
	      {
		      result.AddUnique(w);
	      }
      }
      
      AddToResult(Managers.S.save.currentFavoriteWeapon);
      AddToResult(Managers.S.save.lastRunUnlockedWeapon);

      // The remaining candidates exclude the guaranteed picks and are shuffled. The rest of the
      // slots are filled from their front.
      possibleWeapons = possibleWeapons.Except(result).NotUnityNull().Shuffle().ToList();
      
      result.AddRange(possibleWeapons.Take(amount - result.Count));
     
      // The final shuffle mixes the favorite and unlocked weapons in among the random ones instead
      // of leaving them first.
      return result.Shuffle();
   }
   
   /// <summary>
   /// Same filters as RandomMinorPowers, plus an exact match on powerElement. The wrappers below
   /// pass "ice", "thunder" or "fire".
   /// </summary>
   public List<Power> RandomPowersOfElement(int amount, string element, List<Power> except = null)
   {
      return Utils.Pick(data.allMinorPowers
          .NotUnityNull()
          .Except(p => p.ignoreWithTag.ContainsAny(Managers.S.currentRun.powerUnlockedTags))
          .Except(except ?? new List<Power>())
          .Where(p => p.powerElement == element)
          .Where(e => e.CanActivate()), amount);
   }
   
   /// <summary>
   /// Element-filtered parchments, unioned with the owned upgradable minor powers and parchments of
   /// the same element.
   /// </summary>
   public List<Power> RandomScrollsOfElement(int amount, string element, List<Power> except = null)
   {
      return Utils.Pick(data.allParchments
          .NotUnityNull()
          .Except(p => p.ignoreWithTag.ContainsAny(Managers.S.currentRun.powerUnlockedTags))
          .Except(except ?? new List<Power>())
          .Where(p => p.powerElement == element)
          .Where(e => e.CanActivate())
          .Union(GetUpgradablePowersOfElement(element)), amount);
   }

   /// <summary>
   /// Owned powers that can upgrade in that element, matched by name through HasPower. Tag
   /// filtering applies, but except does not.
   /// </summary>
   public List<Power> GetUpgradablePowersOfElement(string element)
   {
	   return (data.allMinorPowers.NotUnityNull().Union(data.allParchments.NotUnityNull()))
		   .NotUnityNull()
		   .Except(p => p.ignoreWithTag.ContainsAny(Managers.S.currentRun.powerUnlockedTags))
		   .Where(p => p.powerElement == element)
		   .Where(p => Managers.S.currentRun.HasPower(p.name) && p.canUpgrade).ToList();
   }
   
   /// <summary>
   /// Unlike the element version, this applies no tag filter, and it removes Unity-null entries
   /// after the union rather than before.
   /// </summary>
   public List<Power> GetUpgradablePowers()
   {
	   return ListUtils.NotUnityNull<Power>(data.allMinorPowers.Union(data.allParchments)
			   .Where(p => Managers.S.currentRun.HasPower(p.name) && p.canUpgrade)).ToList();
   }

   public List<Power> RandomIcePowers(int amount, List<Power> except = null)
   {
      return RandomPowersOfElement(amount, "ice", except);
   }
   
   public List<Power> RandomThunderPowers(int amount, List<Power> except = null)
   {
      return RandomPowersOfElement(amount, "thunder", except);
   }
   
   public List<Power> RandomFirePowers(int amount, List<Power> except = null)
   {
      return RandomPowersOfElement(amount, "fire", except);
   }
   
   public List<Power> RandomIceScrolls(int amount, List<Power> except = null)
   {
      return RandomScrollsOfElement(amount, "ice", except);
   }
   
   public List<Power> RandomThunderScrolls(int amount, List<Power> except = null)
   {
      return RandomScrollsOfElement(amount, "thunder", except);
   }
   
   public List<Power> RandomFireScrolls(int amount, List<Power> except = null)
   {
      return RandomScrollsOfElement(amount, "fire", except);
   }

   /// <summary>
   /// Does nothing when no weapon was unlocked last run. Otherwise it opens the popup for the first
   /// weapon in allWeapons with that type.
   /// </summary>
   public void ShowWeaponUnlockPopup()
   {
	   if (Managers.S.save.lastRunUnlockedWeapon == Power.WeaponType.None)
	   {
		   return;
	   }
	   
	   Power lastWeapon = data.allWeapons.FirstOrDefault(p => p.weaponType == Managers.S.save.lastRunUnlockedWeapon);
	   
	   Managers.UI.unlockPopup.Open(lastWeapon);
   }

   /// <summary>
   /// A single coin updates the HUD value directly, with no tween and no GainCoins effect.
   /// </summary>
   public void AddOneCoin()
   {
      AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.COLLECT_COINS);
      
      Managers.S.currentRun.coins++;
      // COINS_CARRIED receives the new total after each gain, not the amount gained.
      AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.COINS_CARRIED, Managers.S.currentRun.coins);
      SetDisplayedCoins(Managers.S.currentRun.coins);
   }

   /// <summary>
   /// Zero is ignored outright, with no effect or tween. A negative amount lowers the total,
   /// floored at 0: with 5 coins, AddCoins(-8) gives -3, clamped to 0, and the counter tweens from
   /// 5 down to 0 over 1.
   /// </summary>
   public void AddCoins(int amount)
   {
      if (amount == 0)
      {
         return;
      }
      
      AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.COLLECT_COINS, amount);

      Managers.S.currentRun.coins += amount;
      AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.COINS_CARRIED, Managers.S.currentRun.coins);

      if (Managers.S.currentRun.coins < 0)
      {
         Managers.S.currentRun.coins = 0;
      }

      Managers.UI.hUD.GainCoins();
      
      coinsTween.Kill();
      // The getter lambda hands the tween the current displayedCoins, so a gain that lands
      // mid-tween carries on from the value on screen.
      coinsTween = this.TweenFloatTo(() => displayedCoins, SetDisplayedCoins,
         (float)Managers.S.currentRun.coins, 1);
   }

   public void SetDisplayedCoins(float amount)
   {
      displayedCoins = amount;
      OnAddCoins.Invoke();
      Managers.UI.hUD.UpdateResourceText();
   }

   /// <summary>
   /// Moon shards live on the save rather than the run, so they carry across runs.
   /// </summary>
   public void AddOneMoonShard()
   {
      AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.COLLECT_MOON_SHARDS);
      Managers.S.save.moonShards ++;
      SetDisplayedMoonShards(Managers.S.save.moonShards);
   }

   /// <summary>
   /// Only positive amounts count toward the collect achievement. Any amount, including zero or a
   /// negative one, still changes the total, plays GainMoonShards and restarts the tween, and no
   /// floor is applied here.
   /// </summary>
   public void AddMoonShards(int amount)
   {
      if (amount > 0)
      {
         AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.COLLECT_MOON_SHARDS, amount);
      }
      
      Managers.S.save.moonShards += amount;
      Managers.UI.hUD.GainMoonShards();
      
      moonShardsTween.Kill();
      moonShardsTween = this.TweenFloatTo(() => displayedMoonShards, SetDisplayedMoonShards,
         (float)Managers.S.save.moonShards, 1);
   }

   public void SetDisplayedMoonShards(float amount)
   {
      displayedMoonShards = amount;
      OnAddMoonShards.Invoke();
      Managers.UI.hUD.UpdateResourceText();
   }

   public void AddOneBossSoul()
   {
      AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.COLLECT_BOSS_SOULS);
      Managers.S.save.bossSouls ++;
      SetDisplayedBossSouls(Managers.S.save.bossSouls);
   }

   /// <summary>
   /// Same flow as AddMoonShards, applied to the save's boss souls.
   /// </summary>
   public void AddBossSouls(int amount)
   {
      if (amount > 0)
      {
         AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.COLLECT_BOSS_SOULS, amount);
      }
      
      Managers.S.save.bossSouls += amount;
      Managers.UI.hUD.GainBossSouls();
      
      bossSoulsTween.Kill();
      bossSoulsTween = this.TweenFloatTo(() => displayedBossSouls, SetDisplayedBossSouls,
         (float)Managers.S.save.bossSouls, 1);
   }

   public void SetDisplayedBossSouls(float amount)
   {
      displayedBossSouls = amount;
      OnAddBossSouls.Invoke();
      Managers.UI.hUD.UpdateResourceText();
   }

   /// <summary>
   /// The two waits schedule CreateMainQuest before CreateObjective.
   /// </summary>
   public void InitQuests()
   {
      DelayUtils.Wait(this, 1f, CreateMainQuest);
      DelayUtils.Wait(this, 1.25f, CreateObjective);
   }
   
   /// <summary>
   /// The hub creates no quest, so mainQuest keeps whatever value it already had.
   /// </summary>
   public void CreateMainQuest()
   {
      if (Managers.B.isHub)
      {
         return;
      }

      mainQuest = new Quest(Managers.B.quest);
   }
   
   public void CreateObjective()
   {
   }

   /// <summary>
   /// mainQuest must exist, which in a level needs CreateMainQuest to have run after InitQuests'
   /// delay.
   /// </summary>
   public void CompleteQuest()
   {
      mainQuest.Complete();
   }

   /// <summary>
   /// The checks run in order: the challenge area wins over the hub. Example: a room counter past
   /// the room count gives HUB, 0 or below gives WORLD1, and 3 reads the world of rooms[2]. Worlds
   /// not listed fall back to WORLD1.
   /// </summary>
   public Biome GetBiome()
   {
      if (Managers.S.currentRun.currentlyInChallengeArea)
      {
	      return Biome.HELL;
      }
      
      if (Managers.B.isHub || Managers.S.currentRun.currentRoom > GetRooms().Count)
      {
         return Biome.HUB;
      }

      if (Managers.S.currentRun.currentRoom <= 0)
      {
         return Biome.WORLD1;
      }
      
      return GetRooms()[Managers.S.currentRun.currentRoom - 1].world switch
      {
         ProcDifRoom.World.World1 => Biome.WORLD1,
         ProcDifRoom.World.World2 => Biome.WORLD2,
         ProcDifRoom.World.World3 => Biome.WORLD3,
         _ => Biome.WORLD1
      };
   }

   /// <summary>
   /// Level achievements count only fight levels. When the room counter has reached the room count
   /// the run ends in Victory. Otherwise play moves on to the next level.
   /// </summary>
   public void CompleteLevel()
   {
      if (Managers.B.enableFight)
      {
         AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.FINISH_LEVELS);
      }
      
      if (Managers.HERO.player.attacksThisLevel == 0 && Managers.B.enableFight)
      {
	      AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.LEVEL_WON_WITHOUT_ATTACKING);
      }
      
      if (RunIsOver())
      {
	      Victory();
      }
      else
      {
         TransitionToNextLevel(Managers.UI.transition);
      }
   }

   /// <summary>
   /// transition to the next scene, next scene is akin to difficulty level loaded from save or first hub.
   /// </summary>
   public void TransitionToNextLevel(Transition transition)
   {
      // Entering an evil portal leaves the room counter alone and loads an OptionalFight of the
      // same world. Leaving the challenge area counts it as finished and then advances the room.
      bool takenEvilPortal = Managers.PORTALS?.enteredPortal?.isEvil == true;
      Managers.S.currentRun.cachedPowerSelection.Clear();
      Managers.S.currentRun.cachedUsedRerolls = 0;
      Managers.S.currentRun.currentLevelTookMango = false;
      
      // The check runs before the increment below, so the weapon selection cache survives the move
      // out of room 0 or room 1 and is cleared from room 2 on.
      if (Managers.S.currentRun.currentRoom > 1)
      {
	      Managers.S.save.cachedWeaponSelection.Clear();
      }
      
      if (takenEvilPortal)
      {
         Managers.S.currentRun.currentlyInChallengeArea = true;
         AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.REACHED_HELL);
      }
      else
      {
         if (Managers.S.currentRun.currentlyInChallengeArea)
         {
            AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.FINISHED_HELL);
            
            if (Managers.HERO.player.takenDamagesThisLevel == 0)
            {
               AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.HELL_NO_DAMAGE);
            }
            
            if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.FullHealAfterSecretLevel) > 0)
            {
            	Managers.HERO.Heal(Managers.HERO.GetMaxHealth());
            }
         }
         Managers.S.currentRun.currentlyInChallengeArea = false;
         Managers.S.currentRun.currentRoom++;
      }

      // After the increment, rooms[currentRoom - 2] is the room just left. Example: rooms 1 to 5
      // in World1 and room 6 in World2; leaving room 5 makes the counter 6, compares rooms[4]
      // (World1) with rooms[5] (World2), and plays the world-end cutscene instead of loading a
      // level.
      if (!takenEvilPortal && Managers.B != null && !Managers.B.isHub && Managers.S.currentRun.currentRoom > 2)
      {
         if (GetRooms()[Managers.S.currentRun.currentRoom - 2].world != GetCurrentProcDifRoom()?.world)
         {
            OnWorldEnd(GetRooms()[Managers.S.currentRun.currentRoom - 2].world);
            return;
         }
      }
      
      // Reaching a boss room counts toward the reached-boss achievement of that room's world.
      if (GetRooms()[Managers.S.currentRun.currentRoom - 1].type == ProcDifRoom.Type.Boss)
      {
         switch (GetRooms()[Managers.S.currentRun.currentRoom - 1].world)
         {
            case ProcDifRoom.World.World1:
               AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.REACHED_BOSS_W1);
               break;
            case ProcDifRoom.World.World2:
               AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.REACHED_BOSS_W2);
               break;
            case ProcDifRoom.World.World3:
               AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.REACHED_BOSS_W3);
               break;
         }
      }
      
      string levelName = GetProceduralDifficultyLevel(takenEvilPortal);
      
      transition.FadeIn(levelName);
   }

   /// <summary>
   /// Once the run is over, a run whose PLAYED_RUNS count is 1 goes to the credits and later runs
   /// go to the hub. Victory bumps PLAYED_RUNS before the cutscene starts, so the first win reads
   /// 1. Otherwise the room was already advanced before the cutscene, so only a level is picked.
   /// </summary>
   public void OnWorldCutsceneEnd(Transition transition)
   {
      if (RunIsOver())
      {
         if (AchievementUtils.Get(Managers.S.save.lifetimeAchievements, Achievements.Type.PLAYED_RUNS) == 1)
         {
            TransitionToCredits(transition);
         }
         else
         {
            TransitionToHub(transition);
         }
      }
      else
      {
         string levelName = GetProceduralDifficultyLevel(false);
      
         transition.FadeIn(levelName);
      }
   }

   public void TransitionNewRun(Transition transition, bool forceTutorialRun = false)
   {
      TransitionNewRun(transition, forceTutorialRun, false);
   }

   /// <summary>
   /// The counter is set to 0 so the increment in TransitionToNextLevel lands on room 1. The
   /// tutorial flag is set when forced, or when tutorials are enabled and no run has been played
   /// yet. It is never cleared here.
   /// </summary>
   public void TransitionNewRun(Transition transition, bool forceTutorialRun, bool resetRun)
   {
      if (resetRun)
      {
         Managers.S.NewRun();
      }
      
      Managers.S.currentRun.currentRoom = 0;

      if (forceTutorialRun || Managers.S.buildData.gameConfig.enableTutorial && AchievementUtils.Get(Managers.S.save.lifetimeAchievements, Achievements.Type.PLAYED_RUNS) == 0)
      {
         Managers.S.currentRun.isTutorialRun = true;
      }

      // A run started without a weapon counts as a revolver run. The other types with empty cases
      // record nothing.
      switch (Managers.HERO?.player?.currentWeapon?.weaponType)
      {
         case Power.WeaponType.DoublePistol:
            break;
         case Power.WeaponType.Sniper:
            break;
         case Power.WeaponType.Spear:
            break;
         case Power.WeaponType.Hammer:
	         break;
         case Power.WeaponType.Revolver:
            AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.PLAYED_WITH_REVOLVER);
            break;
         case Power.WeaponType.Crossbow:
            AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.PLAYED_WITH_CROSSBOW);
            break;
         case Power.WeaponType.Rifle:
            AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.PLAYED_WITH_RIFLE);
            break;
         case Power.WeaponType.ThrowingKnife:
            AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.PLAYED_WITH_KNIFE);
            break;
         case Power.WeaponType.Sword:
            AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.PLAYED_WITH_SWORD);
            break;
         case Power.WeaponType.Winchester:
            AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.PLAYED_WITH_CARABINE);
            break;
         case null:
            AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.PLAYED_WITH_REVOLVER);
            break;
      }
      
      TransitionToNextLevel(transition);
   }

   /// <summary>
   /// An evil portal keeps the room's world but asks for an OptionalFight. Tutorial rooms with a
   /// tutorial version return that scene name directly and skip the pool filters below.
   /// </summary>
   public string GetProceduralDifficultyLevel(bool tookEvilPortal)
   {
      ProcDifRoom nextDifRoom = new ProcDifRoom(GetRooms()[Managers.S.currentRun.currentRoom - 1]);

      if (tookEvilPortal)
      {
         nextDifRoom.type = ProcDifRoom.Type.OptionalFight;
      }
      else if (IsTutorialRoom() && nextDifRoom.hasATutorialVersion)
      {
         return nextDifRoom.tutorialLevel;
      }
      
      List<ProcDifLevel> availableLevels = GetAllLevels().NotNull()
         .Where(l => l.world == nextDifRoom.world)
         .Where(l => l.type == nextDifRoom.type)
         .Where(l => l.unlockCondition.IsFulfilled()).ToList();

      // Try to only get unseen levels, unless all levels were seen, then revert to every level.
      List<ProcDifLevel> availableLevelsToShow = availableLevels
         .Where(l => l.type == ProcDifRoom.Type.Merchant || l.type == ProcDifRoom.Type.PowerReward || l.type == ProcDifRoom.Type.WeaponReward || l.type == ProcDifRoom.Type.RewardUpgrade || !Managers.S.currentRun.seenLevels.Contains(l.level))
         .Where(l => l.unlockCondition.IsFulfilled()).ToList();

      // Merchant and reward levels always count as unseen. Example: with four fight levels, two
      // seen this run and one of the remaining two seen last run, a coin flip picks the level
      // unseen in both runs. Otherwise one of the two unseen this run is picked, and the full list
      // is used only when both narrower lists are empty.
      List<ProcDifLevel> availableLevelsUnseenLastRun = availableLevelsToShow.Where(l => l.type == ProcDifRoom.Type.Merchant || l.type == ProcDifRoom.Type.PowerReward || l.type == ProcDifRoom.Type.WeaponReward || l.type == ProcDifRoom.Type.RewardUpgrade || Managers.S.save.seenLevelsLastRun == null || !Managers.S.save.seenLevelsLastRun.Contains(l.level)).ToList();
      
      
      // An empty pool logs an error and returns an empty scene name.
      if (availableLevels.Count == 0)
      {
         Debug.LogError("Cannot find next level");
         return "";
      }
      
      if (availableLevelsUnseenLastRun.Any() && RandomUtils.CoinFlip(this))
      {
      	return availableLevelsUnseenLastRun.Random().level;
      }

      if (availableLevelsToShow.Count > 0)
      {
      	return availableLevelsToShow.Random().level;
      }
      
      return availableLevels.Random().level;
   }

   /// <summary>
   /// Returns null before the first room (counter 0 or below) and past the last room. Otherwise it
   /// returns a ProcDifRoom built from rooms[currentRoom - 1].
   /// </summary>
   public ProcDifRoom GetCurrentProcDifRoom()
   {
	   if (Managers.S.currentRun.currentRoom <= 0)
	   {
		   return null;
	   }
	   
	   if (GetRooms().Count < Managers.S.currentRun.currentRoom)
	   {
         return null;
	   }
	   
      return new ProcDifRoom(GetRooms()[Managers.S.currentRun.currentRoom - 1]);
   }
   
   /// <summary>
   /// Demo builds swap in the whole demo room list. GetAllLevels does the same for levels.
   /// </summary>
   public List<ProcDifRoom> GetRooms()
   {
      if (Managers.S.buildData.onlyUseDemoContent())
      {
         return data.procDifRoomsDemo;
      }
      
      return data.procDifRooms;
   }

   public List<ProcDifLevel> GetAllLevels()
   {
      if (Managers.S.buildData.onlyUseDemoContent())
      {
         return data.procDifLevelsDemo;
      }
      return data.procDifLevels;
   }
   
   /// <summary>
   /// Precedence: hub, then challenge area, then tutorial rooms 1 and 2, then the room list. A
   /// counter outside the list falls back to Fight.
   /// </summary>
   public ProcDifRoom.Type GetCurrentRoomType()
   {
      if (Managers.B.isHub)
      {
         return ProcDifRoom.Type.Fight;
      }

      if (Managers.S.currentRun.currentlyInChallengeArea)
      {
	      return ProcDifRoom.Type.OptionalFight;
      }
      
      if (IsTutorialRun())
      {
         if (Managers.S.currentRun.currentRoom == 1)
         {
            return ProcDifRoom.Type.Fight;
         }
         
         if (Managers.S.currentRun.currentRoom == 2)
         {
            return ProcDifRoom.Type.PowerReward;
         }
      }
      
      ProcDifRoom d = GetCurrentProcDifRoom();
      if (d == null)
      {
	      return ProcDifRoom.Type.Fight;
      }
      
      return d.type;
   }

   /// <summary>
   /// Evil portals appear only in Fight rooms outside tutorial runs. The direct index needs the
   /// room counter to lie between 1 and the room count.
   /// </summary>
   public bool CanSpawnEvilPortal()
   {
      if (IsTutorialRun())
      {
         return false;
      }

      return GetRooms()[Managers.S.currentRun.currentRoom - 1].type == ProcDifRoom.Type.Fight;
   }

   /// <summary>
   /// return true if in tutorial run or first play of the world
   /// </summary>
   public bool IsTutorialRoom()
   {
      if (IsTutorialRun())
      {
         return true;
      }
      // FINISHED_WORLD_1 is bumped in OnWorldEnd before world 2 loads, so the first visit reads 1
      // and counts as a tutorial while the next reads 2. A missing entry is not a tutorial. World
      // 3 follows the same rule with FINISHED_WORLD_2.
      if (GetCurrentProcDifRoom().world == ProcDifRoom.World.World2)
      {
         if (Managers.S.save.lifetimeAchievements.achievements.TryGetValue(Achievements.Type.FINISHED_WORLD_1, out int finishWorld1) && finishWorld1 < 2)
         {
            return true;
         }
      }
      
      if (GetCurrentProcDifRoom().world == ProcDifRoom.World.World3)
      {
         if (Managers.S.save.lifetimeAchievements.achievements.TryGetValue(Achievements.Type.FINISHED_WORLD_2, out int finishWorld1) && finishWorld1 < 2)
         {
            return true;
         }
      }

      return false;
   }

   public bool IsTutorialRun()
   {
      return Managers.S.currentRun.isTutorialRun;
   }

   /// <summary>
   /// With 10 rooms the run counts as over once the counter reaches 10, that is, while in the last
   /// room.
   /// </summary>
   public bool RunIsOver()
   {
      return Managers.S.currentRun.currentRoom >= GetRooms().Count;
   }

   public void Victory()
   {
      OnVictory.Invoke();
      Managers.S.save.lastRunWasVictory = true;
      // Stores this run's seen levels, so the next run's level pick favors others.
      Managers.S.save.seenLevelsLastRun = Managers.S.currentRun.seenLevels;
      if (Managers.HERO?.player?.currentWeapon != null)
      {
	      Achievements.Type? wonWithAchievement = Managers.HERO.player.currentWeapon.weaponType switch
	      {
		      Power.WeaponType.Revolver => Achievements.Type.WON_WITH_REVOLVER,
		      Power.WeaponType.Crossbow => Achievements.Type.WON_WITH_CROSSBOW,
		      Power.WeaponType.Rifle => Achievements.Type.WON_WITH_RIFLE,
		      Power.WeaponType.Sword => Achievements.Type.WON_WITH_SWORD,
		      Power.WeaponType.ThrowingKnife => Achievements.Type.WON_WITH_KNIFE,
		      Power.WeaponType.Winchester => Achievements.Type.WON_WITH_CARABINE, 
		      _ => null
	      };
	      if (wonWithAchievement != null)
	      {
		      AchievementUtils.IncrementAchievement(Managers.S, wonWithAchievement.Value);
	      }
      }
      Managers.ANALYTICS.level.isRunVictory = true;
      
      // A null achievements table makes the comparison false, so the no-damage run is not counted.
      if (Managers.S.currentRun.achievements?.Get(Achievements.Type.TAKE_DAMAGE) == 0)
      {
         AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.FULL_RUN_NO_DAMAGE);
      }
      
      AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.WIN_RUNS);
      AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.PLAYED_RUNS);
      AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.BEAT_ASCENSION, Managers.S.currentRun.ascensionLevel);

      // A room counter outside the list falls back to World3, which plays the final ending.
      ProcDifRoom.World lastWorld = GetCurrentProcDifRoom()?.world ?? ProcDifRoom.World.World3;
      OnWorldEnd(lastWorld);
   }

   public void OnWorldEnd(ProcDifRoom.World world)
   {
      if (world != ProcDifRoom.World.World3) // will be triggered in outro cutscene
      {
         PowerUtilsPlayer.TriggerConditionalTriggers(ConditionalTriggerPower.TriggerCondition.OnWorldEnd);
      }
      
      // Snapshot of the weapons unlocked before this world's FINISHED achievement is bumped. The
      // comparison after the switch finds a weapon unlocked by that bump.
      List<Power> lastWeapons = data.allWeapons.Where(w => w.unlockCondition.IsFulfilled()).ToList();
      
      //cut scene
      switch (world)
      {
         case ProcDifRoom.World.World1:
            
            if (Managers.HERO.player.takenDamagesThisLevel == 0)
            {
               AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.BOSS_W1_NO_DAMAGE);
            }
            
            AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.FINISHED_WORLD_1);
            Managers.UI.transition.FadeIn("Narration_Cutscene_EndW1");
            break;
         case ProcDifRoom.World.World2:
            
            if (Managers.HERO.player.takenDamagesThisLevel == 0)
            {
               AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.BOSS_W2_NO_DAMAGE);
            }
            
            AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.FINISHED_WORLD_2);
            Managers.UI.transition.FadeIn("Narration_Cutscene_EndW2");
            break;
         case ProcDifRoom.World.World3:
            
            if (Managers.HERO.player.takenDamagesThisLevel == 0)
            {
               AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.BOSS_W3_NO_DAMAGE);
            }
            
            AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.FINISHED_WORLD_3);
            Managers.UI.transition.FadeIn("Narration_Cutscene_FinalEnding");
            
            break;
      }
      
      // Only the first newly unlocked weapon is kept, and only when the run has not already
      // recorded one.
      Power.WeaponType unlockedWeapon = data.allWeapons.Where(w => w.unlockCondition.IsFulfilled()).Except(lastWeapons).FirstOrDefault()?.weaponType ?? Power.WeaponType.None;
      if (Managers.S.currentRun.unlockedWeapon == Power.WeaponType.None)
      {
	      Managers.S.currentRun.unlockedWeapon = unlockedWeapon;
      }
   }

   public void Defeat()
   {
	   // Dying in room 1 of a tutorial run just reloads the scene. It does not count as a played
	   // run or change last-run data.
	   bool shouldJustReloadScene = IsTutorialRun() && Managers.S.currentRun.currentRoom == 1;
      Managers.INPUT.SetLayerActive(InputManager.Layer.Standby, true);
	   RequestPause();
	   OnDefeat.Invoke();
	   
	   AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.DIE_WITH_COINS, Managers.S.currentRun.coins);

	   if (!shouldJustReloadScene)
	   {
		   AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.PLAYED_RUNS);
		   Managers.S.save.lastRunWasVictory = false;
		   Managers.S.save.seenLevelsLastRun = Managers.S.currentRun.seenLevels;

	   }
	   
      Managers.UI.hUD.Hide(true);
      // Every enemy dissolves and the camera zooms before the fog closes in.
      Managers.U.enemies.ForEach(e => EnemyUtils.Dissolve(e.ai));
      Managers.CAM.FinalZoom();
		int LOSDistance = Managers.B.data.lineOfSightDistance;
		// Line of sight shrinks by 1 every 0.25 until it reaches 1. Example: 5 takes four steps
		// (4, 3, 2, 1), about 1 s. The scene change then follows after a wait of 2.
		DelayUtils.While(this, () => LOSDistance > 1, () =>
		{
			LOSDistance--;
			Fog.Update(false, LOSDistance);
		}, .25f, () =>
		{
			DelayUtils.Wait(this, 2, () =>
			{
				if (shouldJustReloadScene)
				{
					Managers.UI.transition.FadeIn(SceneManager.GetActiveScene().name, false);
				}
				else
				{
					TransitionToHub();
				}
			});			
		});
   }

   public void TransitionToHub(Transition transition = null)
   {
      // With tutorials on, the death right after the first played run, where Defeat has just made
      // PLAYED_RUNS 1, plays the first-death cutscene instead of loading the hub. A null
      // transition falls back to the UI's own.
      string nextLevel = Managers.S != null && Managers.S.buildData.gameConfig.enableTutorial && AchievementUtils.Get(Managers.S.save.lifetimeAchievements, Achievements.Type.PLAYED_RUNS) == 1 ? "Narration_Cutscene_FirstDeath" : "Hub";
		
      if (transition == null)
      {
         Managers.UI.transition.FadeIn(nextLevel);
      }
      else
      {
         transition.FadeIn(nextLevel);
      }
   }
   
   public void TransitionToCredits(Transition transition = null)
   {
      // A null transition falls back to the UI's own, as in TransitionToHub.
      string nextLevel = "Credit_Scene";
		
      if (transition == null)
      {
         Managers.UI.transition.FadeIn(nextLevel);
      }
      else
      {
         transition.FadeIn(nextLevel);
      }
   }
}
