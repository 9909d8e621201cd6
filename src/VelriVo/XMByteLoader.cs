/*
 * Wraps one download for VelriVoManager-driven polling. Load starts a VelriVoThread in the first
 * of three slots and registers with VelriVoMgr. The manager's worker then calls Update, which
 * flushes received chunks into the shared XMFileWriter. Once every started thread has finished,
 * Update unregisters and either fires the fail callback or saves the file and fires the success
 * callback.
 */
using System;

namespace VelriVo
{
	public class XMByteLoader
	{
		private const int THREADS = 3;

		private VelriVoThread[] m_loaderThreads = new VelriVoThread[THREADS];

		private XMFileWriter m_fileWriter = new XMFileWriter();

		private string m_url;

		private string m_savePath;

		private Action<XMByteLoader> m_onLoadSuccess;

		private Action<XMByteLoader> m_onLoadFail;

		public void Load(string url, string savePath = null, Action<XMByteLoader> onLoadSuccess = null, Action<XMByteLoader> onLoadFail = null)
		{
			m_url = url;
			m_savePath = savePath;
			m_onLoadSuccess = onLoadSuccess;
			m_onLoadFail = onLoadFail;
			// 一个线程下载整个文件
			m_loaderThreads[0] = new VelriVoThread();
			m_loaderThreads[0].Load(url, m_fileWriter);
			VelriVoMgr.GetInst().AddLoader(this);
		}
		public void Update()
		{
			int length = m_loaderThreads.Length;
			bool isFinish = true;
			bool isError = false;
			VelriVoThread thread;
			for (int i = 0; i < length; i++)
			{
				thread = m_loaderThreads[i];
				// Empty slots are skipped, so only started threads decide whether the download is
				// finished.
				if (thread != null)
				{
					thread.Update();
					isFinish = isFinish && thread.IsFinish();
					isError = isError || thread.IsError();
				}
			}

			// Flushes queued chunks on every tick, before the finish check, so memory does not
			// pile up during the download.
			m_fileWriter.Update();

			if (!isFinish)
			{
				return;
			}
			// Everything from here runs on the manager's background thread, including both
			// callbacks and the file write.
			VelriVoMgr.GetInst().RemoveLoader(this);
			if (isError)
			{
				if (m_onLoadFail != null)
				{
					m_onLoadFail(this);
				}
				return;
			}
			if (!string.IsNullOrEmpty(m_savePath))
			{
				m_fileWriter.WriteToFile(m_savePath);
			}
			if (m_onLoadSuccess != null)
			{
				m_onLoadSuccess(this);
			}

		}
	}
}
