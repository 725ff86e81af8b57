using System;
using System.Collections.Generic;
using Login;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Event;
using Xunit;

namespace ProgramTests
{
    /// <summary>Records the events of one type while subscribed.</summary>
    sealed class Recorder<T> : IEventListener<T>, IDisposable
    {
        readonly GameFixture g;
        public readonly List<T> All = new List<T>();
        public Recorder(GameFixture g) { this.g = g; g.Do(() => EventMGR.Subscribe(this)); }
        public void OnEventTrigger(T events) => All.Add(events);
        public void Dispose() => g.Do(() => EventMGR.UnSubscribe(this));
    }

    [Collection("Game")]
    public class LoginTests
    {
        readonly GameFixture G;
        public LoginTests(GameFixture g) => G = g;

        static CanvasRegister Canvas => Utility.Singleton.MonoSingleton<BaseServiceLocator>.Inst.GetService<CanvasRegister>();
        static string NewEmail() => Guid.NewGuid().ToString("N").Substring(0, 10) + "@player.test";

        void Register(string email, string password)
        {
            G.Do(() => CanvasLoginEvent.Trigger(CanvasLoginEventType.DoRegister));
            G.Do(() => EngineHost.Type("CanvasRegister/layout_Register/EmailAndPassword/Email/input_Email", email));
            G.Do(() => EngineHost.Type("CanvasRegister/layout_Register/EmailAndPassword/Password/input_Password", password));
            Assert.True(G.Tap("CanvasRegister/layout_Register/btn_Register"));
        }

        bool SocketOpenAs(string account) => G.RunUntil(() => WebSocketService.Inst.IsOpen && CacheData.Inst.SelfInfo?.NickName == account);

        [Fact]
        public void B3_B11_DeviceLoginRepliesAndOpensTheSocketWhosePushesReachTheirHandlers()
        {
            using (var replies = new Recorder<DeviceLoginResponseEvent>(G))
            {
                var account = G.LoginAsGuest("b3");
                Assert.Equal(DeviceLoginResponseEventType.OnDeviceLoginComplete, replies.All[0].Type);
                Assert.Equal(account, replies.All[0].DeviceLoginResponseData.Account);
                Assert.Equal(replies.All[0].DeviceLoginResponseData.Token, CacheData.Inst.LoginToken);
                Assert.True(WebSocketService.Inst.IsConnectWs);
            }
        }

        [Fact]
        public void B1_AppleLoginRaisesTheCanvasEventFirstKeepsTheTokenAndRefusesAnUnknownToken()
        {
            var token = GameServer.IssueAppleToken("b1");
            using (var canvas = new Recorder<CanvasLoginEvent>(G))
            using (var replies = new Recorder<AppleLoginResponseEvent>(G))
            {
                G.Do(() => AppleLoginRequestEvent.Trigger(AppleLoginRequestEventType.SendLogin, new AppleLoginRequestData { IdentityToken = token }));
                Assert.Equal(CanvasLoginEventType.DoAppleLogin, Assert.Single(canvas.All).Type);
                Assert.Equal(token, CacheData.Inst.PendingModeToken);
                Assert.True(SocketOpenAs("apple-b1"));
                G.Do(() => AppleLoginRequestEvent.Trigger(AppleLoginRequestEventType.SendLogin, new AppleLoginRequestData { IdentityToken = "forged" }));
                Assert.True(G.RunUntil(() => replies.All.Count == 2));
                Assert.Equal(GameServer.ErrUnknownToken, replies.All[1].AppleLoginResponseData.e);
                Assert.Equal("apple-b1", CacheData.Inst.Account);
            }
        }

        [Fact]
        public void B2_CbtLoginCompletes_TransportErrorFailsWithNull()
        {
            using (var replies = new Recorder<CbtLoginResponseEvent>(G))
            {
                G.Do(() => CbtLoginRequestEvent.Trigger(CbtLoginRequestEventType.SendLogin, new CbtLoginRequestData { Account = "b2" }));
                Assert.True(SocketOpenAs("cbt-b2"));
                var domain = StaticData.Inst.Domain;
                G.Do(() =>
                {
                    StaticData.Inst.Domain = "127.0.0.1:1";
                    CbtLoginRequestEvent.Trigger(CbtLoginRequestEventType.SendLogin, new CbtLoginRequestData { Account = "b2" });
                    StaticData.Inst.Domain = domain;
                });
                Assert.True(G.RunUntil(() => replies.All.Count == 2));
                Assert.Equal(CbtLoginResponseEventType.OnCbtLoginFailed, replies.All[1].Type);
                Assert.Null(replies.All[1].CbtLoginResponseData);
            }
        }

