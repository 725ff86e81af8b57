namespace Utility
{
    /// <summary>
    /// AuthLoadingEvent 事件類型（CanvasAuthLoading）
    /// </summary>
    public enum AuthLoadingEventType
    {
        ShowCanvas,
        HideCanvas,
        SetProgressbar,
        SetLoadingSize,
    }

    /// <summary>
    /// CavLoadingEvent 事件類型：ShowLoop/HideLoop 給 CanvasLoopLoading，LoadingFinish 為 LoadingService 進度跑完
    /// </summary>
    public enum CavLoadingEventType
    {
        ShowLoop,
        HideLoop,
        LoadingFinish,
    }

    /// <summary>
    /// LaunchLoadingEvent 事件類型（CanvasLaunchLoading）
    /// </summary>
    public enum LaunchLoadingEventType
    {
        ShowCanvas,
        DownloadTip,
        HideCanvas,
        SetProgressbar,
        SetLoadingSize,
    }

    /// <summary>
    /// WaitingEvent 事件類型（CanvasWatting）
    /// </summary>
    public enum WaitingEventType
    {
        StartWaiting,
        EndWaiting,
    }
}
