/*
 * Serializable holder for the Sign in with Apple parent object and button, letting callers show or
 * hide the parent and turn the button's input on or off separately.
 */
using AppleAuth;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using AppleAuth.Interfaces;
using AppleAuth.Native;

[Serializable]
public class AppleLoginHandler
{
    [FormerlySerializedAs("SignInWithAppleParent")]
    [SerializeField]
    private GameObject _signInWithAppleParent;

    [FormerlySerializedAs("SignInWithAppleButton")]
    [SerializeField]
    private Button _signInWithAppleButton;

    public void SetSignInWithAppleButton(bool visible, bool enabled)
    {
        _signInWithAppleParent.SetActive(visible);
        // Disabling the Button component stops clicks but leaves it drawn.
        _signInWithAppleButton.enabled = enabled;
    }
}