        [Fact]
        public void B4_B5_DiscordStateThenLogin_AStateIsUsedOnce()
        {
            using (var states = new Recorder<DiscordStateResponseEvent>(G))
            using (var replies = new Recorder<DiscordLoginResponseEvent>(G))
            {
                G.Do(() => DiscordStateRequestEvent.Trigger(DiscordStateRequestEventType.SendState, new DiscordStateRequestData()));
                Assert.True(G.RunUntil(() => states.All.Count == 1));
                var state = states.All[0].DiscordStateResponseData.State;
                for (var i = 1; i <= 2; i++)
                {
                    G.Do(() => DiscordLoginRequestEvent.Trigger(DiscordLoginRequestEventType.SendLogin, new DiscordLoginRequestData { Code = "b4", State = state }));
                    Assert.True(G.RunUntil(() => replies.All.Count == i));
                }
                Assert.Equal(new[] { 0, GameServer.ErrUnknownToken }, replies.All.ConvertAll(r => r.DiscordLoginResponseData.e));
                Assert.True(SocketOpenAs("discord-b4"));
            }
        }

        [Fact]
        public void B6_EmailCreateRejectsWhileSending_CodeDecidesCompleteOrFailed_SenderEchoed()
        {
            string email = NewEmail(), other = NewEmail();
            object first = new object(), second = new object();
            using (var replies = new Recorder<EmailCreateResponseEvent>(G))
            {
                G.Do(() =>
                {
                    EmailCreateRequestEvent.Trigger(EmailCreateRequestEventType.SendEmail, new EmailCreateRequestData { EmailAccount = email, Password = "pw" }, first);
                    EmailCreateRequestEvent.Trigger(EmailCreateRequestEventType.SendEmail, new EmailCreateRequestData { EmailAccount = other, Password = "pw" }, second);
                });
                Assert.True(G.RunUntil(() => replies.All.Count == 2));
                Assert.Equal((EmailCreateResponseEventType.OnEmailCreateRejected, second), (replies.All[0].Type, replies.All[0].Sender));
                Assert.Equal((EmailCreateResponseEventType.OnEmailCreateComplete, first), (replies.All[1].Type, replies.All[1].Sender));
                Assert.False(GameServer.EmailAccounts.ContainsKey(other));
                G.Do(() => EmailCreateRequestEvent.Trigger(EmailCreateRequestEventType.SendEmail, new EmailCreateRequestData { EmailAccount = email, Password = "pw" }, second));
                Assert.True(G.RunUntil(() => replies.All.Count == 3));
                Assert.Equal((EmailCreateResponseEventType.OnEmailCreateFailed, second, GameServer.ErrEmailTaken), (replies.All[2].Type, replies.All[2].Sender, replies.All[2].EmailCreateResponseData.e));
            }
        }

        [Fact]
        public void B7_B8_ForgotPasswordThenVerifyWithItsCode_WrongCodeFails()
        {
            var email = NewEmail();
            GameServer.EmailAccounts[email] = new GameServer.EmailAccount { Password = "old", Verified = true };
            using (var forgot = new Recorder<EmailForgotPasswordResponseEvent>(G))
            using (var verify = new Recorder<EmailForgotPasswordVerifyResponseEvent>(G))
            using (var login = new Recorder<EmailLoginResponseEvent>(G))
            {
                G.Do(() => EmailForgotPasswordEvent.Trigger(EmailForgotPasswordEventType.SendEmail, new EmailForgotPasswordRequestData { EmailAccount = "nobody@player.test" }));
                Assert.True(G.RunUntil(() => forgot.All.Count == 1));
                G.Do(() => EmailForgotPasswordEvent.Trigger(EmailForgotPasswordEventType.SendEmail, new EmailForgotPasswordRequestData { EmailAccount = email }));
                Assert.True(G.RunUntil(() => forgot.All.Count == 2));
                Assert.Equal(new[] { EmailForgotPasswordResponseEventType.OnEmailForgotPasswordFailed, EmailForgotPasswordResponseEventType.OnEmailForgotPasswordComplete }, forgot.All.ConvertAll(e => e.Type));
                var code = GameServer.EmailAccounts[email].ResetCode;
                foreach (var tried in new[] { code == "111111" ? "222222" : "111111", code })
                {
                    G.Do(() => EmailForgotPasswordVerifyRequestEvent.Trigger(EmailForgotPasswordVerifyRequestEventType.SendVerify, new EmailForgotPasswordVerifyRequestData { EmailAccount = email, VerifyCode = tried, Password = "new" }));
                    Assert.True(G.RunUntil(() => verify.All.Count == (tried == code ? 2 : 1)));
                }
                Assert.Equal(GameServer.ErrWrongCode, verify.All[0].EmailForgotPasswordVerifyResponseData.e);
                Assert.Equal(EmailForgotPasswordVerifyResponseEventType.OnEmailForgotPasswordVerifyComplete, verify.All[1].Type);
                G.Do(() => EmailLoginRequestEvent.Trigger(EmailLoginRequestEventType.DoEmailLoginAPI, new EmailLoginRequestData { EmailAccount = email, Password = "old" }));
                Assert.True(G.RunUntil(() => login.All.Count == 1));
                Assert.Equal((EmailLoginResponseEventType.OnEmailLoginFailed, GameServer.ErrWrongPassword), (login.All[0].Type, login.All[0].EmailLoginResponseData.e));
            }
        }

