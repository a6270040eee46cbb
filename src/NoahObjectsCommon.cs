/*
 * Declares the abstract base that convertible objects derive from: binary blob encode and decode,
 * XML encode and decode, and a separate 100 blob form. Also declares a collection that starts out
 * filled with default instances.
 */
using System.Collections.ObjectModel;
using System.Xml;

namespace Privevex.Noah.ActionConverters
{
	#region Base

	public abstract class NoahObjectsCommon
	{
		public abstract void Encode(BlobWriter bw);
		public abstract bool Encode(NoahXmlWriter stream);
		public abstract void Decode(BlobReader br);
		public abstract void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr);
		public abstract void Encode100(BlobWriter bw);
		public abstract void Decode100(BlobReader br);

		protected NoahObjectsCommon()
		{
		}
	}

	#endregion

	#region Collection

	public class NoahCollection<T> : Collection<T> where T : new()
	{
		/// <summary>
		/// Adds capacity new default items, so indexes 0 to capacity-1 can be used at once. A
		/// capacity of zero or less leaves the collection empty.
		/// </summary>
		internal NoahCollection(int capacity)
		{
			for (int i = 0; i < capacity; i++)
			{
				T instance = new T();
				this.Add(instance);
			}
		}
	}

	#endregion
}
