/*
 * Checks the two loading screens. LoadingView is built from a prefab, scaled, updated with text
 * and a fill amount, then destroyed. JaldetecLoadingDebugView sends requests to a local server a
 * set number of times and shows counts and an error in its text fields.
 */
using System.Threading;
using LoadingDebug;
using UnityEngine;
using UnityEngine.UI;
using ZallaRio;
using Xunit;

public class ViewTests
{
    [Fact]
    public void LoadingViewFitsItsBackgroundShowsProgressAndGoes()
    {
        GameObject ui = Object.Instantiate(Resources.Load<GameObject>("UI/Loading/PreLoadingUI@Loading"));
        // Instantiate adds a clone suffix to the name, so the plain name is set back for the
        // GameObject.Find at the end.
        ui.name = "PreLoadingUI@Loading";
        ui.GetComponent<RectTransform>().rect = new Rect(0, 0, 1920, 1080);
        RectTransform background = ui.transform.Find("bg_img").GetComponent<RectTransform>();
        background.rect = new Rect(0, 0, 960, 960);

        LoadingView.Init();
        // The expected 2 is 1920 / 960; the height ratio, 1080 / 960, is only 1.125, and the width
        // ratio is the one asserted.
        Assert.Equal(2f, background.localScale.x);

        LoadingView.SetProgressText("更新客户端", 0.5f);
        Assert.Equal("更新客户端", ui.transform.Find("txt_progress").GetComponent<Text>().text);
        Assert.Equal(0.5f, ui.transform.Find("img_progressbar").GetComponent<Image>().fillAmount);

        LoadingView.Destory();
        Assert.Null(GameObject.Find("PreLoadingUI@Loading"));
    }

    [Fact]
    public void LoadingDebugViewMakesItsRequestsAndCountsThem()
    {
        int requests = 0;
        // The handler runs on the server's thread, so the counter is raised with Interlocked.
        using (LocalServer server = new LocalServer(context => { Interlocked.Increment(ref requests); LocalServer.Reply(context, 200, new byte[32]); }))
        {
            JaldetecLoadingDebugView view = DebugScene(server.Url + "/Dll/version", 3);
            Assert.True(Frames.RunUntil(() => requests == 3));
            // Runs frames for half a second with no end condition, to show that no fourth request
            // follows the third.
            Frames.RunUntil(() => false, 0.5);
            Assert.Equal(3, requests);
            Assert.Equal("3  0", view.m_CountLog.text);
            Assert.Null(view.m_ErrorLog.text);
        }
    }

    [Fact]
    public void LoadingDebugViewCountsAndLogsAFailure()
    {
        using (LocalServer server = new LocalServer(context => LocalServer.Reply(context, 500, new byte[0])))
        {
            JaldetecLoadingDebugView view = DebugScene(server.Url + "/Dll/version", 2);
            // With every reply a 500 and two tries set, the count text must reach "2  1".
            Assert.True(Frames.RunUntil(() => view.m_CountLog.text == "2  1"));
            Assert.StartsWith("Error!", view.m_ErrorLog.text);
        }
    }

    private static JaldetecLoadingDebugView DebugScene(string url, int times)
    {
        JaldetecLoadingDebugView view = Player.LoadDebugScene(url);
        // Set right after loading, before any frame runs the view.
        view.m_debugTimes = times;
        return view;
    }
}
