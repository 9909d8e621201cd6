using System;

namespace VelriVo
{
	public class XMByteLoader
	{
		private const int THREADS = 3;

		private VelriVoThread[] m_loaderThreads = new VelriVoThread[THREADS];

		private XMFileWriter m_fileWriter = new XMFileWriter();

		private string m_url;

		public void Load(string url, string savePath = null, Action<XMByteLoader> onLoadSuccess = null, Action<XMByteLoader> onLoadFail = null)
		{
		}
		public void Update()
		{
			int length = 0;
			VelriVoThread thread;
			for (int i = 0; i < length; i++)
			{
				thread = m_loaderThreads[i];
				if (thread != null)
				{
					thread.Update();
				}
			}

			m_fileWriter.Update();

		}
	}
}
