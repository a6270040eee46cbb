/*
 * Decodes data given as format 200 into a session and re-encodes it as XML format 500.
 */
using System;
using System.IO;
using log4net;

namespace Privevex.Noah.ActionConverters
{
	public class Converter200To500
	{
		public byte[] Convert(byte[] publicData)
		{
			return TAudioSession200.Create(200, publicData).Serialize(500);
		}
	}
}
