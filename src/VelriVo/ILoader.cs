/*
 * Declares a loader that is driven by an outside Update call, and the named stages a loader passes
 * through.
 */
using UnityEngine;

namespace VelriVo
{
    public interface ILoader
    {
        void Update();
    };

    public enum VelriVoState
    {
        Idle = 0,
        StartConnect = 1,
        Connected = 2,
        Error = 3,
        Loading = 4,
        Finish = 5,
    };
}
