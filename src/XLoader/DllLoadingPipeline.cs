/*
 * Brings a downloaded set of assemblies up to date and starts the game from them. LoadDllVersion
 * fetches the remote version string. If it matches the one recorded in Dll/version, the cached
 * package is launched. Otherwise the LZMA-compressed package named by that version is downloaded
 * to Loading/, unpacked into Dll/, recorded and launched. Download and unpack failures loop back
 * to the same step with no limit. Launcher loads every assembly in the package, attaches the type
 * named Driver to the host GameObject, calls its setup methods by reflection, and destroys the
 * bootstrap MonoBehaviour.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;
using XLoader.Define;

namespace XLoader
{
    public class DllLoadingPipeline
    {
        private MonoBehaviour m_Mono;

        private ByteLoader m_dllLoader;

        private const string VERSION = "version";

        private string m_dllVersion;
        public DllLoadingPipeline(MonoBehaviour mono)
        {
            m_Mono = mono;
        }

        public void LoadDllVersion()
        {
            //加载网络版本记录
            string localVersionPath = JaldetecPathDefine.LocalPath + "/Loading";
            string dllVersionUrl = JaldetecPathDefine.CDN + "/Dll/version";
            // Loading/ must exist before ByteLoader writes the version file there.
            if (!Directory.Exists(localVersionPath))
            {
                Directory.CreateDirectory(localVersionPath);
            }
            Debug.Log("LocalPath:" + JaldetecPathDefine.LocalPath);
            ByteLoader loader = new ByteLoader(m_Mono);
            loader.Load(dllVersionUrl, localVersionPath + "/" + VERSION, OnVerLoadingSuccess, OnVerLoadingError);
            ZallaRio.LoadingView.SetProgressText("检测新版本", 0); 

        }

        private void OnVerLoadingError(ByteLoader loader)
        {
            // Runs after ByteLoader has used up its own retries, and starts the whole version
            // check again.
            LoadDllVersion();
        }

        private void OnVerLoadingSuccess(ByteLoader loader)
        {
            string localVersionFile = JaldetecPathDefine.LocalPath + "/Loading/"+ VERSION;
            string localDllVersionFile = JaldetecPathDefine.LocalPath + "/Dll/" +VERSION;

            string remoteVersion = loader.GetText();
            string localVersion = null;


            // Any reply that is not exactly 32 characters is treated as a bad fetch and requested
            // again.
            if (string.IsNullOrEmpty(remoteVersion) || remoteVersion.Length != 32)
            {
                LoadDllVersion();
                return;
            }

            ZallaRio.FenneVanApi.SendStep(ZallaRio.FenneVanApi.DLL_VERSION_SUCCESS,3);
            if (File.Exists(localDllVersionFile))
            {
                localVersion = File.ReadAllText(localDllVersionFile);
            }

            // A match means the package in Dll/ is current, so it is launched without downloading.
            if (remoteVersion == localVersion)
            {
                ZallaRio.LoadingView.SetProgressText("检测新版本", 1);
                m_dllVersion = remoteVersion;
                Launcher();
            }
            else
            {
                m_dllVersion = remoteVersion;
                // Removes the outdated package. When no local version exists, the path ends in the
                // Dll/ directory itself, and File.Exists returns false for a directory, so nothing
                // is deleted.
                string lastVersionPath = JaldetecPathDefine.LocalPath + "/Dll/" + localVersion;
                if (File.Exists(lastVersionPath))
                {
                    File.Delete(lastVersionPath);
                }

                LoadDll(remoteVersion);
            }
        }

        private void LoadDll(string version)
        {
            
            string dllUrl = JaldetecPathDefine.CDN + "/Dll/" + version;

            string savePath = JaldetecPathDefine.LocalPath + "/Loading/" + version;

            m_dllLoader = new ByteLoader(m_Mono);
            m_dllLoader.Load(dllUrl, savePath, OnDllLoadSuccess, OnDllLoadError);
        }

        private void OnDllLoadError(ByteLoader loader)
        {
            // Retries with the remembered version instead of rechecking the version file.
            LoadDll(m_dllVersion);
        }


        private void OnDllLoadSuccess(ByteLoader loader)
        {
            // Nulled first so Update stops reporting download progress. A failed unpack sets it
            // again through LoadDll.
            m_dllLoader = null;

            string dllDir = JaldetecPathDefine.LocalPath + "/Dll";
            string tmpVersionPath = JaldetecPathDefine.LocalPath + "/Loading/" + m_dllVersion;
            string dllVersionPath = JaldetecPathDefine.LocalPath + "/Dll/" + m_dllVersion;
            string dllMd5File = JaldetecPathDefine.LocalPath + "/Dll/version";

            if (!Directory.Exists(dllDir))
            {
                Directory.CreateDirectory(dllDir);
            }

            // The compressed download stays in Loading/, and the unpacked package goes to Dll/
            // under the version name that Launcher opens.
            LZMAUtils.DecompressFileLZMA(tmpVersionPath, dllVersionPath);
            if (!string.IsNullOrEmpty(LZMAUtils.LastDecompressFileErrorMsg))
            {
                //包不完整, 重新下载
                OnDllLoadError(loader);
                return;
            }

            // The version is recorded only after a successful unpack. An interrupted update
            // therefore leaves the old version on record, and the next run downloads again.
            File.WriteAllText(dllMd5File, m_dllVersion);

            ZallaRio.LoadingView.SetProgressText("更新客户端", 1);
            Launcher();
            ZallaRio.FenneVanApi.SendStep(ZallaRio.FenneVanApi.DLL_SUCCESS,3);
        }

        private void Launcher()
        {

            FileStream dllFileStream = File.Open(JaldetecPathDefine.LocalPath + "/Dll/" + m_dllVersion, FileMode.Open);
            PackageReader packageReader = new PackageReader(dllFileStream);

            // Every entry is loaded as an assembly, even after Driver is found, so the other
            // assemblies in the package are loaded as well.
            List<PackageFile> packageFiles = packageReader.ReadFileHeads();
            Type driverType = null;
            foreach (PackageFile file in packageFiles)
            {
                byte[] dllBytes = packageReader.ReadFile(file.bytesOffset);

                Assembly ass = Assembly.Load(dllBytes);
                if (driverType == null)
                {
                    // Looks up the exact full name Driver, so only a type without a namespace
                    // matches. The first assembly that has it wins.
                    driverType = ass.GetType("Driver");
                }
            }
            dllFileStream.Close();

            if (driverType == null)
            {
                Debug.LogError("Find Driver Fail");
                return;
            }

            // The driver is added to the same GameObject as this loader's MonoBehaviour, so it
            // stays after that component is destroyed below.
            Component driver = m_Mono.gameObject.AddComponent(driverType);

            SetAppTag(driver, driverType, JaldetecPathDefine.Tag);

            SetCDNPath(driver, driverType, JaldetecPathDefine.CDN);

            GameStartUp(driver, driverType);

            // Without a Driver type the method returns earlier, and the bootstrap MonoBehaviour is
            // left in place.
            MonoBehaviour.Destroy(m_Mono);

        }

        /// <summary>
        /// This and the next two helpers call a public method by name when the driver has one and
        /// silently skip it otherwise. They run in the order tag, CDN path, then startup.
        /// </summary>
        private void SetAppTag(Component driver, Type driverType,string tag)
        {
            MethodInfo method = driverType.GetMethod("SetAppTag");
            if (method != null)
            {
                method.Invoke(driver, new object[] { tag });
            }
        }

        private void SetCDNPath(Component driver, Type driverType, string cdn)
        {
            MethodInfo method = driverType.GetMethod("SetCDNPath");
            if (method != null)
            {
                method.Invoke(driver, new object[] { cdn });
                Debug.LogWarning("SetCDNPath:" + cdn);
            }
        }

        private void GameStartUp(Component driver, Type driverType)
        {
            MethodInfo method = driverType.GetMethod("GameStartUp");
            if (method != null)
            {
                method.Invoke(driver, null);
            }
        }

        public void Update()
        {
            if (m_dllLoader != null)
            {
                // Only non-null while the package is downloading, so this reports download
                // progress only.
                ZallaRio.LoadingView.SetProgressText("更新客户端", m_dllLoader.GetProgress());
            }
        }
    }

}
