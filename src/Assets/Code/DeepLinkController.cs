/*
 * On Start, registers this GameObject's name as the deep-link receiver and two URL schemes. It
 * maps the "facebook" command to LoginToFacebook, which ignores its parameter.
 */
using UnityEngine;

public class DeepLinkController : MonoBehaviour {


    void Start()
    {
        Platform.RegisterDeepLinkObject(gameObject.name);

        Platform.RegisterDeepLinkScheme("pegglex");
        Platform.RegisterDeepLinkScheme("pegglex-ios");

        Platform.RegisterDeepLinkCommand("facebook", "LoginToFacebook");

    }


    void LoginToFacebook(string param)
    {
        SharedManagers.facebookManager.FBLogin("DeepLink");
    }


}
