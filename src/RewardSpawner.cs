/*
 * Spawns a level's reward pickups and opens the portals once all are taken. StartRewardsSequence
 * chooses rewards, then sends each out as a light ball that flies to a slot beside the spawner and
 * leaves the pickup where it lands. Each pickup's trigger calls OnTakeReward; when taken equals
 * spawned, TakeLastReward opens portals unless this is a boss-soul spawner, saves the level as won
 * when no power reward was offered, and raises OnAllRewardsTaken. Reward choice falls through
 * overrides, challenge-area rewards, double-portal rewards, room rewards and finally the run's
 * shared reward bag.
 */
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolUtils;
using Renrovio.CoolerTween;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class RewardSpawner : MonoBehaviour
{
	public UnityEvent OnAllRewardsTaken;
	public bool isSoulBossReward;

	public bool overrideRewards;
	public List<Reward> overriddenRewards;
	public int overriddenRewardCount;
	
	public bool editState;
	public bool alreadySpawned;
	public int spawnedRewardCount;
	public int takenRewardCount;

	public bool noPower;

	public GameObject lightBallFX;
	public GameObject rewardLandingFX;

	public void StartRewardsSequence()
	{
		if (!gameObject.activeInHierarchy) return;
		if (isSoulBossReward && Managers.S.buildData.contentContext == BuildData.ContentContext.Demo) return;
		// Makes the sequence run once per spawner even if called again.
		if (alreadySpawned) return;
		alreadySpawned = true;

		var rewards = GetRewards();
		// Slots alternate around the centre: 0, one unit left, one right, two left, two right, so
		// at most five rewards have a slot.
		var slots = new List<int> { 0, -1, 1, -2, 2 };
		// Set before any spawn or TakeLastReward call, so TakeLastReward sees the right value.
		noPower = rewards.None(r => r == Reward.MinorPower || r == Reward.Scroll || r == Reward.Weapon);
		if (Managers.B.isHub)
		{
			// In the hub, spawning waits until weapons are unlocked, checking every 0.3 seconds.
			this.When(() => Managers.S.save.unlockWeapons > 0, () =>
			{
				this.For(rewards.Count, i => SpawnReward(rewards[i], slots[i]), 0.15f, null);
				// If every reward is None nothing spawns and OnTakeReward never fires, so the end
				// step runs here.
				if (rewards.All(r => r == Reward.None)) TakeLastReward();
			}, 0.3f, -1);
		}
		else
		{
			this.For(rewards.Count, i => SpawnReward(rewards[i], slots[i]), 0.15f, null);
			if (rewards.All(r => r == Reward.None)) TakeLastReward();
		}
	}

	public List<Reward> GetRewards()
	{
		// Overrides draw overriddenRewardCount entries in shuffled order.
		if (overrideRewards) return overriddenRewards.Clone().Shuffle().Take(overriddenRewardCount).ToList();
		
		if (Managers.S.currentRun.currentlyInChallengeArea) return Managers.L.data.hellReward;
		// Demo and full builds read separate double-portal flags; either yields a single reward
		// for the next level.
		if (Managers.S.buildData.onlyUseDemoContent() && Managers.L.data.doublePortalsDemo || !Managers.S.buildData.onlyUseDemoContent() && Managers.L.data.doublePortals) return GetDoublePortalReward().ToSingletonList();

		// Room rewards take priority; an empty room bag falls back to the run bag.
		return GetLevelRewards().Any() ? GetLevelRewards() : GetRunRewards();
	}

	public Reward GetDoublePortalReward()
	{
		var savedReward = Managers.S.save.currentRun.nextLevelReward;
		// A reward already saved for the next level wins over the room's reward1.
		if (savedReward != Reward.None) return savedReward;

		return Managers.L.currentRoom.reward1;
	}
	
	public List<Reward> GetLevelRewards()
	{
		// Tutorial rooms 1 and 3 give fixed rewards whatever the room bag holds.
		if(Managers.L.IsTutorialRun() && Managers.S.currentRun.currentRoom == 1) return Reward.MoonShards.ToSingletonList();
		if(Managers.L.IsTutorialRun() && Managers.S.currentRun.currentRoom == 3) return Reward.Coins.ToSingletonList();

		return Managers.L.currentRoom.rewardBag;
	}
	
	public List<Reward> GetRunRewards()
	{
		// Tops the run bag up with the level's quest rewards in shuffled order whenever fewer than
		// three remain.
		if (Managers.S.currentRun.currentRewardBag.Count < 3) Managers.S.currentRun.currentRewardBag.AddRange(Managers.L.data.questRewardBag.Clone().Shuffle());

		// Distinct keeps one offer free of repeats: a bag of Coins, Coins, Relic, Arcana offers
		// Coins, Relic, Arcana.
		var rewards = Managers.S.currentRun.currentRewardBag.Distinct().Take(3).ToList();
		Managers.S.currentRun.currentRewardBag.Remove(rewards);
		return rewards;
	}

	public void SpawnReward(Reward reward, int slot)
	{
		// None rewards are skipped and not counted, so they never hold up TakeLastReward.
		if (reward == Reward.None) return;
		
		spawnedRewardCount++;

		// rewardCardAmount picks the prefab variant; moon shards can become 2 from a boss-room
		// chance or a favourite-weapon chance, and coins always use -1.
		var rewardCardAmount = Managers.B.ComputeRewardSize(reward);

		if (reward == Reward.MoonShards)
		{
			if (Managers.L.currentRoom.type == ProcDifRoom.Type.Boss && RandomUtils.PercentChance(Managers.S.save.levelUpBigCristalCollectibleOnBossChance)) rewardCardAmount = 2;
			if (Managers.S.save.currentFavoriteWeapon == Managers.HERO.player?.currentWeapon?.weaponType && RandomUtils.PercentChance(Managers.S.save.weaponCristalBuffChance)) rewardCardAmount = 2;
		}
		if (reward == Reward.Coins) rewardCardAmount = -1;

		var rewardPrefab = Managers.B.GetRewardPrefab(reward, rewardCardAmount);
		// transform.right has length one, so slot -2 lands two units to the spawner's left.
		var offset = slot * transform.right;

		var timeToGo = 0.75f;
		LightBallFx(rewardPrefab, offset, timeToGo);
		// The pickup appears only when the light ball's flight ends, at the spot the ball reached.
		this.Wait(timeToGo, () => InstantiateReward(rewardPrefab, offset));
	}

	public void LightBallFx(EventTrigger rewardPrefab, Vector3 offset, float duration)
	{
		var instance = Instantiate(lightBallFX, transform.position, Quaternion.identity, transform);
		
		instance.MoveXBy(offset.x, duration, Style.EaseOutQuad);
		instance.MoveYBy(2f, duration, Style.EaseOutElastic);
		// The ball rises 2 units with an elastic ease while sliding sideways; when the Z move ends
		// its first child is hidden, and the whole object is destroyed one second after the
		// flight.
		instance.MoveZBy(offset.z, duration, Style.EaseOutQuad).ThenDisable(instance.GetChild(0).gameObject);

		Destroy(instance, duration + 1f);
	}

	public void InstantiateReward(EventTrigger rewardPrefab, Vector3 offset)
	{
		Instantiate(rewardLandingFX, transform.position + offset, Quaternion.identity, transform);
		
		var instance = Instantiate(rewardPrefab, transform.position + offset, Quaternion.identity, transform);
		instance.OnTrigger.AddListener(OnTakeReward);
	}

	public void OnTakeReward()
	{
		takenRewardCount++;
		// Equality fires the end step once, when the count of taken pickups reaches the number
		// spawned.
		if (takenRewardCount == spawnedRewardCount) TakeLastReward();
	}

	public void TakeLastReward()
	{
		if (!isSoulBossReward) Managers.PORTALS.OpenPortals();
		// With no minor power, scroll or weapon among the rewards, the level counts as won and is
		// saved here.
		if (noPower)
		{
			Managers.S.currentRun.currentLevelIsWin = true;
			Managers.S.Save();
		}
		OnAllRewardsTaken.Invoke();
	}
	
	public enum Reward
	{
		None,
		Arcana,
		Relic,
		Coins,
		MoonShards,
		HealthPack,
		ArcanaUpgrade,
		MinorPower,
		Scroll,
		PowerUp,
		Weapon,
		BossSoul,
		FirePower,
		IcePower,
		ThunderPower,
		FireScroll,
		IceScroll,
		ThunderScroll,
		Skin
	}
}
