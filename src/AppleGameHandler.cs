/*
 * Serializable class whose SetupAppleData takes an Apple user id and credential and performs no
 * work with them.
 */
using System;
using AppleAuth.Interfaces;

[Serializable]
public class AppleGameHandler
{
    public void SetupAppleData(string appleUserId, ICredential receivedCredential)
    {
    }
}
