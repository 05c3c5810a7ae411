// The hub's part of the room builder: the Hub scene (the room's component set with BoardManager.isHub:
// NPCs, the turtle, the shops' opener, the weapon altar's RewardSpawner, the hub portal), and what
// every room's UI holds for the hub's jobs: the pause menu with its confirm popup, the dialogue
// holder, the NPC status boxes and the unlock popup; the hub's own universal
// merchant, whose closing turns the camera back.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Kit;

public static partial class CombatRoom
{
    public const string HubScene = "Hub";

    // What the hub's chapters and tests look at once the hub is loaded.
    public class HubHandles
    {
        public NPC runemaster, blacksmith, tailor;
        public Portal portal => Managers.PORTALS.singlePortal;
    }

    public static HubHandles hub;

    // The hub: no fight, the quest done at start, the hero in the middle.
    public static RoomSpec Hub() => new RoomSpec
    {
        scene = HubScene,
        hub = true,
        heroPos = new Vector2Int(3, 1),
        quest = GameData.hubQuest,
        extras = BuildHub,
    };

    // Where each NPC stands and the tile in front of it, where the hero talks to it.
    public static readonly Vector2Int RunemasterTalkTile = new Vector2Int(1, 4), BlacksmithTalkTile = new Vector2Int(1, 2),
        WardenTalkTile = new Vector2Int(5, 4), TailorTalkTile = new Vector2Int(5, 2), TurtleTile = new Vector2Int(3, 4),
        AltarTile = new Vector2Int(3, 3), SkinTile = new Vector2Int(5, 5);

    static void BuildHub(Handles h)
    {
        var hh = hub = new HubHandles();
        h.level.OnLevelStart.AddListener(_ => Managers.L.ShowWeaponUnlockPopup()); // after the hub's run start: the weapon the last run unlocked
        var opener = Root("MerchantOpener").AddComponent<UniversalMerchantOpener>();
        opener.upgradeData = GameData.upgradeShop;
        opener.weaponData = GameData.weaponShop;
        opener.skinData = GameData.skinShop;
        opener.runemasterCamera = Child("RunemasterCamera", opener.transform, new Vector3(0, 3, 4)).gameObject.AddComponent<Camera>();
        opener.weaponUpgradesCamera = Child("BlacksmithCamera", opener.transform, new Vector3(0, 3, 2)).gameObject.AddComponent<Camera>();
        opener.skinsCamera = Child("TailorCamera", opener.transform, new Vector3(6, 3, 2)).gameObject.AddComponent<Camera>();

        hh.runemaster = BuildNPC("Runemaster", RunemasterTalkTile + Vector2Int.left, RunemasterTalkTile, GameData.runemasterTalk, opener.OpenUpgrades);
        hh.blacksmith = BuildNPC("Blacksmith", BlacksmithTalkTile + Vector2Int.left, BlacksmithTalkTile, GameData.blacksmithTalk, opener.OpenWeaponUpgrades);
        hh.tailor = BuildNPC("Tailor", TailorTalkTile + Vector2Int.right, TailorTalkTile, GameData.tailorTalk, opener.OpenSkins);
        BuildNPC("Warden", WardenTalkTile + Vector2Int.right, WardenTalkTile, GameData.wardenTalk, null).isHubWarden = true;

        // The turtle, petted from the tile in front of it; its celebration clip ends the celebration.
        var turtleGo = Root("Turtle");
        turtleGo.transform.position = new Vector3(TurtleTile.x, 0, TurtleTile.y + 1);
        var turtle = turtleGo.AddComponent<Turtle>();
        turtle.turtleAnimator = turtleGo.AddComponent<Animator>();
        var clips = new RuntimeAnimatorController();
        clips.events["CELEBRATION"] = new List<AnimationEvent> { new AnimationEvent { functionName = nameof(Turtle.FinishCelebration), time = 0.4f } };
        turtle.turtleAnimator.runtimeAnimatorController = clips;
        turtle.celebrationFX = Prefab("CelebrationFX");
        StepTrigger("PetTrigger", turtleGo.transform, TurtleTile, false).OnTrigger.AddListener(turtle.Pet);

        // A skin to find on the hub's board.
        var skin = Root("SkinPickup");
        skin.transform.position = new Vector3(SkinTile.x, 0, SkinTile.y);
        var found = skin.AddComponent<SkinReward>();
        found.unlockedSkin = GameData.levelData.allSkins[0];
        Child("Mesh", skin.transform).gameObject.AddComponent<MeshRenderer>();
        var pick = skin.AddComponent<EventTrigger>();
        pick.destroyWhenDone = true;
        pick.OnTrigger.AddListener(found.Interact);

        // The weapon altar: the portal manager's reward spawner, which offers a weapon once the altar is unlocked.
        var altar = Spawner(h);
        altar.transform.position = new Vector3(AltarTile.x, 0, AltarTile.y);
        altar.overrideRewards = true;
        altar.overriddenRewards = new List<RewardSpawner.Reward> { RewardSpawner.Reward.Weapon };
        altar.overriddenRewardCount = 1;
    }

