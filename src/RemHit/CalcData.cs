namespace Privevex.Noah.ActionConverters.Calc
{
	/// <summary>
	/// Unset markers and the fixed counts of the REM/HIT binary layout. The counts must keep the
	/// 200 REM record as long as the 100 one, because Rem copies the bytes between the two.
	/// </summary>
	public static class CalcData
	{
		public const short FREQ_NOTPRESENT = -32767;
		public const short DB_NOTPRESENT = -32767;
		public const short PCT_NOTPRESENT = -32767;

		public const int NUMTARGETS = 3;
		public const int NUMINPUTS_STORED = 5;
		public const int NUMTESTFREQS_STORED = 5;
		public const int NUMHRMDIST = 3;
		public const int NUMOCCLUSIONS = 3;
		public const int NUMINTENSITIES_STORED = 61;
		public const int NUMFREQS_STORED = 161;
	}
}
