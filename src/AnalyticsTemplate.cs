/*
 * Shows the bare pattern AnalyticsManager follows: fill a WWWForm with entry keys and values, POST
 * it to the form response URL from a coroutine, then log the result and any error once the request
 * finishes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class AnalyticsTemplate : MonoBehaviour
{
    // Form adress : https://docs.google.com/forms/d/e/[formId]/formResponse
    
    public string GetFormUrl() => "https://docs.google.com/forms/u/0/d/e/[formId]/formResponse";
    public string GetVariable1FieldName() => "entry.[id]";
    public string GetVariable2FieldName() => "entry.[id]";

    public void SendForm()
    {
        StartCoroutine(_SendForm());
    }
    
    public IEnumerator _SendForm()
    {
        WWWForm form = new WWWForm();
        form.AddField(GetVariable1FieldName(), "prout");
        form.AddField(GetVariable2FieldName(), 4);

        var request = UnityWebRequest.Post(GetFormUrl(), form);
        yield return request.SendWebRequest();

        var result = request.result == UnityWebRequest.Result.Success ? "" : $" ({request.error}))";
        
        Debug.Log($"Request sent. Result : {request.result}{result}");
    }

}
