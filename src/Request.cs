using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Component for one signed form request; the success, error and timeout paths all end with
/// Destroy(this), so a Request is meant to send once.
/// </summary>
public class Request : MonoBehaviour
{
    /// <summary>
    /// timeout (in seconds)
    /// </summary>
    public static int Timeout = 15;

    public static int Thresold = 5;

    /// <summary>
    /// Field renames shared by all requests; when a name is a key here, every AddField overload
    /// sends the mapped name instead.
    /// </summary>
    private static Dictionary<string, string> xlate = new Dictionary<string, string>();

    /// <summary>
    /// Secret key used to sign all requests
    /// </summary>
    private string secret = "YOUR_REQUEST_SIGNING_SECRET";

    /// <summary>
    /// Blocker message displayed when this request is active
    /// </summary>
    public string blockerMessage;

    public bool logFailure = true;

    /// <summary>
    /// form contents to be sent with request
    /// this object is used to construct a signed form string to be sent across the network
    /// </summary>
    private WWWForm form = new WWWForm();

    /// <summary>
    /// url request object used during transmit
    /// </summary>
    private WWW www;

    /// <summary>
    /// Maps Localization.language to the "ll" value; a language missing here makes the lookup in
    /// GetSignedForm throw KeyNotFoundException.
    /// </summary>
    private Dictionary<string, string> languageShortcuts = new Dictionary<string, string>()
    {
        {"en", "English"},
        {"de", "German"},
        {"pt", "Portuguese"},
        {"es", "Spanish"},
        {"ru", "Russian"},
        {"ua", "Ukrainian"},
    };

    /// <summary>
    /// automatically add platform
    /// </summary>
    void Awake()
    {
        // Runs when the component is added, so platform is in the form before any field from the
        // caller.
        AddField("platform", Platform.GetName().ToLower());
    }

    /// <summary>
    /// Add a field to request
    /// </summary>
    /// <param name="name">field name</param>
    /// <param name="value">field value</param>
    public void AddField(string name, string value)
    {
        if (xlate.ContainsKey(name))
        {
            name = xlate[name];
        }
        form.AddField(name, value);
    }

    /// <summary>
    /// Add a field to request
    /// </summary>
    /// <param name="name">field name</param>
    /// <param name="value">field value</param>
    public void AddField(string name, int value)
    {
        if (xlate.ContainsKey(name))
        {
            name = xlate[name];
        }
        form.AddField(name, value);
    }

    /// <summary>
    /// Add a field to request
    /// </summary>
    /// <param name="name">field name</param>
    /// <param name="value">field value</param>
    public void AddField(string name, bool value)
    {
        if (xlate.ContainsKey(name))
        {
            name = xlate[name];
        }
        // Booleans are sent as 1 or 0.
        form.AddField(name, value ? 1 : 0);
    }

