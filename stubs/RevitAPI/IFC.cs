// Stand-in for the Revit API, not the real thing: the IFC exporter helper the add-in calls.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Autodesk.Revit.DB.IFC
{
	public enum IFCProjectLevelGUIDType { Building = 0, Project = 2, Site = 3 }

	public static class ExporterIFCUtils
	{
		private const string Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

		/// <summary>
		/// A 22-character IFC GUID, the same for the same document and type: made from the
		/// document's project information unique id (or its title and path) and the type.
		/// </summary>
		public static string CreateProjectLevelGUID(Document document, IFCProjectLevelGUIDType guidType)
		{
			byte[] hash;
			using(MD5 md5 = MD5.Create())
				hash = md5.ComputeHash(Encoding.UTF8.GetBytes(document.StableKey + "|" + guidType));
			return Compress(hash);
		}

		/// <summary>The IFC base-64 form of 16 bytes: 2 characters for the first byte, then 4 per 3 bytes.</summary>
		private static string Compress(byte[] b)
		{
			var sb = new StringBuilder();
			sb.Append(Chars[b[0] >> 6]).Append(Chars[b[0] & 63]);
			for(int i = 1; i < 16; i += 3) {
				int n = (b[i] << 16) | (b[i + 1] << 8) | b[i + 2];
				sb.Append(Chars[(n >> 18) & 63]).Append(Chars[(n >> 12) & 63]).Append(Chars[(n >> 6) & 63]).Append(Chars[n & 63]);
			}
			return sb.ToString();
		}
	}
}
