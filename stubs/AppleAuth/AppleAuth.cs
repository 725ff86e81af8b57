// Stand-in for the Sign in with Apple Unity plugin (AppleAuth, .Interfaces, .Native, .Enums): the
// platform is not supported here, so every sign-in or credential request answers through its error callback.
using System;
using AppleAuth.Enums;
using AppleAuth.Interfaces;

namespace AppleAuth.Enums
{
    [Flags]
    public enum LoginOptions { None = 0, IncludeFullName = 1 << 0, IncludeEmail = 1 << 1 }

    public enum CredentialState { Revoked = 0, Authorized = 1, NotFound = 2, Transferred = 3 }

    public enum AuthorizationErrorCode { Unknown = 1000, Canceled = 1001, InvalidResponse = 1002, NotHandled = 1003, Failed = 1004 }
}

namespace AppleAuth.Interfaces
{
    public interface ICredential
    {
        string User { get; }
    }

    public interface IAppleIDCredential : ICredential
    {
        byte[] IdentityToken { get; }
    }

    public interface IAppleError
    {
        int Code { get; }
        string Domain { get; }
        string LocalizedDescription { get; }
        string[] LocalizedRecoveryOptions { get; }
        string LocalizedRecoverySuggestion { get; }
        string LocalizedFailureReason { get; }
    }

    public interface IPayloadDeserializer { }

    public interface IAppleAuthManager
    {
        void QuickLogin(AppleAuthQuickLoginArgs quickLoginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback);
        void LoginWithAppleId(AppleAuthLoginArgs loginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback);
        void GetCredentialState(string userId, Action<CredentialState> successCallback, Action<IAppleError> errorCallback);
        void SetCredentialsRevokedCallback(Action<string> credentialsRevokedCallback);
        void Update();
    }
}

namespace AppleAuth.Native
{
    public class PayloadDeserializer : IPayloadDeserializer { }

    /// <summary>本平台不支援時回傳的錯誤。</summary>
    public class AppleError : IAppleError
    {
        public int Code { get; set; } = (int)AuthorizationErrorCode.Failed;
        public string Domain { get; set; } = "com.apple.AuthenticationServices.AuthorizationError";
        public string LocalizedDescription { get; set; } = "Sign in with Apple is not supported on this platform";
        public string[] LocalizedRecoveryOptions { get; set; } = new string[0];
        public string LocalizedRecoverySuggestion { get; set; }
        public string LocalizedFailureReason { get; set; } = "Unsupported platform";
    }
}

namespace AppleAuth
{
    public struct AppleAuthLoginArgs
    {
        public readonly LoginOptions Options;
        public readonly string Nonce;
        public readonly string State;

        public AppleAuthLoginArgs(LoginOptions options, string nonce = null, string state = null)
        {
            Options = options;
            Nonce = nonce;
            State = state;
        }
    }

    public struct AppleAuthQuickLoginArgs
    {
        public readonly string Nonce;
        public readonly string State;

        public AppleAuthQuickLoginArgs(string nonce = null, string state = null)
        {
            Nonce = nonce;
            State = state;
        }
    }

    public class AppleAuthManager : IAppleAuthManager
    {
        public AppleAuthManager(IPayloadDeserializer payloadDeserializer) { }

        /// <summary>
        /// Always false, even on Apple platforms, where the plugin reports true.
        /// </summary>
        public static bool IsCurrentPlatformSupported => false;

        /// <summary>
        /// The error callback runs at once, inside the calling method. The plugin answers later,
        /// through Update.
        /// </summary>
        static void Fail(Action<IAppleError> errorCallback) => errorCallback?.Invoke(new Native.AppleError());

        public void QuickLogin(Action<ICredential> successCallback, Action<IAppleError> errorCallback) => Fail(errorCallback);
        public void QuickLogin(AppleAuthQuickLoginArgs quickLoginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback) => Fail(errorCallback);
        public void LoginWithAppleId(LoginOptions options, Action<ICredential> successCallback, Action<IAppleError> errorCallback) => Fail(errorCallback);
        public void LoginWithAppleId(AppleAuthLoginArgs loginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback) => Fail(errorCallback);
        public void GetCredentialState(string userId, Action<CredentialState> successCallback, Action<IAppleError> errorCallback) => Fail(errorCallback);
        /// <summary>
        /// The callback is discarded, so a revocation is never reported. The plugin keeps it and
        /// calls it.
        /// </summary>
        public void SetCredentialsRevokedCallback(Action<string> credentialsRevokedCallback) { }
        public void Update() { }
    }
}
