/*
 * Gathers time-to-kill figures for a level and posts them, with a player-written description, to a
 * web form. Init runs after this.Wait(1, Init); it records the enemy count and subscribes to phase
 * and quest events. Each phase raises turns, and raises combatTurns while enemies are visible.
 * When the quest completes, a prompt menu opens, and sending builds the form from those counters.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Renrovio.SmartEvents;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using System.Collections;
using Renrovio.CoolUtils;

public class TTKTest : MonoBehaviour
{
    public bool editState;
    public int enemies;
    public int turns;
    public int combatTurns;
    public GameObject menu;
    public TMP_InputField description;
    public Button sendButton;

    public void Awake()
    {
        // Nothing is counted or subscribed unless fights are enabled.
        if (!Managers.B.enableFight) return;
        this.Wait(1, Init);
    }

    public void Update()
    {
        // Sending stays blocked until the description box has text.
        sendButton.interactable = description.text != "";
    }

    public void Init()
    {
        // This runs once, before the listeners are added, and its increment counts the opening
        // turn as a combat turn.
        OnLevelStart();
        Managers.U.OnPhaseStart.AddListener(OnPhaseStart);
        Managers.L.OnQuestComplete.AddListener(OnLevelEnd);
    }

    public void OnLevelStart()
    {
        enemies = Managers.U.enemies.Count;
        combatTurns++;
    }

    public void OnPhaseStart()
    {
        turns++;
        if (Managers.U.visibleEnemies.Count > 0) {
            combatTurns++;
        }
    }

    public void OnLevelEnd()
    {
        menu.SetActive(true);
        Managers.INPUT.SetLayerActive(InputManager.Layer.UIPrompt, true);
        turns--;
    }

    /// <summary>
    /// The coroutine runs up to its first yield inside StartCoroutine. That way the form reads the
    /// description before the menu is hidden and the prompt input layer is switched off.
    /// </summary>
    public void OnClickSend() {StartCoroutine(_SendForm()); menu.SetActive(false); Managers.INPUT.SetLayerActive(InputManager.Layer.UIPrompt, false);}

    public IEnumerator _SendForm()
    {
        WWWForm form = new WWWForm();
        form.AddField(GetLevelFieldName(), SceneManager.GetActiveScene().name);
        form.AddField(GetTurnsFieldName(), turns);
        form.AddField(GetCombatTurnsFieldName(), combatTurns);
        form.AddField(GetEnemiessFieldName(), enemies);
        // Combat turns per enemy, using float division: 6 combat turns over 4 enemies posts 1.50.
        // Zero enemies gives infinity rather than an exception.
        form.AddField(GetTTKFieldName(), ((float)combatTurns/enemies).ToString("N2"));
        form.AddField(GetDescriptionFieldName(), description.text);

        var url = GetFormUrl();
        UnityWebRequest request = UnityWebRequest.Post(url, form);
        yield return request.SendWebRequest();

        var error = request.result == UnityWebRequest.Result.Success ? "" : $" ({request.error}))";
        Debug.Log($"Request sent. Result : {request.result}{error}");
    }

    public string GetFormUrl()            {return "https://docs.google.com/forms/u/0/d/e/YOUR_TTK_FORM_ID/formResponse";}

    public string GetLevelFieldName()     {return "entry.946906693";}
    public string GetTurnsFieldName()     {return "entry.2133298256";}
    public string GetCombatTurnsFieldName() {return "entry.1565733964";}
    public string GetEnemiessFieldName()  {return "entry.1393979553";}
    public string GetTTKFieldName()       {return "entry.1309653023";}
    public string GetDescriptionFieldName() {return "entry.686585573";}
}
