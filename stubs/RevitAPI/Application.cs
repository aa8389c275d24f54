// Stand-in for the Revit API, not the real thing: the host application's version, user and open
// documents.
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
	public class Application
	{
		public string VersionName { get; } = "Autodesk Revit 2020";
		public string VersionBuild { get; } = "20190327_2315(x64)";
		public LanguageType Language { get; } = LanguageType.English_USA;
		public string Username { get; set; } = "user";

		/// <summary>The document UIApplication.ActiveUIDocument shows: the first one made with this application.</summary>
		internal Document ActiveDocument { get; private set; }

		internal void AddDocument(Document doc)
		{
			if(ActiveDocument == null) ActiveDocument = doc;
		}
	}
}

namespace Autodesk.Revit.Attributes
{
	using System;

	public enum TransactionMode { Manual = 1 }

	[AttributeUsage(AttributeTargets.Class)]
	public class TransactionAttribute : Attribute
	{
		public TransactionAttribute(TransactionMode mode) { }
	}
}
