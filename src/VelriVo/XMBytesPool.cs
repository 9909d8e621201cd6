/*
 * Thread-safe pool of 1024-byte buffers shared by all downloads. Buffers are handed out last-in
 * first-out, and a new array is made when the pool is empty.
 */
using System.Collections.Generic;

namespace VelriVo
{
	public class XMBytesPool
	{
		private const int LENGTH = 1024;

		private static List<byte[]> m_bytesList = new List<byte[]>();

		public static byte[] GetBytes()
		{
			lock (m_bytesList)
			{
				if (m_bytesList.Count > 0)
				{
					byte[] bytes = m_bytesList[m_bytesList.Count - 1];
					m_bytesList.RemoveAt(m_bytesList.Count - 1);
					return bytes;
				}
			}
			return new byte[LENGTH];
		}
		public static void RecycleBytes(byte[] bytes)
		{
			// Arrays of any other length are dropped, so the pool only ever holds 1024-byte
			// buffers.
			if (bytes.Length != LENGTH)
			{
				return;
			}
			lock (m_bytesList)
			{
				m_bytesList.Add(bytes);
			}
		}
	}
}
