/*
 * Drives the cheat panel UI. Start shows the cheat toggle only when the build config enables
 * cheats without hiding them, then loads the saved cheat flags into the toggles and the game speed
 * into the label. ToggleCheatsPanel opens or closes the panel and the Cheats input layer together,
 * and resets the panel to the default cheat list each time. OpenCustomCheats replaces the default
 * list with temporary buttons built from parallel name, action and optional sprite lists.
 * CloseCustomCheats restores the default list and destroys those buttons.
 */
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolUtils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Renrovio.CoolUtils.MathUtils;
using static Utils;

public class CheatMenu : MonoBehaviour
{
    public Toggle cheatToggle;
    public TMP_Text cheatButtonText;
    public GameObject cheatsPanel;
    public GameObject defaultCheatsPanel;
    public GameObject customCheatsPanel;
    public GameObject cancelCustomCheatsButton;
    public CanvasGroup canvasGroup;

    public TMP_Text speedSlider;
    public Toggle2 enemiesDontPlay;
    public Toggle2 heroCantDrown;
    public Toggle2 videoControls;

    public Toggle2 dealOneDamage;
    public Toggle2 dodgeEverything;
    public Toggle2 moveEverywhere;

    public Toggle2 oneShotEveryone;
    public Toggle2 allOfTheAbove;

    public Button2 cheatButtonPrefab;

    public void Start()
    {
        cheatToggle.gameObject.SetActive(Managers.S.buildData.gameConfig.enableCheats && !Managers.S.buildData.gameConfig.hideCheats);
        InitButtons();
    }
    public void InitButtons()
    {
        // The toggles show the cheat flags kept in the save, and the label its game speed.
        CheatSave cheats = Managers.S.cheats;
        enemiesDontPlay.isOn = cheats.enemiesDontPlay;
        heroCantDrown.isOn = cheats.heroCantDrown;
        videoControls.isOn = cheats.videoControlsEnabled;
        dealOneDamage.isOn = cheats.dealOneDamage;
        dodgeEverything.isOn = cheats.dodgeEverything;
        moveEverywhere.isOn = cheats.moveEverywhere;
        oneShotEveryone.isOn = cheats.oneShotEveryone;
        UpdateSpeedSlider();
    }
    public void UpdateSpeedSlider()
    {
        // A speed of about zero is treated as unset and written back as 1, so the label never
        // reads 0%. For example, 1.25 becomes "Speed 125%".
        if (Managers.S.cheats.gameSpeed.IsAbout(0f))
        {
            Managers.S.cheats.gameSpeed = 1f;
        }
        speedSlider.text = $"Speed {(Managers.S.cheats.gameSpeed * 100f).Round()}%";
    }
    public void ToggleCheatsPanel(bool input)
    {
        cheatToggle.isOn = input;
        cheatsPanel.SetActive(input);
        cheatButtonText.text = input ? "Close" : "Cheat";

        // Closing the custom list here means the panel opens and closes on the default cheats,
        // with any generated buttons destroyed.
        CloseCustomCheats();

        Managers.INPUT.SetLayerActive(InputManager.Layer.Cheats, input);
    }
    public void OpenCustomCheats<T>(
        IEnumerable<T> list,
        System.Func<T, string> name,
        System.Func<T, System.Action> action,
        System.Func<T, Sprite> textures = null)
    {
        // The source is materialized once, so the name, action and sprite projections read the
        // same items in the same order. This keeps the three lists index-aligned even for a lazy
        // sequence.
        IEnumerable<T> enumerable = list.ToList();
        OpenCustomCheats(
            enumerable.Select(name).ToList(),
            enumerable.Select(action).ToList(),
            textures == null ? null : enumerable.Select(textures).ToList()
        );
    }
    public void OpenCustomCheats(
        List<string> names,
        List<System.Action> actions,
        List<Sprite> textures = null)
    {
        defaultCheatsPanel.SetActive(false);
        customCheatsPanel.SetActive(true);
        cancelCustomCheatsButton.SetActive(true);
        // Builds a button for each index up to names.Count. Actions and textures use the same
        // index, so they must be at least as long as names.
        this.For(names.Count, i =>
        {
            var button = Instantiate(cheatButtonPrefab, customCheatsPanel.transform);
            button.GetComponentInChildren<TMPro.TMP_Text>().text = names[i];
            // The lambda captures this call's own i, so each button invokes the action at its own
            // index.
            button.onClick.AddListener(() => actions[i].Invoke());
            // The icon is the first child that has an Image. With no textures it is hidden rather
            // than left showing the prefab's sprite.
            var icon = button.Children().Select(t => t.GetComponent<Image>()).NotNull().FirstOrDefault();
            if (textures == null)
            {
                icon.gameObject.SetActive(false);
            }
            else
            {
                icon.gameObject.SetActive(true);
                icon.sprite = textures[i];
            }
        });
    }
    public void CloseCustomCheats()
    {
        defaultCheatsPanel.SetActive(true);
        customCheatsPanel.SetActive(false);
        cancelCustomCheatsButton.SetActive(false);
        // Clearing every generated button here lets the next OpenCustomCheats start from an empty
        // panel.
        customCheatsPanel.transform.Children().Destroy();
    }
}
