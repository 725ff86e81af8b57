/*
 * Exercises the login flows (Apple, Cbt, guest, Discord, e-mail sign-up, password reset and the
 * register screen) by firing request events or tapping the UI through the shared GameFixture. The
 * tests check response events, cached login state and the fake GameServer's account records.
 * Recorder subscribes when built and unsubscribes on Dispose, so a using block captures, in order,
 * only the events raised inside it. Most successful flows end by waiting until the socket is open
 * and the cached nickname equals the expected account. That is how these tests tell which account
 * the login used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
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
        /// <summary>
        /// Subscribing inside Do keeps event registration on the same path as the engine calls, and
        /// from then on All receives each event in the order it was raised.
        /// </summary>
        public Recorder(GameFixture g) { this.g = g; g.Do(() => EventMGR.Subscribe(this)); }
        public void OnEventTrigger(T events) => All.Add(events);
        public void Dispose() => g.Do(() => EventMGR.UnSubscribe(this));
    }

    /// <summary>
    /// Same collection as the wardrobe tests, so these run one at a time on the shared fixture.
    /// Each login here replaces the account that later tests find.
    /// </summary>
    [Collection("Game")]
    public class LoginTests
    {
        readonly GameFixture G;
        public LoginTests(GameFixture g) => G = g;

        static CanvasRegister Canvas => Utility.Singleton.MonoSingleton<BaseServiceLocator>.Inst.GetService<CanvasRegister>();
        static CanvasLogin LoginCanvas => Utility.Singleton.MonoSingleton<BaseServiceLocator>.Inst.GetService<CanvasLogin>();
        /// <summary>
        /// The first 10 hex digits of a new Guid give each call its own address, so accounts left
        /// in GameServer.EmailAccounts by earlier tests do not clash.
        /// </summary>
        static string NewEmail() => Guid.NewGuid().ToString("N").Substring(0, 10) + "@player.test";

        /// <summary>
        /// Shows the register layout through the canvas event, fills both fields and taps register.
        /// The test fails if Tap does not report success.
        /// </summary>
        void Register(string email, string password)
        {
            G.Do(() => CanvasLoginEvent.Trigger(CanvasLoginEventType.DoRegister));
            G.Do(() => EngineHost.Type("CanvasRegister/layout_Register/EmailAndPassword/Email/input_Email", email));
            G.Do(() => EngineHost.Type("CanvasRegister/layout_Register/EmailAndPassword/Password/input_Password", password));
            Assert.True(G.Tap("CanvasRegister/layout_Register/btn_Register"));
        }

        /// <summary>
        /// SelfInfo?. covers the time before the self info push arrives. Comparing the nickname
        /// shows that the socket belongs to the expected account, not an earlier one.
        /// </summary>
        bool SocketOpenAs(string account) => G.RunUntil(() => WebSocketService.Inst.IsOpen && CacheData.Inst.SelfInfo?.NickName == account);

        [Fact]
        public void B1_AppleLoginRaisesTheCanvasEventFirstKeepsTheTokenAndRefusesAnUnknownToken()
        {
            // The token is issued by the fake server, so only it maps to an account.
            var token = GameServer.IssueAppleToken("b1");
            using (var canvas = new Recorder<CanvasLoginEvent>(G))
            using (var replies = new Recorder<AppleLoginResponseEvent>(G))
            {
                G.Do(() => AppleLoginRequestEvent.Trigger(AppleLoginRequestEventType.SendLogin, new AppleLoginRequestData { IdentityToken = token }));
                // The canvas event is raised inside Trigger, before any server reply, and only
                // once.
                Assert.Equal(CanvasLoginEventType.DoAppleLogin, Assert.Single(canvas.All).Type);
                Assert.Equal(token, CacheData.Inst.PendingModeToken);
                // The nickname apple-b1 is the account that the fake server built for the token
                // issued for b1.
                Assert.True(SocketOpenAs("apple-b1"));
                G.Do(() => AppleLoginRequestEvent.Trigger(AppleLoginRequestEventType.SendLogin, new AppleLoginRequestData { IdentityToken = "forged" }));
                // The forged token's reply comes second. It carries the unknown-token error and
                // leaves the cached account as it was.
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
                    // The domain is pointed at an address the request cannot reach, then restored
                    // within the same Do right after Trigger, so the request must have used the
                    // domain at send time.
                    StaticData.Inst.Domain = "127.0.0.1:1";
                    CbtLoginRequestEvent.Trigger(CbtLoginRequestEventType.SendLogin, new CbtLoginRequestData { Account = "b2" });
                    StaticData.Inst.Domain = domain;
                });
                Assert.True(G.RunUntil(() => replies.All.Count == 2));
                Assert.Equal(CbtLoginResponseEventType.OnCbtLoginFailed, replies.All[1].Type);
                // A transport failure gives the failed type with no response data at all, unlike a
                // server error.
                Assert.Null(replies.All[1].CbtLoginResponseData);
            }
        }

        [Fact]
        public void B3_B10_B11_LoginScreen_AppleAsTheStandInSays_RegisterAndBack_GuestLogsInAndOpensTheSocket()
        {
            G.Do(() => CanvasLoginEvent.Trigger(CanvasLoginEventType.DefaultLogin));
            // EngineHost.Find does not return the Apple block, while Transform.Find on the canvas
            // still reaches its button, which is disabled.
            Assert.Null(G.Do(() => EngineHost.Find("CanvasLogin/layout_Default/AppleLogin")));
            Assert.False(G.Do(() => LoginCanvas.transform.Find("layout_Default/AppleLogin/btn_Apple").GetComponent<Button>().enabled));
            G.Tap("CanvasLogin/layout_Default/btn_Register");
            Assert.True(G.Do(() => Canvas.IsShow && !LoginCanvas.IsShow));
            G.Tap("CanvasRegister/BackgroundCloseFullScreenScaler");
            // The register screen's background closes it and brings the login canvas back.
            Assert.True(G.Do(() => !Canvas.IsShow && LoginCanvas.IsShow));
            using (var replies = new Recorder<DeviceLoginResponseEvent>(G))
            {
                G.Tap("CanvasLogin/layout_Default/btn_Guest");
                // The guest account name is built from the device's unique identifier.
                Assert.True(SocketOpenAs("guest-" + SystemInfo.deviceUniqueIdentifier));
                // The token from the first device login reply is the one cached for later
                // requests.
                Assert.Equal(replies.All[0].DeviceLoginResponseData.Token, CacheData.Inst.LoginToken);
                Assert.False(G.Do(() => LoginCanvas.IsShow));
            }
        }

        [Fact]
        public void B4_B5_DiscordButtonAsksForTheStateThatTheLoginCarries()
        {
            G.Do(() => CanvasLoginEvent.Trigger(CanvasLoginEventType.DefaultLogin));
            using (var states = new Recorder<DiscordStateResponseEvent>(G))
            {
                G.Tap("CanvasLogin/layout_Default/btn_Discord");
                // The Discord button first requests a state, and the login below must carry that
                // same state.
                Assert.True(G.RunUntil(() => states.All.Count == 1));
                // the authorization's return (outside the game) hands back a code with the state
                G.Do(() => DiscordLoginRequestEvent.Trigger(DiscordLoginRequestEventType.SendLogin, new DiscordLoginRequestData { Code = "b4", State = states.All[0].DiscordStateResponseData.State }));
                Assert.True(SocketOpenAs("discord-b4"));
            }
        }

        [Fact]
        public void B6_EmailCreateRejectsWhileSending_CodeDecidesCompleteOrFailed_SenderEchoed()
        {
            string email = NewEmail(), other = NewEmail();
            object first = new object(), second = new object();
            // a sign-up an earlier test left in flight would answer inside this one
            Assert.True(G.RunUntil(() => !Utility.Singleton.MonoSingleton<BaseServiceLocator>.Inst.GetService<EmailCreateAPI>().IsSending));
            using (var replies = new Recorder<EmailCreateResponseEvent>(G))
            {
                // Both requests go out in one Do, so the second arrives while the first is still
                // sending.
                G.Do(() =>
                {
                    EmailCreateRequestEvent.Trigger(EmailCreateRequestEventType.SendEmail, new EmailCreateRequestData { EmailAccount = email, Password = "pw" }, first);
                    EmailCreateRequestEvent.Trigger(EmailCreateRequestEventType.SendEmail, new EmailCreateRequestData { EmailAccount = other, Password = "pw" }, second);
                });
                Assert.True(G.RunUntil(() => replies.All.Count == 2));
                // The rejection for the second sender is raised before the first request
                // completes, and each reply names its own sender.
                Assert.Equal((EmailCreateResponseEventType.OnEmailCreateRejected, second), (replies.All[0].Type, replies.All[0].Sender));
                Assert.Equal((EmailCreateResponseEventType.OnEmailCreateComplete, first), (replies.All[1].Type, replies.All[1].Sender));
                Assert.False(GameServer.EmailAccounts.ContainsKey(other));
                // Once the first request is done, the same address again fails with the taken
                // error and is still attributed to its sender.
                G.Do(() => EmailCreateRequestEvent.Trigger(EmailCreateRequestEventType.SendEmail, new EmailCreateRequestData { EmailAccount = email, Password = "pw" }, second));
                Assert.True(G.RunUntil(() => replies.All.Count == 3));
                Assert.Equal((EmailCreateResponseEventType.OnEmailCreateFailed, second, GameServer.ErrEmailTaken), (replies.All[2].Type, replies.All[2].Sender, replies.All[2].EmailCreateResponseData.e));
            }
        }

        [Fact]
        public void B7_B8_ForgotPasswordThenVerifyWithItsCode_WrongCodeFails()
        {
            var email = NewEmail();
            // A verified account with password old is seeded directly in the fake server.
            GameServer.EmailAccounts[email] = new GameServer.EmailAccount { Password = "old", Verified = true };
            using (var forgot = new Recorder<EmailForgotPasswordResponseEvent>(G))
            using (var verify = new Recorder<EmailForgotPasswordVerifyResponseEvent>(G))
            using (var login = new Recorder<EmailLoginResponseEvent>(G))
            {
                // An unknown address fails, and the known one completes and stores a reset code on
                // the server.
                G.Do(() => EmailForgotPasswordEvent.Trigger(EmailForgotPasswordEventType.SendEmail, new EmailForgotPasswordRequestData { EmailAccount = "nobody@player.test" }));
                Assert.True(G.RunUntil(() => forgot.All.Count == 1));
                G.Do(() => EmailForgotPasswordEvent.Trigger(EmailForgotPasswordEventType.SendEmail, new EmailForgotPasswordRequestData { EmailAccount = email }));
                Assert.True(G.RunUntil(() => forgot.All.Count == 2));
                Assert.Equal(new[] { EmailForgotPasswordResponseEventType.OnEmailForgotPasswordFailed, EmailForgotPasswordResponseEventType.OnEmailForgotPasswordComplete }, forgot.All.ConvertAll(e => e.Type));
                var code = GameServer.EmailAccounts[email].ResetCode;
                // The wrong code is picked so that it differs from the real one: 222222 if the
                // code is 111111, otherwise 111111. The real code is tried second.
                foreach (var tried in new[] { code == "111111" ? "222222" : "111111", code })
                {
                    G.Do(() => EmailForgotPasswordVerifyRequestEvent.Trigger(EmailForgotPasswordVerifyRequestEventType.SendVerify, new EmailForgotPasswordVerifyRequestData { EmailAccount = email, VerifyCode = tried, Password = "new" }));
                    // After the wrong code one reply is expected, and after the right one two.
                    Assert.True(G.RunUntil(() => verify.All.Count == (tried == code ? 2 : 1)));
                }
                Assert.Equal(GameServer.ErrWrongCode, verify.All[0].EmailForgotPasswordVerifyResponseData.e);
                Assert.Equal(EmailForgotPasswordVerifyResponseEventType.OnEmailForgotPasswordVerifyComplete, verify.All[1].Type);
                // After the reset, the old password is refused with the wrong-password error.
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
            // typed while the request is in flight: the automatic login keeps the password that was sent
            G.Do(() => EngineHost.Type("CanvasRegister/layout_Register/EmailAndPassword/Password/input_Password", "typo"));
            // The nickname equals the e-mail, which shows that the automatic login after sign-up
            // used this account.
            Assert.True(SocketOpenAs(email));
            Assert.True(GameServer.EmailAccounts[email].Verified);
            Assert.False(G.Do(() => Canvas.IsShow));
        }

        [Fact]
        public void B9_RefusedAutomaticLoginLandsOnTheEmailLoginWithItsTip_WrongPasswordTip_RightOneLogsIn()
        {
            var email = NewEmail();
            using (var tips = new Recorder<TipEvent>(G))
            using (var replies = new Recorder<EmailLoginResponseEvent>(G))
            {
                Register(email, "secret");
                // the password changes on the server before the game (not ticked meanwhile) logs in
                Assert.True(SpinWait.SpinUntil(() => GameServer.EmailAccounts.ContainsKey(email), 10000));
                GameServer.EmailAccounts[email].Password = "other";
                // The refused automatic login raises one tip and leaves the account layout
                // showing.
                Assert.True(G.RunUntil(() => tips.All.Count == 1));
                Assert.NotNull(G.Do(() => EngineHost.Find("CanvasLogin/layout_Account")));
                G.Do(() => EngineHost.Type("CanvasLogin/layout_Account/input_Email", email));
                // secret is now wrong and adds a second tip; other logs in.
                foreach (var password in new[] { "secret", "other" })
                {
                    G.Do(() => EngineHost.Type("CanvasLogin/layout_Account/input_Password", password));
                    G.Tap("CanvasLogin/layout_Account/btn_Login");
                    Assert.True(password == "other" ? SocketOpenAs(email) : G.RunUntil(() => tips.All.Count == 2));
                }
                var refused = replies.All.Where(r => r.Type == EmailLoginResponseEventType.OnEmailLoginFailed).Select(r => r.EmailLoginResponseData.ErrString);
                // Each tip's content is the ErrString of a failed login reply, in the same order.
                Assert.Equal(refused, tips.All.Select(t => t.Content));
                Assert.False(G.Do(() => LoginCanvas.IsShow));
            }
        }

        [Fact]
        public void B9_EmptyOrInvalidFieldShowsItsTipAndSendsNothing_TakenAddressShowsItsTip_BackgroundCloses()
        {
            var taken = NewEmail();
            GameServer.EmailAccounts[taken] = new GameServer.EmailAccount { Password = "x" };
            // This count is used to show that the invalid attempts below created no account.
            var count = GameServer.EmailAccounts.Count;
            const string tip = "CanvasRegister/layout_Register/EmailAndPassword/Email/txt_TipEmail";
            Register("", "secret");
            Assert.Equal("Please enter your e-mail.", G.Text(tip));
            // An invalid address together with an empty password sets both field tips. The run
            // lets them appear.
            Register("not-an-address", "");
            G.Run(0.5f);
            Assert.Equal("This e-mail address is not valid.", G.Text(tip));
            Assert.Equal("Please enter a password.", G.Text("CanvasRegister/layout_Register/EmailAndPassword/Password/txt_TipPassword"));
            Assert.Equal(count, GameServer.EmailAccounts.Count);
            Register(taken, "secret");
            // A taken address passes the local checks, so its tip only appears after the server
            // refuses it, and the register screen stays open.
            Assert.True(G.RunUntil(() => EngineHost.Find(tip)?.GetComponent<Text>().text == "This e-mail is already registered."));
            Assert.True(G.Do(() => Canvas.IsShow));

            using (var canvas = new Recorder<CanvasLoginEvent>(G))
            {
                G.Tap("CanvasRegister/BackgroundCloseFullScreenScaler");
                Assert.False(G.Do(() => Canvas.IsShow));
                // Closing through the background raises DefaultLogin exactly once.
                Assert.Equal(CanvasLoginEventType.DefaultLogin, Assert.Single(canvas.All).Type);
            }
        }

        [Fact]
        public void B9_FailedVerifyOpensManualStep_WrongCodeTip_RightCodeFinish_EnterLogsInAndClosesBothScreens()
        {
            var email = NewEmail();
            // With no dev code set, the automatic verify fails and the manual step opens. The
            // finally block restores the code for the tests that follow.
            GameServer.DevVerifyCode = null;
            try
            {
                Register(email, "secret");
                Assert.True(G.RunUntil(() => EngineHost.Find("CanvasRegister/layout_Verify") != null));
            }
            finally { GameServer.DevVerifyCode = "000000"; }
            // The manual step replaces the register layout, with the verify toggle and step image
            // on.
            Assert.Null(G.Do(() => EngineHost.Find("CanvasRegister/layout_Register")));
            Assert.Equal("Verify", G.Text("CanvasRegister/layout_Verify/btn_Verify/txt_Verify"));
            Assert.True(G.Do(() => EngineHost.Find("toggle_Verify").GetComponent<Toggle>().isOn && EngineHost.Find("img_Step01").GetComponent<Image>().enabled));
            var code = GameServer.EmailAccounts[email].Code;
            // The same wrong-code choice as in B7: 222222 when the real code is 111111, otherwise
            // 111111.
            G.Do(() => EngineHost.Type("CanvasRegister/layout_Verify/Code/input_Code", code == "111111" ? "222222" : "111111"));
            G.Tap("CanvasRegister/layout_Verify/btn_Verify");
            Assert.True(G.RunUntil(() => EngineHost.Find("txt_TipCode")?.GetComponent<Text>().text == "The code is wrong."));
            G.Do(() => EngineHost.Type("CanvasRegister/layout_Verify/Code/input_Code", code));
            G.Tap("CanvasRegister/layout_Verify/btn_Verify");
            Assert.True(G.RunUntil(() => EngineHost.Find("layout_Finish") != null));
            Assert.Null(G.Do(() => EngineHost.Find("layout_Verify")));
            Assert.True(G.Do(() => EngineHost.Find("toggle_Finish").GetComponent<Toggle>().isOn));
            Assert.Equal("Finish", G.Text("CanvasRegister/layout_Finish/btn_EnterAcademy/txt_EnterAcademy"));
            // Changing the server password makes the enter button's login fail with a tip.
            // Restoring it lets the second tap log in and close both screens.
            GameServer.EmailAccounts[email].Password = "other";
            using (var tips = new Recorder<TipEvent>(G))
            {
                G.Tap("CanvasRegister/layout_Finish/btn_EnterAcademy");
                Assert.True(G.RunUntil(() => tips.All.Count == 1));
            }
            GameServer.EmailAccounts[email].Password = "secret";
            G.Tap("CanvasRegister/layout_Finish/btn_EnterAcademy");
            Assert.True(SocketOpenAs(email));
            Assert.False(G.Do(() => Canvas.IsShow || LoginCanvas.IsShow));
        }
    }
}
