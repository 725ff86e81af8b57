using System.Collections.Generic;
using System.Threading;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 畫面控制器基底。建立時（Awake）依序執行一次：
/// InitializeUI → InitializeUIClickEvent → RegisterEvent → InitializeData；銷毀時 UnregisterEvent。
/// 顯示/隱藏切換畫面根節點（掛 Canvas 的 GameObject）的啟用狀態。
/// </summary>
public class BaseUIController : MonoBehaviour
{
    /// <summary>
    /// Utilities.Select 的節點快取（名稱或路徑 → 節點）
    /// </summary>
    protected Dictionary<string, GameObject> RootTransformCache = new Dictionary<string, GameObject>();

    private bool _isInitialized;

    /// <summary>
    /// 畫面是否顯示中
    /// </summary>
    public bool IsShow => this != null && gameObject.activeSelf;

    protected virtual void Awake()
    {
        Initialize();
    }

    /// <summary>
    /// 執行一次初始化流程（Awake 已跑過則不再執行）
    /// </summary>
    public void Initialize()
    {
        if (_isInitialized) return;
        _isInitialized = true;
        InitializeUI();
        InitializeUIClickEvent();
        RegisterEvent();
        InitializeData();
    }

    protected virtual void OnDestroy()
    {
        if (_isInitialized)
        {
            UnregisterEvent();
        }
        foreach (var tween in _managedTweens)
        {
            tween.Kill();
        }
        _managedTweens.Clear();
    }

    private readonly List<Tween> _managedTweens = new List<Tween>();

    /// <summary>
    /// 交給畫面管理的 tween：畫面銷毀時一併 Kill
    /// </summary>
    public void RegisterManagedTween(Tween tween)
    {
        if (tween == null) return;
        _managedTweens.RemoveAll(t => !t.IsActive());
        _managedTweens.Add(tween);
    }

    /// <summary>
    /// 以名稱或路徑取畫面內節點（經 RootTransformCache 快取），找不到回傳 null
    /// </summary>
    protected GameObject GetCachedGameObject(string nameOrPath)
    {
        return Utility.Other.Utilities.Select(RootTransformCache, transform, nameOrPath);
    }

    #region 子類覆寫

    /// <summary>
    /// 取節點、元件
    /// </summary>
    protected virtual void InitializeUI()
    {
    }

    /// <summary>
    /// 綁定點擊事件
    /// </summary>
    protected virtual void InitializeUIClickEvent()
    {
    }

    /// <summary>
    /// 訂閱事件
    /// </summary>
    protected virtual void RegisterEvent()
    {
    }

    /// <summary>
    /// 取消訂閱事件
    /// </summary>
    protected virtual void UnregisterEvent()
    {
    }

    /// <summary>
    /// 初始資料與畫面狀態
    /// </summary>
    protected virtual void InitializeData()
    {
    }

    #endregion

    public virtual void ShowCanvas()
    {
        gameObject.SetActive(true);
    }

    public virtual void HideCanvas()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// 物件銷毀時取消的 token；已銷毀時回傳已取消的 token。
    /// </summary>
    protected CancellationToken SafeGetDestroyToken()
    {
        return this == null ? new CancellationToken(true) : destroyCancellationToken;
    }
}
