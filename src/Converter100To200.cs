/*
 * Decodes data given as format 100 into a session and re-encodes it as format 200.
 */
using System;
using System.IO;
using log4net;

namespace Privevex.Noah.ActionConverters
{
	public class Converter100To200
	{
		public byte[] Convert(byte[] publicData)
		{
			return TAudioSession200.Create(100, publicData).Serialize(200);
		}
	}
}
