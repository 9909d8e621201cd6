// Stand-in for the downloaded game DLL (outside this project): the Driver that the loader adds and
// starts. It logs what it gets, and its start ends the loading screen, as the game does.
using UnityEngine;

public class Driver : MonoBehaviour
{
    public void SetAppTag(string tag)
    {
        Debug.Log("Driver.SetAppTag: " + tag);
    }

    public void SetCDNPath(string cdn)
    {
        Debug.Log("Driver.SetCDNPath: " + cdn);
    }

    public void GameStartUp()
    {
        Debug.Log("Driver.GameStartUp");
        ZallaRio.LoadingView.Destory();
    }
}
