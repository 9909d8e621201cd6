using UnityEngine;
using XLoader;
using XLoader.Define;

namespace ZallaRio
{
    /// <summary>
    /// The loader on the boot scene's GameObject: reports the launch, then shows the branch picker
    /// (testers' builds) or updates and launches the game DLL at once.
    /// </summary>
    public class GameLoader : MonoBehaviour
    {
        public static GameLoader Instance;

        // 测试包: 先选分支
        public bool m_showBranch = false;

        private DllLoadingPipeline m_pipeline;

        void Start()
        {
            Instance = this;
            DeviceDefine.Init();
            LoadingView.Init();
            FenneVanApi.SendStep(FenneVanApi.APP_LAUNCH);
            if (m_showBranch)
            {
                new BranchView();
            }
            else
            {
                StartLoadingDll();
            }
        }

        public void StartLoadingDll()
        {
            m_pipeline = new DllLoadingPipeline(this);
            m_pipeline.LoadDllVersion();
        }

        void Update()
        {
            if (m_pipeline != null)
            {
                m_pipeline.Update();
            }
        }
    }
}