    static NPC BuildNPC(string name, Vector2Int pos, Vector2Int talkTile, NPCDialogueData talk, UnityAction onInteract)
    {
        var go = Root(name);
        go.transform.position = new Vector3(pos.x, 0, pos.y);
        var npc = go.AddComponent<NPC>();
        npc.id = name;
        npc.dialogues = talk;
        npc.dialogueDelay = 0.2f;
        if (onInteract != null) npc.OnInteract.AddListener(onInteract);
        StepTrigger("TalkTrigger", go.transform, talkTile, false).OnTrigger.AddListener(npc.UIInteract);
        return npc;
    }

    // A trigger that fires each time the hero ends a move on its tile.
    static EventTrigger StepTrigger(string name, Transform parent, Vector2Int tile, bool once)
    {
        var t = Child(name, parent).gameObject.AddComponent<EventTrigger>();
        t.transform.position = new Vector3(tile.x, 0, tile.y);
        t.triggerOnce = once;
        return t;
    }

    // ---------------------------------------------------------------- every room's UI
    static partial void AddHubUI(UIManager ui)
    {
        var t = ui.transform;
        BuildPauseMenu(ui);

        var dh = ui.dialogueHolder = Child("DialogueHolder", t).gameObject.AddComponent<DialogueHolder>();
        dh.holder = Hidden("Box", dh.transform);
        dh.canvasGroup = dh.holder.AddComponent<CanvasGroup>();
        dh.text = Text("Line", dh.holder.transform);
        dh.portrait = Child("Portrait", dh.holder.transform).gameObject.AddComponent<Image>();
        dh.inputIcon = Child("InputIcon", dh.holder.transform).gameObject.AddComponent<Image>();

        var box = ui.npcStatusBoxPrefab = Prefab("NPCStatusBox").AddComponent<NPCStatusBox>();
        box.icon = Child("Icon", box.transform).gameObject.AddComponent<Image>();
        box.bg = Child("Background", box.transform).gameObject.AddComponent<Image>();

        BuildUnlockPopup(ui);
        if (current?.spec.hub == true) // the hub's shops turn the camera to their stall, and back as they close
        {
            ui.universalMerchant = BuildUniversalMerchant(t);
            ui.universalMerchant.OnClose.AddListener(Object.FindObjectOfType<CameraManager>(true).TransitionBack);
        }

        // The HUD's build: the weapon icon and the stat icons, selectable while paused.
        var w = ui.hUD.weaponIcon;
        w.isWeapon = true;
        w.selectable = w.GetComponent<Button>();
        w.image = w.gameObject.AddComponent<Image>();
        w.backgroundImage = Child("Background", w.transform).gameObject.AddComponent<Image>();
        w.outline = Child("Outline", w.transform).gameObject.AddComponent<Image>();
        w.text = Text("Text", w.transform);
    }

    static void BuildPauseMenu(UIManager ui)
    {
        var pause = ui.pauseMenu = Child("PauseMenu", ui.transform).gameObject.AddComponent<PauseMenu>();
        pause.holder = Hidden("Holder", pause.transform);
        pause.canvasGroup = pause.holder.AddComponent<CanvasGroup>();
        var ht = pause.holder.transform;
        pause.firstSelected = Button("Resume", ht, pause.Resume).gameObject;
        Button("Settings", ht, pause.OpenSettings);
        Button("GiveUp", ht, pause.RestartRun);
        Button("QuitToTitle", ht, pause.Quit);

        var popup = pause.confirmPopup = Hidden("ConfirmPopup", pause.transform).AddComponent<ConfirmPopup>();
        popup.canvasGroup = popup.gameObject.AddComponent<CanvasGroup>();
        popup.settingsCanvasGroup = pause.canvasGroup;
        popup.title = Child("Title", popup.transform).gameObject;
        popup.titlePlusSubtitle = Hidden("TitleAndSubtitle", popup.transform);
        Button("Confirm", popup.transform, popup.Interact);
        popup.cancelButton = Button("Cancel", popup.transform, popup.Cancel);
    }

    // The popup that shows a found skin or a newly unlocked weapon, closed with its OK button.
    static void BuildUnlockPopup(UIManager ui)
    {
        var popup = ui.unlockPopup = Child("UnlockPopup", ui.transform).gameObject.AddComponent<UnlockPopup>();
        var panel = popup.uiPanel = Hidden("Panel", popup.transform).AddComponent<UIPanel>();
        panel.inputLayer = InputManager.Layer.UIPrompt;
        panel.canvasGroup = panel.gameObject.AddComponent<CanvasGroup>();
        popup.title = Text("Title", panel.transform);
        popup.powerName = Text("PowerName", panel.transform);
        popup.prompt = Text("Prompt", panel.transform);
        popup.image = Child("Image", panel.transform).gameObject.AddComponent<Image>();
        panel.firstSelected = Button("OK", panel.transform, panel.Close).gameObject;
        popup.powerTypes = new Dictionary<Power.Type, UnlockPopup.PowerType>
        {
            [Power.Type.Skin] = new UnlockPopup.PowerType { title = GameData.Loc("Skin found"), prompt = GameData.Loc("Wear it at the tailor's") },
            [Power.Type.Weapon] = new UnlockPopup.PowerType { title = GameData.Loc("Weapon unlocked"), prompt = GameData.Loc("Find it at the weapon altar") },
        };
    }
}
