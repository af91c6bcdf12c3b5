using Prime31;
using UnityEngine;

public class FacebookController : MonoBehaviour
{
    private void Start()
    {
        Debug.Log("InitFacebookController");

        // Sets up Prime31's Android Facebook plugin once, when this component starts.
        FacebookAndroid.init(true);
    }
}
