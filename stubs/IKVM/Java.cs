// Stand-in for IKVM's java.util and java.io (NuGet does not serve IKVM): only the members that
// Quatedex and the Maven model stand-in call.
using System.IO;

namespace java.util
{
	public interface List
	{
		bool add(object element);

		object get(int index);

		int size();
	}

	public class ArrayList : List
	{
		private readonly System.Collections.Generic.List<object> elements = new System.Collections.Generic.List<object>();

		public bool add(object element)
		{
			elements.Add(element);
			return true;
		}

		public object get(int index)
		{
			return elements[index];
		}

		public int size()
		{
			return elements.Count;
		}
	}

	public class Arrays
	{
		public static List asList(object[] elements)
		{
			List list = new ArrayList();
			foreach (object element in elements)
			{
				list.add(element);
			}
			return list;
		}
	}
}

namespace java.io
{
	public abstract class InputStream
	{
		/// <summary>The next byte, or -1 at the end of the stream.</summary>
		public abstract int read();

		public abstract void close();
	}

	public class FileInputStream : InputStream
	{
		private readonly FileStream stream;

		public FileInputStream(string name)
		{
			stream = new FileStream(name, FileMode.Open, FileAccess.Read);
		}

		public override int read()
		{
			return stream.ReadByte();
		}

		public override void close()
		{
			stream.Close();
		}
	}
}
