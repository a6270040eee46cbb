using log4net;

namespace Privevex.Noah.ActionConverters
{
	/// <summary>
	/// The one logger of the converters that keep no logger of their own.
	/// </summary>
	public static class ActionLog
	{
		public static readonly ILog log = LogManager.GetLogger(typeof(ActionLog));
	}
}
