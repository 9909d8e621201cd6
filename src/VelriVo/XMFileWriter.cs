/*
 * Assembles a file in memory from chunks that may arrive on other threads. SafeWrite only queues
 * each buffer with its offset under a lock. WriteToStream, called from Update or WriteToFile,
 * copies the queued chunks into a MemoryStream at their offsets and returns the buffers to
 * XMBytesPool.
 */
using System.Collections.Generic;
using System.IO;
namespace VelriVo
{
	public class XMFileWriter
	{
		private struct XMWriteInfo
		{
			public byte[] bytes;
			public long byteLength;
			public long writeBegin;

		}
		private MemoryStream m_memoryStream;

		private List<XMWriteInfo> m_list = new List<XMWriteInfo>();

		private List<XMWriteInfo> m_writeList = new List<XMWriteInfo>();

		public XMFileWriter()
		{
			m_memoryStream = new MemoryStream();
		}

		public void SafeWrite(byte[] bytes, long offset, long length)
		{
			lock (m_list)
			{
				m_list.Add(new XMWriteInfo() { bytes = bytes, byteLength = length, writeBegin = offset });
			}
		}

		public void Update()
		{
			WriteToStream();
		}

		public void WriteToFile(string path)
		{
			WriteToStream();
			File.WriteAllBytes(path, m_memoryStream.ToArray());
		}

		public void WriteToStream()
		{
			// Swaps the queue out under the lock so the copying below does not block writers.
			// m_writeList itself is not guarded, so this method should not run on two threads at
			// once.
			lock (m_list)
			{
				m_writeList.AddRange(m_list);
				m_list.Clear();
			}

			int count = m_writeList.Count;
			if (m_memoryStream != null)
			{
				XMWriteInfo writeInfo;
				for (int index = 0; index < count; index++)
				{
					writeInfo = m_writeList[index];
					// Writing past the current end grows the MemoryStream, and any gap is
					// zero-filled, so chunks may arrive in any order.
					m_memoryStream.Seek(writeInfo.writeBegin, SeekOrigin.Begin);
					m_memoryStream.Write(writeInfo.bytes, 0, (int)writeInfo.byteLength);
					// Once recycled, the buffer may be handed to another download, so the chunk
					// must already be copied into the stream.
					XMBytesPool.RecycleBytes(writeInfo.bytes);
				}
			}
			m_writeList.Clear();
		}
		public void Dispose()
		{
			if (m_memoryStream != null)
			{
				m_memoryStream.Dispose();
			}
		}


	}
}
