/*
 * Posts the length of a finished run and its current room to a web form whenever the level reports
 * victory or defeat. The duration comes from the run's SPEND_MILLISECONDS achievement counter and
 * is converted to minutes. It is sent as the minutes part and the fraction times 60, joined by a
 * colon, so 12.5 minutes posts "12:30"; the request's outcome is only logged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Renrovio.SmartEvents;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

public class RunDurationTool : MonoBehaviour {
    public void Start() {
        // Victory and defeat start the same coroutine, so each fired event posts one form.
        Managers.L.OnVictory.AddListener(() => {
            StartCoroutine(_SendForm());
        });
        Managers.L.OnDefeat.AddListener(() => {
            StartCoroutine(_SendForm());
        });
    }

    public IEnumerator _SendForm() {
        WWWForm form = new();
        float fullDurationMinutes = (float)TimeSpan.FromMilliseconds(Managers.S.currentRun.achievements.Get(Achievements.Type.SPEND_MILLISECONDS))
            .TotalMinutes;
        
        form.AddField(GetDurationFieldName(), $"{fullDurationMinutes.RoundDown()}:{(fullDurationMinutes.Frac() * 60).Round()}");
        form.AddField(GetLevelsFieldName(), Managers.S.currentRun.currentRoom);

        var url = GetFormUrl();
        UnityWebRequest request = UnityWebRequest.Post(url, form);
        yield return request.SendWebRequest();

        // This is empty on success; otherwise the request's error text is added to the log line.
        var error = request.result == UnityWebRequest.Result.Success ? "" : $" ({request.error}))";
        Debug.Log($"Request sent. Result : {request.result}{error}");
    }

    public string GetFormUrl() {return "https://docs.google.com/forms/u/0/d/e/YOUR_RUN_DURATION_FORM_ID/formResponse";}

    public string GetDurationFieldName() {return "entry.1456036230";}
    public string GetLevelsFieldName() {return "entry.2105837253";}
}
