// Example: does the Unity player's part and no more. It loads one scene on the stand-in engine and
// runs its frames until the time limit.
//   boot scene:          mono Player.exe [--cdn URL] [--stats URL] [--branch BUTTON] [--seconds N]
//   loading-debug scene: mono Player.exe --debug-url URL [--debug-times N] [--seconds N]
// BUTTON is btn_trunk, btn_release or btn_releaseInner: the picker is shown and that button clicked.
using System.Collections.Generic;
using System.Threading;
using LoadingDebug;
using UnityEngine;
using UnityEngine.UI;
using XLoader.Define;
using ZallaRio;

public static class Player
{
    public static void Main(string[] args)
    {
        Dictionary<string, string> options = new Dictionary<string, string>();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            options[args[i]] = args[i + 1];
        }
        string value;
        if (options.TryGetValue("--cdn", out value))
        {
            JaldetecPathDefine.CDN = value;
        }
        if (options.TryGetValue("--stats", out value))
        {
            FenneVanApi.API = value;
        }
        string branch;
        options.TryGetValue("--branch", out branch);
        float seconds = options.TryGetValue("--seconds", out value) ? float.Parse(value) : 20;

        if (options.TryGetValue("--debug-url", out value))
        {
            JaldetecLoadingDebugView view = LoadDebugScene(value);
            view.m_debugTimes = options.TryGetValue("--debug-times", out value) ? int.Parse(value) : view.m_debugTimes;
        }
        else
        {
            LoadBootScene(branch != null);
        }

        float end = Time.realtimeSinceStartup + seconds;
        while (Time.realtimeSinceStartup < end)
        {
            StandIn.RunFrame();
            GameObject picker = GameObject.Find("BranchUI@Loading(Clone)");
            if (branch != null && picker != null)
            {
                Debug.Log("click " + branch);
                picker.transform.Find(branch).GetComponent<Button>().onClick.Invoke();
                branch = null;
            }
            Thread.Sleep(16);
        }
    }

    // The boot scene: the pre-loading canvas (its art is a placeholder) and the loader.
    public static GameLoader LoadBootScene(bool showBranch)
    {
        GameObject canvas = Object.Instantiate(Resources.Load<GameObject>("UI/Loading/PreLoadingUI@Loading"));
        canvas.name = "PreLoadingUI@Loading";
        GameLoader loader = new GameObject("GameLoader").AddComponent<GameLoader>();
        loader.m_showBranch = showBranch;
        return loader;
    }

    // The loading-debug scene: the tool and its two texts.
    public static JaldetecLoadingDebugView LoadDebugScene(string url)
    {
        GameObject scene = Object.Instantiate(Resources.Load<GameObject>("UI/LoadingDebug"));
        JaldetecLoadingDebugView view = scene.AddComponent<JaldetecLoadingDebugView>();
        view.m_url = url;
        view.m_ErrorLog = scene.transform.Find("txt_error").GetComponent<Text>();
        view.m_CountLog = scene.transform.Find("txt_count").GetComponent<Text>();
        return view;
    }
}
