/*
 * Decodes data given as format 200 into a session and re-encodes it as format 100.
 */
using System;
using System.IO;
using log4net;

namespace Privevex.Noah.ActionConverters
{
	public class Converter200To100
	{
		public byte[] Convert(byte[] publicData)
		{
			return TAudioSession200.Create(200, publicData).Serialize(100);
		}
	}
}