    /// <summary>
    /// Add a field to request
    /// </summary>
    /// <param name="name">field name</param>
    /// <param name="value">field value</param>
    public void AddField(string name, float value)
    {
        if (xlate.ContainsKey(name))
        {
            name = xlate[name];
        }
        // Sent with one decimal place and a point, e.g. 2.46 is sent as "2.5".
        form.AddField(name, value.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Send request
    /// </summary>
    /// <typeparam name="T">expected response type</typeparam>
    /// <param name="URL">URL to send request to</param>
    public void Send<T>(string URL) where T : Response, new()
    {
        Send<T>(URL, null);
    }

    /// <summary>
    /// Send request
    /// </summary>
    /// <typeparam name="T">expected response type</typeparam>
    /// <param name="URL">URL to send request to</param>
    public void Send<T>(string URL, Callback<T> OnSuccess) where T : Response, new()
    {
        Send<T>(URL, OnSuccess, null);
    }

    /// <summary>
    /// Send request
    /// </summary>
    /// <typeparam name="T">expected response type</typeparam>
    /// <param name="URL">URL to send request to</param>
    /// <param name="OnSuccess">code used when successful</param>
    /// <param name="OnFailure">code used when request fails</param>
    public void Send<T>(string URL, Callback<T> OnSuccess, Callback OnFailure) where T : Response, new()
    {
        StartCoroutine(SendCoroutine(URL, OnSuccess, OnFailure));
    }

    public void Cancel()
    {
        // Stops a pending send, so neither OnSuccess nor OnFailure runs after a cancel.
        StopAllCoroutines();
        Debug.Log("request canceled");
        if (!String.IsNullOrEmpty(this.blockerMessage))
        {
            Debug.Log("blocker should be downed: " + blockerMessage);
        }
        Destroy(this);
    }

    /// <summary>
    /// Sends the request.
    /// </summary>
    /// <returns>The request.</returns>
    /// <param name="URL">U.</param>
    public IEnumerator SendCoroutine<T>(String URL, Callback<T> OnSuccess, Callback OnFailure)
        where T : Response, new()
    {
        // Fails at once, before the form is signed or any WWW is created.
        if (!DeviceUtils.IsNetworkReachable)
        {
            Debug.LogWarning("Request: Network is not reachable");
            if (OnFailure != null)
            {
                OnFailure();
            }

            yield break;
        }

        www = new WWW(URL, GetSignedForm(form));

        // Real time is used, so Time.timeScale does not stretch the wait; with Timeout 15, a reply
        // not done 15 seconds after sending counts as timed out.
        float stop = Time.realtimeSinceStartup + Timeout;
        while (!www.isDone && Time.realtimeSinceStartup < stop)
        {
            yield return null;
        }

        T response = new T();

        if (www.isDone)
        {
            response.request = this;
            // Any reply without a transport error goes to OnSuccess, even a body that is not JSON
            // or a non-200 code, so callers must check response.code.
            if (www.error == null)
            {
                Hashtable ht = MiniJsonExtensions.hashtableFromJson(www.text);
                if (ht != null)
                {
                    response.FromJson(ht);
                }
                if (response.code == Response.CODE_AUTHREQUIRED)
                {
                    Debug.LogWarning("caught auth required");
                }

                if (OnSuccess != null)
                {
                    OnSuccess(response);
                }
            }
            else
            {
                if (OnFailure != null)
                {
                    OnFailure();
                }

                Debug.LogWarning("Request OnFailure");
            }
        }
        else
        {
            // The unfinished transfer is disposed before the failure is reported.
            www.Dispose();
            if (OnFailure != null)
            {
                OnFailure();
            }

            Debug.LogWarning("Request timed out");
        }

        Destroy(this);
    }

    /// <summary>
    /// Gets The key as a byte array to use for signing requests
    /// </summary>
    /// <returns>The key.</returns>
    private byte[] GetTheKey()
    {
        // The key joins BASE_URL and the secret, so the same form gets a different signature for
        // each server.
        string skey = NetworkController.BASE_URL + secret;
        return Encoding.UTF8.GetBytes(skey);
    }

    /// <summary>
    /// Returns a signed form object from passed form data.
    /// </summary>
    /// <returns>The signed form.</returns>
    /// <param name="origForm">Orig form.</param>
    private WWWForm GetSignedForm(WWWForm origForm)
    {
        // "ll" goes into the same form before hashing, so it is covered by the signature; adding
        // it after ComputeHash would leave it unsigned.
        AddField("ll", languageShortcuts[Localization.language]);

        byte[] hash;

        // HMAC-SHA256 over the raw encoded form bytes; the server must hash exactly the decoded
        // "sr" bytes.
        using (HMAC hmac = new HMACSHA256(GetTheKey()))
        {
            hash = hmac.ComputeHash(origForm.data);
        }

        WWWForm ret = new WWWForm();

        string s1 = "sr";
        string s2 = "rs";

        // The sent form has only two fields: "sr" is the base64 form body and "rs" the base64 of
        // its 32-byte hash (44 characters).
        ret.AddField(s1, Convert.ToBase64String(origForm.data));
        ret.AddField(s2, Convert.ToBase64String(hash));

        return ret;
    }

    public void UseToken()
    {
        if (PlayerPrefs.HasKey("authtoken"))
        {
            string token = PlayerPrefs.GetString("authtoken");
            // A stored token that is empty is not sent.
            if (token != string.Empty)
            {
                AddField("authtoken", token);
            }
        }
    }
}
