/*
 * Shows a branch-selection panel built from a Resources prefab. Each of its three buttons sets
 * JaldetecPathDefine.CDN to a different base address and then starts DLL loading. The constructor
 * builds the UI right away. The panel is destroyed before GameLoader.Instance.StartLoadingDll is
 * called, so each panel takes one choice.
 */
using UnityEngine;
using UnityEngine.UI;
using XLoader.Define;

namespace ZallaRio
{
    public class BranchView
    {
        GameObject m_GameObj;

        Button m_btnTrunk;
        Button m_btnReleaseInner;
        Button m_btnRelease;

        public BranchView()
        {
            GameObject branchPrefab = Resources.Load<GameObject>("UI/Loading/BranchUI@Loading");
            m_GameObj = GameObject.Instantiate(branchPrefab);
            InitUI();
        }

        private void InitUI()
        {
            m_btnTrunk = GetButton("btn_trunk");
            m_btnReleaseInner = GetButton("btn_releaseInner");
            m_btnRelease = GetButton("btn_release");

            m_btnTrunk.onClick.AddListener(SetTrunkUrl);
            m_btnReleaseInner.onClick.AddListener(SetReleaseInnerUrl);
            m_btnRelease.onClick.AddListener(SetReleaseUrl);            

        }

        private Button GetButton(string name)
        {
            // Child names must match the prefab exactly; if a child is missing, Find returns null
            // and the GetComponent call throws.
            return m_GameObj.transform.Find(name).GetComponent<Button>();
        }

        void SetTrunkUrl()
        {
            JaldetecPathDefine.CDN = "https://cdn.example/beta/app_android_trunk";
            StartLoading();
        }

        void SetReleaseUrl()
        {
            JaldetecPathDefine.CDN = "https://cdn.example/stable/app_android_release";
            StartLoading();
        }

        void SetReleaseInnerUrl()
        {
            JaldetecPathDefine.CDN = "http://inner.example:81/release/Android/";
            StartLoading();
        }

        void StartLoading()
        {
            // Only the instantiated panel is destroyed; the CDN value set just before stays in
            // place for the loader that starts next.
            GameObject.DestroyObject(m_GameObj);
            GameLoader.Instance.StartLoadingDll();
        }
    }
}
