/*
 * Data shape for the pipes response, filled by JSON deserialization. Field names match the JSON
 * keys shown in the example, so renaming a field changes which key fills it.
 */
namespace Utility
{
    /// <summary>
    /// GET /api/pipes 的回應：管道即時資訊（文件網址、demo 線路、版本政策）。
    /// 例：{"IsSkillTest":false,"legalUrl":"","privacyUrl":"","termsUrl":"","demoPipe":"",
    ///      "version":{"Master":{"Version":"1.0.0","GoogleStore":"","AppleStore":""},"Demo":{"Version":""}}}
    /// </summary>
    public class PipesInfo
    {
        public bool IsSkillTest;
        public string legalUrl;
        public string privacyUrl;
        public string termsUrl;

        /// <summary>
        /// demo 版本使用的線路
        /// </summary>
        public string demoPipe;

        public PipesVersion version;

        /// <summary>
        /// Both getters use null-conditional access, so a missing version block or entry yields
        /// null rather than throwing.
        /// </summary>
        public string GetDemoVersion()
        {
            return version?.Demo?.Version;
        }

        public string GetMasterVersion()
        {
            return version?.Master?.Version;
        }
    }

    public class PipesVersion
    {
        /// <summary>
        /// 正式版：最低版本與商店網址
        /// </summary>
        public PipesVersionInfo Master;

        /// <summary>
        /// demo 版：版本號相同者走 demoPipe
        /// </summary>
        public PipesVersionInfo Demo;
    }

    public class PipesVersionInfo
    {
        /// <summary>
        /// Versions are kept as text, for example 1.0.0.
        /// </summary>
        public string Version;
        public string GoogleStore;
        public string AppleStore;
    }
}
