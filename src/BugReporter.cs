/*
 * Lets players send feedback from an in-game panel. The open button shows only while the config
 * enables it and fewer than 20 reports were sent in the last seven days, kept as timestamps in the
 * save. Sending records a timestamp and posts the form in a coroutine when the backend is enabled.
 * It then closes and clears the panel and flashes a thank-you message.
 */
using Renrovio.CoolUtils;
using Renrovio.CoolerTween;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BugReporter : MonoBehaviour
{
    // Inspector data

    public bool editState;
    public bool open;
    public GameObject openButton;
    public TMP_Text thankYouMessage;
    public CanvasGroup canvasGroup;
    public TMP_Dropdown feedbackType;
    public TMP_InputField description;
    public TMP_InputField contactInfo;
    public Toggle GDPRCheckbox;
    public Button sendButton;
    public TMP_Text sendButtonText;

    // MonoBehaviour

    public void Start()
    {
        UpdateOpenButton();
    }

    public void Update()
    { 
        UpdateSendButton();
    }

    // Internals

    public void UpdateOpenButton()
    {
        // Timestamps come from ToString("u") in PressSendButton; each is dropped once it is more
        // than seven days old.
        bool OlderThanAWeek(string dt) => DateTime.Parse(dt).AddDays(7).IsStrictlyEarlierThan(DateTime.Now);
        Managers.S.save.bugReportDatetimes.RemoveAll(OlderThanAWeek);

        bool isActive = Managers.S.buildData.gameConfig.enableBugReporter && Managers.S.save.bugReportDatetimes.Count < 20;
        openButton.SetActive(isActive);
    }

    public void SetOpen(bool newOpen)
    {
        // Repeated calls with the same state return early, so the input layer and fade are not
        // retriggered.
        if (open == newOpen) return;

        open = newOpen;

        Managers.INPUT.SetLayerActive(InputManager.Layer.UIPrompt, newOpen);
        canvasGroup.blocksRaycasts = newOpen;
        canvasGroup.interactable = newOpen;
        // Killing running tweens lets a close interrupt an unfinished open fade, and the reverse.
        canvasGroup.KillTweens();
        canvasGroup.TweenAlphaTo(newOpen.ToInt(), 0.25f, newOpen ? Style.EaseOut : Style.EaseIn);
    }

    public void ClearValues()
    {
        feedbackType.value = 0;
        description.text = "";
        contactInfo.text = "";
        GDPRCheckbox.isOn = false;
    }

    public void UpdateSendButton()
    {
        // Rechecked every frame from Update: an empty description or unchecked consent box
        // disables sending.
        sendButton.interactable = description.text != "" && GDPRCheckbox.isOn;
        sendButtonText.alpha = sendButton.interactable ? 1f : 0.25f;
    }

    public void PressSendButton()
    {
        // The timestamp and UI reset below happen even when the backend is off, so the weekly
        // limit still counts.
        if (Managers.S.buildData.gameConfig.enableBugReporterBackend)
        {
            StartCoroutine(_SendForm());
        }

        Managers.S.save.bugReportDatetimes.Add(DateTime.Now.ToString("u"));
        ClearValues();
        SetOpen(false);
        UpdateOpenButton();
        thankYouMessage.TweenAlphaTo(1, 0.5f, Style.EaseOut);
        DelayUtils.Wait(this, 1f, () => thankYouMessage.TweenAlphaTo(0, 1f, Style.EaseIn));
    }

    public IEnumerator _SendForm()
    {
        WWWForm form = new WWWForm();
        form.AddField(GetVersionFieldName(), Application.version);
        form.AddField(GetLevelFieldName(), SceneManager.GetActiveScene().name);
        form.AddField(GetIssueFieldName(), feedbackType.GetValue());
        form.AddField(GetDescriptionFieldName(), description.text);
        form.AddField(GetContactFieldName(), contactInfo.text);

        UnityWebRequest www = UnityWebRequest.Post(GetFormUrl(), form);
        yield return www.SendWebRequest();

        // Suffix stays empty on success and carries the request error otherwise; the result is
        // only logged.
        string subMessage = www.result == UnityWebRequest.Result.Success ? "" : " (" + www.error + ")";

        Debug.Log($"Request sent. Result : {www.result}{subMessage}");
    }

    /// <summary>
    /// Endpoint and field keys for the post; each key pairs with one AddField in _SendForm.
    /// </summary>
    public string GetFormUrl() => "https://docs.google.com/forms/u/0/d/e/FORM_ID_PLACEHOLDER/formResponse";
    public string GetVersionFieldName() => "entry.560226888";
    public string GetLevelFieldName() => "entry.1182776689";
    public string GetIssueFieldName() => "entry.57775661";
    public string GetDescriptionFieldName() => "entry.1012270080";
    public string GetContactFieldName() => "entry.1969120147";
}
