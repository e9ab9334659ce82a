using UnityEngine;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace PelteTo
{
	/// <summary>
	/// String forms of vectors and rotations for XML ("x,y,z" and "x,y,z,w"), and XML reading.
	/// </summary>
	public static class Utilities
	{
		public static string VectorToString(Vector3 v)
		{
			return Join(v.x, v.y, v.z);
		}

		public static Vector3 StringToVector(string s)
		{
			float[] f = Split(s);
			return new Vector3(f[0], f[1], f[2]);
		}

		public static string QuatToString(Quaternion q)
		{
			return Join(q.x, q.y, q.z, q.w);
		}

		public static Quaternion StringToQuat(string s)
		{
			float[] f = Split(s);
			return new Quaternion(f[0], f[1], f[2], f[3]);
		}

		public static T Deserialize<T>(string xml)
		{
			using (StringReader reader = new StringReader(xml))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
			}
		}

		// "R" reads back to the same float, so a pose written and read back compares equal.
		private static string Join(params float[] values)
		{
			return string.Join(",", values.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
		}

		private static float[] Split(string s)
		{
			return s.Split(',').Select(part => float.Parse(part, CultureInfo.InvariantCulture)).ToArray();
		}
	}
}
