using UnityEngine;

/// <summary>
/// Makes and sends the signed requests to the game server; created on first use.
/// </summary>
public class NetworkController : MonoBehaviour
{
    /// <summary>
    /// Server address every method name is appended to.
    /// </summary>
    public static string BASE_URL = "https://api.game-studio.example/";

    private static NetworkController _instance;

    public static NetworkController Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("NetworkController");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<NetworkController>();
            }

            return _instance;
        }
    }

    /// <summary>
    /// A new request component; it sends once and then removes itself.
    /// </summary>
    public Request CreateRequest()
    {
        return gameObject.AddComponent<Request>();
    }

    public void GenericSend<T>(Request request, string url, Callback<T> onSuccess, Callback onFailure = null)
        where T : Response, new()
    {
        request.Send<T>(url, onSuccess, onFailure);
    }
}