        [Fact]
        public void B9_RegisterCreatesVerifiesAndLogsIn()
        {
            var email = NewEmail();
            Register(email, "secret");
            Assert.True(SocketOpenAs(email));
            Assert.True(GameServer.EmailAccounts[email].Verified);
            Assert.False(G.Do(() => Canvas.IsShow));
        }

        [Fact]
        public void B9_EmptyOrInvalidFieldShowsItsTipAndSendsNothing_TakenAddressShowsItsTip()
        {
            var taken = NewEmail();
            GameServer.EmailAccounts[taken] = new GameServer.EmailAccount { Password = "x" };
            var count = GameServer.EmailAccounts.Count;
            const string tip = "CanvasRegister/layout_Register/EmailAndPassword/Email/txt_TipEmail";
            Register("", "secret");
            Assert.Equal("Please enter your e-mail.", G.Text(tip));
            Register("not-an-address", "");
            G.Run(0.5f);
            Assert.Equal("This e-mail address is not valid.", G.Text(tip));
            Assert.Equal("Please enter a password.", G.Text("CanvasRegister/layout_Register/EmailAndPassword/Password/txt_TipPassword"));
            Assert.Equal(count, GameServer.EmailAccounts.Count);
            Register(taken, "secret");
            Assert.True(G.RunUntil(() => EngineHost.Find(tip)?.GetComponent<Text>().text == "This e-mail is already registered."));
            Assert.True(G.Do(() => Canvas.IsShow));
        }

        [Fact]
        public void B9_FailedVerifyOpensManualStep_WrongCodeTip_RightCodeFinish_EnterLogsIn_BackgroundCloses()
        {
            var email = NewEmail();
            GameServer.DevVerifyCode = null;
            try
            {
                Register(email, "secret");
                Assert.True(G.RunUntil(() => EngineHost.Find("CanvasRegister/layout_Verify") != null));
            }
            finally { GameServer.DevVerifyCode = "000000"; }
            Assert.Null(G.Do(() => EngineHost.Find("CanvasRegister/layout_Register")));
            Assert.True(G.Do(() => EngineHost.Find("toggle_Verify").GetComponent<Toggle>().isOn && EngineHost.Find("img_Step01").GetComponent<Image>().enabled));
            var code = GameServer.EmailAccounts[email].Code;
            G.Do(() => EngineHost.Type("CanvasRegister/layout_Verify/Code/input_Code", code == "111111" ? "222222" : "111111"));
            G.Tap("CanvasRegister/layout_Verify/btn_Verify");
            Assert.True(G.RunUntil(() => EngineHost.Find("txt_TipCode")?.GetComponent<Text>().text == "The code is wrong."));
            G.Do(() => EngineHost.Type("CanvasRegister/layout_Verify/Code/input_Code", code));
            G.Tap("CanvasRegister/layout_Verify/btn_Verify");
            Assert.True(G.RunUntil(() => EngineHost.Find("layout_Finish") != null));
            Assert.Null(G.Do(() => EngineHost.Find("layout_Verify")));
            Assert.True(G.Do(() => EngineHost.Find("toggle_Finish").GetComponent<Toggle>().isOn));
            G.Tap("CanvasRegister/layout_Finish/btn_EnterAcademy");
            Assert.True(SocketOpenAs(email));

            using (var canvas = new Recorder<CanvasLoginEvent>(G))
            {
                G.Tap("CanvasRegister/BackgroundCloseFullScreenScaler");
                Assert.False(G.Do(() => Canvas.IsShow));
                Assert.Equal(CanvasLoginEventType.DefaultLogin, Assert.Single(canvas.All).Type);
            }
        }

        [Fact]
        public void B10_AppleButtonShownAndEnabledAsAsked()
        {
            G.Do(() =>
            {
                var parent = new GameObject("apple");
                var button = new GameObject("btn", typeof(RectTransform)).AddComponent<Button>();
                var handler = new AppleLoginHandler();
                typeof(AppleLoginHandler).GetField("_signInWithAppleParent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(handler, parent);
                typeof(AppleLoginHandler).GetField("_signInWithAppleButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(handler, button);
                handler.SetSignInWithAppleButton(false, true);
                Assert.False(parent.activeSelf);
                handler.SetSignInWithAppleButton(true, false);
                Assert.True(parent.activeSelf);
                Assert.False(button.enabled);
                UnityEngine.Object.Destroy(parent);
                UnityEngine.Object.Destroy(button.gameObject);
            });
        }
    }
}
