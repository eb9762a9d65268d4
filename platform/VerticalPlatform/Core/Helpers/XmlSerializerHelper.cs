using System.IO;
using System.Xml.Serialization;

namespace VerticalPlatform.Core.Helpers
{
	/// <summary>Reads objects of T from XML text.</summary>
	public class XmlSerializerHelper<T> where T : new()
	{
		/// <summary>The object the XML holds; a new, empty T for empty text.</summary>
		public T Deserialize(string xml)
		{
			if (string.IsNullOrWhiteSpace(xml))
			{
				return new T();
			}

			using (var reader = new StringReader(xml))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
			}
		}
	}
}
