/*
 * Keeps one shared list of XMByteLoader objects and ticks each of them about every 16 ms on a
 * background thread. Update is polled by the host and records the frame time. The worker copies
 * that time into m_threadTime on each pass. When the worker falls more than a second behind,
 * Update aborts it and starts a new one.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace VelriVo
{
	public class VelriVoMgr
	{
		private static VelriVoMgr g_instance;

		private List<XMByteLoader> m_Loaders = new List<XMByteLoader>();

		private float m_time; 
		private float m_threadTime;

		private const int SLEEP_TIME = 16;

		private Thread m_loaderThread;

		public static VelriVoMgr GetInst()
		{
			if (g_instance == null)
			{
				g_instance = new VelriVoMgr();
				g_instance.Init();
			}
			return g_instance;
		}

		private void Init()
		{
			m_time = Time.realtimeSinceStartup;
			m_threadTime = Time.realtimeSinceStartup;
		}

		public void Update()
		{

			float lastTime = m_time;
			m_time = Time.realtimeSinceStartup;
			// Watchdog check against the previous frame's time. Trace: Init runs at 0 s, then
			// Update is called at 0.5, 1.2 and 1.6 s. Only the call at 1.6 s sees a previous time
			// (1.2) more than a second past m_threadTime (0), so the first worker starts only
			// after more than a second of Update calls.
			if (lastTime - m_threadTime > 1.0f)
			{
				StartThread();
			}

		}

		public void AddLoader(XMByteLoader loader)
		{
			lock (m_Loaders)
			{
				m_Loaders.Add(loader);
			}
		}

		public void RemoveLoader(XMByteLoader loader)
		{
			lock (m_Loaders)
			{
				m_Loaders.Remove(loader);
			}
		}

		private void StartThread()
		{
			if (m_loaderThread != null)
			{
				m_loaderThread.Abort();
				m_loaderThread = null;
			}

			m_loaderThread = new Thread(OnThreadUpdate);
			m_loaderThread.IsBackground = true;
			m_loaderThread.Start();
		}
		private void OnThreadUpdate()
		{
			while (true)
			{
				m_threadTime = m_time;
				// C# locks are reentrant. A loader that calls RemoveLoader from its own Update
				// inside this lock does not deadlock.
				lock (m_Loaders)
				{
					int count = m_Loaders.Count;
					// 倒序: 完成的加载器在Update中移除自己
					for (int i = count - 1; i >= 0; i--)
					{
						m_Loaders[i].Update();
					}
				}

				Thread.Sleep(SLEEP_TIME);
			}
		}
	}
}
