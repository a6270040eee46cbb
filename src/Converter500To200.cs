/*
 * Decodes data given as XML format 500 into a session and re-encodes it as format 200.
 */
using System;
using System.IO;
using log4net;

namespace Privevex.Noah.ActionConverters
{
	public class Converter500To200
	{
		public byte[] Convert(byte[] publicData)
		{
			return TAudioSession200.Create(500, publicData).Serialize(200);
		}
	}
}
