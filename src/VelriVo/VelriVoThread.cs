/*
 * Downloads one URL on its own background thread with HttpWebRequest. The body is streamed in
 * pooled chunks into an XMFileWriter, and each chunk is tagged with its absolute file offset. Load
 * starts the worker, which moves m_loadingState from StartConnect to Loading and then to Finish or
 * Error. XMByteLoader polls IsFinish, IsError and the size getters from another thread. Connect
 * failures, non-2xx statuses and read errors end in Error, except an exception whose message
 * contains 416, which counts as finished.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using UnityEngine;
namespace VelriVo
{
	public class VelriVoThread
	{
		private const int SLEEP_TIME = 100;
		private HttpWebRequest m_httpRequest;

		private string m_url;
		private int m_timeout = 3000;

		/// <summary>
		/// Range request settings. m_from is also the base offset added to every chunk written to
		/// the file writer.
		/// </summary>
		private bool m_useRange;
		private long m_from;
		private long m_to;
		private long m_fileSize;

		private XMFileWriter m_fileWriter;


		private VelriVoState m_loadingState;
		private HttpStatusCode m_errorCode = HttpStatusCode.OK;

		private Stream m_httpStream;
		private bool m_isLoading;
		private int m_downLoadSize;

		private float m_downloadSpeed;//单位 bytes
		private float m_downloadStoreSize;
		private float m_downloadSpeedStartTime;
		private Thread m_downloadThread;
		private bool m_supportBKT;
		private bool m_keepAlive = true;
		private byte[] m_fileDatas;
		public void Load(string url, XMFileWriter fileWriter)
		{
			m_url = url;
			m_fileWriter = fileWriter;
			Run();
		}

		public bool IsFinish()
		{
			// Error also counts as finished, so pollers must check IsError to tell success from
			// failure.
			return m_loadingState == VelriVoState.Finish || m_loadingState == VelriVoState.Error;
		}

		public bool IsError()
		{
			return m_loadingState == VelriVoState.Error;
		}

		public float GetProgress()
		{
			if (m_loadingState == VelriVoState.Finish)
			{
				return 1;
			}
			if (m_fileSize > 0)
			{
				// Example: 512 of 2048 bytes gives 0.25. While the server gives no length
				// (m_fileSize is -1), this stays 0 until Finish.
				return (float)m_downLoadSize / m_fileSize;

			}
			return 0f;
		}

		public long GetTotalSize()
		{
			return m_fileSize;
		}

		public long GetLoadedSIze()
		{
			return m_downLoadSize;
		}

		private void Run()
		{
			m_downloadThread = new Thread(SyncStartLoad);
			m_downloadThread.IsBackground = true;
			m_downloadThread.Start();
		}

		/// <summary>
		/// Polled by XMByteLoader on each manager tick but does no work; all progress happens on
		/// the download thread.
		/// </summary>
		public void Update()
		{

		}

		private void SyncStartLoad()
		{
			try
			{

				m_loadingState = VelriVoState.StartConnect;
				m_httpRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(m_url));
				m_httpRequest.KeepAlive = m_keepAlive;
				m_httpRequest.Timeout = m_timeout;
				m_httpRequest.ReadWriteTimeout = m_timeout;
				if (m_useRange)
				{
					// With a positive m_to the request asks for bytes m_from through m_to;
					// otherwise it asks for everything from m_from to the end.
					if (m_to > 0)
					{
						m_httpRequest.AddRange(m_from, m_to);
					}
					else
					{
						m_httpRequest.AddRange(m_from);
					}

				}
				var res = (HttpWebResponse)m_httpRequest.GetResponse();

				m_errorCode = res.StatusCode;

				var status = (int)m_errorCode;
				// Only a 2xx status continues to reading the body.
				if (status < 200 || status >= 300)
				{
					m_errorCode = res.StatusCode;
					res.Close();
					OnHttpError("Http请求返回错误：" + m_errorCode);
					OnLoadingError();
					return;
				}

				m_fileSize = res.ContentLength;

				// A server that ignores the range sends the whole file, so the offsets are reset
				// to write from 0.
				if (m_useRange && res.Headers["Content-Range"] == null)
				{
					Log("不支持断点续传，返回完整文件流");
					m_useRange = false;
					m_from = 0;
					m_to = m_fileSize;
				}

				m_httpStream = res.GetResponseStream();

				BeginDownLoad();

			}
			catch (Exception e)
			{
				OnHttpError("httpRequestLoader load error " + e.StackTrace);
				// 416 is the HTTP status for an unsatisfiable range, and it is treated as a
				// completed download rather than a failure.
				if (e.Message.IndexOf("416") != -1)
				{
					OnLoadingFinish();
				}
				else
				{
					OnLoadingError();
				}
			}
		}

		private void OnHttpError(string msg)
		{
		}

		private void Log(string msg)
		{
		}

		private void LogError(string msg)
		{
		}

		private void OnLoadingError()
		{
			m_loadingState = VelriVoState.Error;
		}

		private void OnLoadingFinish()
		{
			m_loadingState = VelriVoState.Finish;
		}

		private void BeginDownLoad()
		{
			m_downloadStoreSize = 0;
			m_downloadSpeedStartTime = Time.realtimeSinceStartup;
			m_downloadSpeed = 0;
			m_downLoadSize = 0;

			m_isLoading = true;
			Download();
		}

		private void Download()
		{
			if (!m_supportBKT && m_fileSize >= 0)
			{
				m_fileDatas = new byte[m_fileSize];
			}

			byte[] dataBytes;
			int result;
			bool failed = false;
			// The loop below ends when the bytes received equal the content length. A zero length
			// still enters the loop once, and its empty read then takes the error branch.
			m_loadingState = VelriVoState.Loading;
			do
			{
				// Each buffer is passed to the file writer, which recycles it after copying. A
				// fresh buffer is therefore taken on every pass instead of reusing the previous
				// one.
				dataBytes = XMBytesPool.GetBytes();
				try
				{
					result = m_httpStream.Read(dataBytes, 0, dataBytes.Length);
				}
				catch (Exception message)
				{

					LogError("下载文件读取错误：" + message.StackTrace);
					m_loadingState = VelriVoState.Error;
					failed = true;
					break;
				}


				if (result > 0)
				{

					// Called before m_downLoadSize grows, so the chunk lands at its own start
					// offset. For example, the second 1024-byte chunk is written at m_from + 1024.
					WriteCacheToFile(dataBytes, result);
					m_downLoadSize += result;
					// Pool buffers are 1024 bytes, so with this 100 ms pause after each chunk the
					// transfer tops out at roughly 10 KB per second.
					Thread.Sleep(SLEEP_TIME);

				}
				else if (m_fileSize < 0)
				{
					//服务器未给出长度, 读到流结束即完成
					m_fileSize = m_downLoadSize;
					break;
				}
				else
				{
					LogError("未知原因，下载中断" + m_url);
					OnLoadingError();
					failed = true;
					break;
				}
			} while (m_downLoadSize != m_fileSize);

			if (!failed)
			{
				Log("break down load complete m_fileSize:" + m_fileSize);
				OnLoadingFinish();
			}


			// Runs on every exit path of the loop, whether it ended in finish or error.
			m_downloadThread = null;
			m_isLoading = false;
			if (m_httpStream != null)
			{
				m_httpStream.Close();
			}
		}

		private void WriteCacheToFile(byte[] bytes, int bytesSize)
		{
			
			m_fileWriter.SafeWrite(bytes, (m_from + m_downLoadSize), bytesSize);
		}
	}
}
