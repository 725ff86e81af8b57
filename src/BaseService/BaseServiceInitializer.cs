using System;
using Addressable;
using BaseService;
using Cysharp.Threading.Tasks;
using Game.AOT;
using QUAMEDOR;
using Public.Tools;
using Utility;
using Utility.Localization;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace BaseService
{
    /// <summary>
    /// BaseService 模块专用初始化器。
    /// 首次启动时由 ModuleInitializer 自动挂到场景根节点；Awake 完成基础服务注册后自行销毁。
    /// 模块自己挂载自己的 Initializer，避免 BaseService 强依赖其他模块组件。
    /// </summary>
    public class BaseServiceInitializer : MonoBehaviour
    {
        // LocalConfig.Language 值：-1 = 未設定（首啟讀系統語系）, 0 = 繁體, 2 = 英文（1 保留给日文）
        private const int LanguageUnset = -1;
        private const int LanguageTraditionalChinese = 0;
        private const int LanguageEnglish = 2;

        private async void Awake()
        {
            // Splash 期間保持螢幕常亮：管線測速與 /environment 請求都卡在啟動期間，
            // 若讓 OS 自動暗屏會被誤判為 app 被 suspend，導致連線超時。
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            Addressables.ResourceManager.InternalIdTransformFunc = location =>
            {
                var id = location.InternalId;
                if (!string.IsNullOrEmpty(AddressableConfig.BaseURL) && id.StartsWith("/" + AddressableConfig.BasePath + "/"))
                {
                    return AddressableConfig.BaseURL + id;
                }
                return id;
            };

            // 啟動時載入 StreamingAssets 內的環境設定，決定 environment / candidateDomains / probePath / probeTimeoutMs
            var environmentConfig = EnvironmentConfig.Load();
            var environment = environmentConfig.Environment;
            StaticData.Inst.Environment = environment;

            // 注意：FirebaseApp.LogLevel 不可在任何初始化動作之前呼叫——會隱式觸發
            // FirebaseApp.GetInstance(DefaultInstanceName)，在 google-services.json 尚未解析
            // 完成時拋 "Firebase app not yet initialized"。
            // 設定下沉至 FirebaseBootstrap.Initialize（內部於 CheckAndFixDependenciesAsync 成功後設），
            // 確保所有其他 Firebase API 呼叫都落在 app 已解析之後。
            FirebaseBootstrap.Initialize();

            AnalyticsService analyticsService;
            if (!GeneralServiceLocator.Inst.TryGetService(out analyticsService))
            {
                GeneralServiceLocator.Inst.Register<AnalyticsService>(null);
            }

            var candidateDomains = environmentConfig.CandidateDomains;

#if !UNITY_EDITOR
            // 記錄裝置螢幕資訊，Log 比 在裝置看不到的 Console 好抓
            Debug.Log($"[ScreenInfo] {Screen.width}x{Screen.height} safe={Screen.safeArea} dpi={Screen.dpi}");
#endif

            // 墊預設 BaseURL，確保測速期間遊戲主體就能用預設 domain 以便立即進入登入流程；測速結果再行覆蓋
            AddressableConfig.Inst.SetEnvironment(environment);

            // 無論是否走測速，掛檢成功後都需要；
            // Editor/開發流程（如上傳）將 DomainReady 視為就緒
            string initialDomain = null;
            if (candidateDomains != null)
            {
                foreach (var domain in candidateDomains)
                {
                    if (!string.IsNullOrEmpty(domain))
                    {
                        initialDomain = domain;
                        break;
                    }
                }
            }
            if (!string.IsNullOrEmpty(initialDomain))
            {
                StaticData.Inst.Domain = initialDomain;
                AddressableConfig.Inst.SetBaseURL("https://" + initialDomain);
            }

            if (candidateDomains != null && candidateDomains.Length > 0)
            {
                var chosenDomain = await DomainSelector.PickFastestAsync(
                    candidateDomains,
                    StaticData.Inst.HttpsProtocol,
                    environmentConfig.ProbePath,
                    environmentConfig.ProbeTimeoutMs,
                    this.GetCancellationTokenOnDestroy());

                if (!string.IsNullOrEmpty(chosenDomain))
                {
                    StaticData.Inst.Domain = chosenDomain;
                }
                else if (string.IsNullOrEmpty(StaticData.Inst.Domain))
                {
                    // 全部逾時或失敗又無初始 domain → fallback 候選線路，至少保證後續 URL 可用
                    string fallback = null;
                    foreach (var candidate in candidateDomains)
                    {
                        if (!string.IsNullOrEmpty(candidate))
                        {
                            fallback = candidate;
                            break;
                        }
                    }
                    StaticData.Inst.Domain = fallback;
                    Debug.LogWarning($"[BaseServiceInitializer] 測速全逾時/失敗，fallback 候選線路：{StaticData.Inst.Domain}");
                }
                else
                {
                    Debug.LogWarning($"[BaseServiceInitializer] 測速全逾時/失敗，沿用預設線路：{StaticData.Inst.Domain}");
                }
            }

            // 測速不論是否拿到最佳節點，都以最終 Domain 更新一次 Addressable BaseURL
            AddressableConfig.Inst.SetEnvironment(StaticData.Inst.Environment);
            AddressableConfig.Inst.SetBaseURL("https://" + StaticData.Inst.Domain);

            // 先把 domain 端任務（/pipes 抓取 + 版本策略套用）跑完，再解鎖 WebRequestHelper。
            // /environment GET 走 cookieContainer 把 session 寫入 StaticData.IDContainer；若 WS 在那之前連上，
            // AuthService 會讀到空 IDContainer → 用無 session 的 host 連 WS → server 踢回「別的裝置登入」。
            if (!string.IsNullOrEmpty(StaticData.Inst.Domain))
            {
                var probeSeconds = Math.Max(1, (environmentConfig.ProbeTimeoutMs + 999) / 1000);
                StaticData.Inst.PipesInfo = await PipesApi.FetchAsync(
                    StaticData.Inst.HttpsProtocol,
                    StaticData.Inst.Domain,
                    probeSeconds,
                    this.GetCancellationTokenOnDestroy());

                if (StaticData.Inst.PipesInfo != null)
                {
                    ApplyPipesVersionPolicy(StaticData.Inst.PipesInfo);
                }
            }

            // 回到主執行緒：後續的遊戲註冊與任何 UnityEngine API 呼叫都必須落在 main thread
            await UniTask.SwitchToMainThread();

            // domain 已確認就緒；若 AnalyticsService 之前因此值為空而延遲過 "app_open"，這裡補送一次
            if (GeneralServiceLocator.Inst.TryGetService(out AnalyticsService analyticsServiceForReady))
            {
                analyticsServiceForReady.ApplyServerEnv(StaticData.Inst.Environment, StaticData.Inst.IsDemoBuild);
            }
            // 先讀取本地配置，確保後續 GetData() 永遠不為 null
            LocalConfig.Inst.InitializeSync(environment);
            ApplySystemLanguageIfUnset();
            LocalizationMGR.Inst.ApplySavedLocaleEarly(LocalConfig.Inst.GetData().Language);

            // 功耗／畫面刷新率設定：背景暫停渲染、禁 VSync 由 targetFrameRate 決定
            ApplyPowerAndGraphicsSettings();

            // FPS 看板是全 App 的實時診斷工具，跨場景持續更新
            FpsDisplay.Spawn();

            // 記憶體／Ping 監控 HUD：同為診斷工具，只在測試環境建立
            if (FirebaseBootstrap.IsTestEnvironment())
            {
                BaseServiceLocator.Inst.RegisterMono<MemoryAdvancedHUD>(null);
            }

            // 推播：Firebase 就緒後建立，依本機設定訂閱主題
            if (FirebaseBootstrap.IsReady)
            {
                BaseServiceLocator.Inst.RegisterMono<FireBaseNotification>(null);
            }

            // 點擊回饋動畫：全域攔截玩家點擊並於點擊點播放籌碼爆發特效（view-only，無遊戲狀態）
            ClickRippleEffect.Spawn();

            // 記憶體管理：啟動低內存監聽 + 注入大廳歸還回呼
            LobbyMemoryManager.Initialize();

            // 垃圾回收：啟動事件驅動的主動觸發 GC 執行器
            GarbageCollectionRunner.Initialize();

            StaticData.Inst.SetDomainReady();

            // 專案業務服務註冊（動態方案路徑只執行一次，不再需要 cache 旗標）
            RegisterService();

            // 啟動器使命完成，自行銷毁元件與所掛載的 GameObject
            Destroy(gameObject);
        }

        /// <summary>
        /// 依 /pipes 政策調整啟動行為：
        /// - 版本與 demoVersion 一致（trim 後比較）→ 切換線路至 demoPipe，並標記 DemoBuild
        /// - 版本低於 masterVersion → 標記 NeedForceUpdate（交由庫存檢查走強制更新門）
        /// - 版本相同或超過上述線路 → 沿用 environment 內原本線路
        /// </summary>
        private void ApplyPipesVersionPolicy(PipesInfo info)
        {
            var localVersion = StaticData.Inst.Version?.Trim();

            // /pipes 尚未填入完整欄位時顯示（含 skillTest 切換）；完整收尾後統一關閉
            CacheData.Inst.SkillTest = info.IsSkillTest;

            //文檔網址 更新
            if(info.legalUrl != "") {
                CacheData.Inst.URL_TERMS_PRIVACY = info.legalUrl;
            }
            if (info.privacyUrl != "")
            {
                CacheData.Inst.URL_PRIVACY_POLICY = info.privacyUrl;
            }
            if (info.termsUrl != "")
            {
                CacheData.Inst.URL_TERMS_OF_SERVICE = info.termsUrl;
            }

            //強制更新網址 更新
            StaticData.Inst.GooglePlayerURL = info.version?.Master?.GoogleStore ?? string.Empty;
            StaticData.Inst.AppleStoreURL = info.version?.Master?.AppleStore ?? string.Empty;

            var demoVersion = info.GetDemoVersion();
            var isDemo = !string.IsNullOrEmpty(demoVersion)
                && string.Equals(localVersion, demoVersion.Trim(), StringComparison.Ordinal);
            StaticData.Inst.IsDemoBuild = isDemo;

            if (isDemo)
            {
                if (!string.IsNullOrEmpty(info.demoPipe))
                {
                    StaticData.Inst.Domain = info.demoPipe;
                    AddressableConfig.Inst.SetBaseURL("https://" + StaticData.Inst.Domain);
                }
                else
                {
                    Debug.LogWarning($"[BaseServiceInitializer] 版本符合 demo（{demoVersion}）但 demoPipe 為空，沿用原線路：{StaticData.Inst.Domain}");
                }
                return;
            }

            var masterVersion = info.GetMasterVersion();
            if (!string.IsNullOrEmpty(masterVersion) && IsVersionOlder(localVersion, masterVersion.Trim()))
            {
                StaticData.Inst.NeedForceUpdate = true;
                Debug.LogWarning($"[BaseServiceInitializer] 版本低於 master（app={localVersion} master={masterVersion}）→ 需要強制更新");
            }
        }

        /// <summary>
        /// 數字段逐段比較；不合法格式時退回字串比較（版本相同則為 false）
        /// </summary>
        private static bool IsVersionOlder(string local, string master)
        {
            if (string.IsNullOrEmpty(local))
            {
                return true;
            }

            var localParts = local.Split('.');
            var masterParts = master.Split('.');
            var length = Mathf.Max(localParts.Length, masterParts.Length);

            for (int i = 0; i < length; i++)
            {
                int localPart = 0;
                int masterPart = 0;
                var localValid = i >= localParts.Length || int.TryParse(localParts[i].Trim(), out localPart);
                var masterValid = i >= masterParts.Length || int.TryParse(masterParts[i].Trim(), out masterPart);

                if (!localValid || !masterValid)
                {
                    return !string.Equals(local, master, StringComparison.Ordinal);
                }

                if (localPart != masterPart)
                {
                    return localPart < masterPart;
                }
            }

            return false;
        }


        /// <summary>
        /// 背景暫停渲染＋關 VSync：背景不再耗電與出遮罩；前景維持滿 60fps。
        /// </summary>
        private void ApplyPowerAndGraphicsSettings()
        {
            Application.runInBackground = false;
            Application.targetFrameRate = 60;
            QualitySettings.vSyncCount = 0;
        }

        private void RegisterService()
        {
            GeneralServiceLocator.Inst.Register<ServerTimeStamp>(null);
            GeneralServiceLocator.Inst.Register<SystemTimeManager>(null);

            // LogAPI 在首批註冊——IniAOTAsync 之後的 AuthService 連線成功時會 SendAsync 一筆啟動成功紀錄，
            // 而 HttpClientManager 用 LogAPI.Inst；若未註冊，連線成功事件會 "Bean LogAPI 尚未註冊"
            BaseServiceLocator.Inst.Register<LogAPI>(null);

            BaseServiceLocator.Inst.RegisterMono<BaseMGR>(null);
            BaseServiceLocator.Inst.RegisterMono<LoginMGR>(null);
            BaseServiceLocator.Inst.RegisterMono<LobbyMGR>(null);
            BaseServiceLocator.Inst.RegisterMono<GameNormalMGR>(null);
            BaseServiceLocator.Inst.Register<BaseServicePacketHandler>(null);
            BaseServiceLocator.Inst.RegisterMono<BaseServiceSystem>(null);

            BaseServiceLocator.Inst.RegisterMono<LoadingService>(null);
            BaseServiceLocator.Inst.RegisterMono<CanvasTip>(null);
            BaseServiceLocator.Inst.RegisterMono<CanvasMessageBox>(null);
            BaseServiceLocator.Inst.RegisterMono<CanvasSound>(null);
            BaseServiceLocator.Inst.RegisterMono<CanvasLoading>(null);
            BaseServiceLocator.Inst.RegisterMono<CanvasLaunchLoading>(null);
            BaseServiceLocator.Inst.RegisterMono<CanvasAuthLoading>(null);
            BaseServiceLocator.Inst.RegisterMono<CanvasNetworkReachabilityMGR>(null);
            BaseServiceLocator.Inst.RegisterMono<CanvasWatting>(null);
            BaseServiceLocator.Inst.RegisterMono<CanvasBlock>(null);
            BaseServiceLocator.Inst.RegisterMono<RecordParse>(null);
            CacheData.Inst.IsFirstOpenLobby = false;
            BaseServiceLocator.Inst.RegisterMono<CanvasTutorialSimulation>(null);
            BaseServiceLocator.Inst.RegisterMono<UserSkillMethod>(null);
            BaseServiceLocator.Inst.RegisterMono<EnemySkillMethod>(null);

            // 全域轉圈等待視窗（不可點透擴散；任何範圍的 loading 都由它顯示）
            BaseServiceLocator.Inst.RegisterMono<CanvasLoopLoading>(null);
        }

        /// <summary>
        /// 首啟（LocalConfig.Language 為 -1）時依系統語言設定預設：
        /// 繁體／簡體中文 → 繁中，其餘（含 English）→ 英文。寫入 LocalConfig 一次後即視為已設定。
        /// </summary>
        private static void ApplySystemLanguageIfUnset()
        {
            if (LocalConfig.Inst.GetData().Language != LanguageUnset)
            {
                return;
            }

            int language;

            switch (Application.systemLanguage)
            {
                case SystemLanguage.ChineseTraditional:
                case SystemLanguage.Chinese:
                case SystemLanguage.ChineseSimplified:
                    language = LanguageTraditionalChinese;
                    break;
                default:
                    language = LanguageEnglish;
                    break;
            }

            LocalConfig.Inst.UpdateConfig((LocalConfigInfo config) =>
            {
                config.Language = language;
            });
        }
    }
}
